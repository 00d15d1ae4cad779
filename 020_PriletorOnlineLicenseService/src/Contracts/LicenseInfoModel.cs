/*
 * A WCF data contract reporting one license type's id, name, total count and used count to
 * clients.
 */
using System.Runtime.Serialization;

namespace Priletor.Online.License.Service.Contracts
{
    [DataContract]
    public class LicenseInfoModel
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Total { get; set; }

        [DataMember]
        public int Used { get; set; }
    }
}
