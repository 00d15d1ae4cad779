/*
 * A WCF data contract for one session as clients see it, built by SessionConverter.ToModel from
 * the Session entity; the audit fields and Hsec are nullable and may arrive empty.
 */
using System;
using System.Runtime.Serialization;

namespace Priletor.Online.License.Service.Contracts
{
    [DataContract]
    public class SessionModel
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public string IP { get; set; }

        [DataMember]
        public string UserAgent { get; set; }

        [DataMember]
        public string Database { get; set; }

        [DataMember]
        public DateTime? CreatedOn { get; set; }

        [DataMember]
        public int? CreatedBy { get; set; }

        [DataMember]
        public DateTime? UpdatedOn { get; set; }

        [DataMember]
        public int? UpdatedBy { get; set; }

        /// <summary>
        /// Holds the session's license type description, or null when no license type is loaded.
        /// </summary>
        [DataMember]
        public string LicenseName { get; set; }

        [DataMember]
        public long? Hsec { get; set; }
    }
}
