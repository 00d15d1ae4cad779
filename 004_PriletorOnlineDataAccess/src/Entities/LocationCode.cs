namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A sample location code. The property is named LocationCode_ because a member cannot share its
    /// class's name. Mapped to CIM_LocationCodes by LocationCodeConfiguration.
    /// </summary>
    public class LocationCode
    {
        public int Id { get; set; }
        public string LocationCode_ { get; set; }
        public string Description { get; set; }
    }
}
