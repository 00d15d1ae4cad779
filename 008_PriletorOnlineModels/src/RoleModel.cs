/*
 * Describes a named role with active and system flags, along with the groups and user profiles
 * linked to it.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class RoleModel : BaseModel
    {
        public string Name { get; set; }

        public bool IsActive { get; set; }

        public bool IsSystem { get; set; }

        public IEnumerable<GroupRepoModel> Groups { get; set; }

        public IEnumerable<UserProfileModel> Users { get; set; }
    }
}
