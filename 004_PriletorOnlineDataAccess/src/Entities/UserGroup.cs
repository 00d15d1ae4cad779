namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// The group of a user. Mapped to CIM_UserGroups by UserGroupConfiguration.
    /// </summary>
    public class UserGroup
    {
        public int UserId { get; set; }
        public string GroupName { get; set; }
    }
}
