using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An object a user viewed; ObjectId or ObjectStringId identifies it within ObjectType. Mapped to
    /// CIM_LastViewedObjects by LastViewedObjectConfiguration.
    /// </summary>
    public class LastViewedObject
    {
        public int Id { get; set; }
        public int? ObjectId { get; set; }
        public string ObjectStringId { get; set; }
        public string ObjectType { get; set; }
        public int UserId { get; set; }
        public DateTime ViewedOn { get; set; }
        public string Sowner { get; set; }
        public string Sreadowner { get; set; }
    }
}
