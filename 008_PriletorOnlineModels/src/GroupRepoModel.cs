using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A model is used for entity group repository
    /// </summary>
    public class GroupRepoModel : BaseModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Roles as objects here; GroupRoleModel holds the single link row with a RoleId.
        /// </summary>
        public IEnumerable<RoleModel> Roles { get; set; }
    }
}
