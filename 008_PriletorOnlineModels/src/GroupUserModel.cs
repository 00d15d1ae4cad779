/*
 * Links a group repository entry to its user profiles.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class GroupUserModel : BaseModel
    {
        public GroupRepoModel Group { get; set; }
        public IEnumerable<UserProfileModel> UserProfiles { get; set; }
    }
}
