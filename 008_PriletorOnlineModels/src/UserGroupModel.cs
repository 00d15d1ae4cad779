using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// One user with the groups the user is a member of.
    /// </summary>
    public class UserGroupModel : BaseModel
    {
        public UserProfileModel UserProfile { get; set; }

        public IEnumerable<GroupRepoModel> Groups { get; set; }
    }
}
