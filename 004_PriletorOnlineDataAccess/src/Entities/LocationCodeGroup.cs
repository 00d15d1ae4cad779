namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Links a location code to a user group. Mapped to CIM_LocationCodeGroups by
    /// LocationCodeGroupConfiguration.
    /// </summary>
    public class LocationCodeGroup
    {
        public int Id { get; set; }
        public int LocationCodeId { get; set; }
        public string GroupName { get; set; }
    }
}
