namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// How often an object was viewed; ObjectId or ObjectStringId identifies it within ObjectType.
    /// Mapped to CIM_TopViewedObjects by TopViewedObjectConfiguration.
    /// </summary>
    public class TopViewedObject
    {
        public int Id { get; set; }
        public int? ObjectId { get; set; }
        public string ObjectStringId { get; set; }
        public string ObjectType { get; set; }
        public int ViewsCount { get; set; }
        public string Sowner { get; set; }
        public string Sreadowner { get; set; }
    }
}
