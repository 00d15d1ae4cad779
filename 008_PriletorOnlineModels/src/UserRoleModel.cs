namespace Priletor.Online.Models
{
    /// <summary>
    /// A role given directly to a user.
    /// </summary>
    public class UserRoleModel : BaseModel
    {
        public int UserId { get; set; }

        public UserProfileModel UserProfile { get; set; }

        public int RoleId { get; set; }

        public RoleModel Role { get; set; }
    }
}
