/*
 * Links a group, by name and object, to a role, by id and object.
 */
namespace Priletor.Online.Models
{
    public class GroupRoleModel : BaseModel
    {
        public string GroupName { get; set; }

        public GroupRepoModel Group { get; set; }

        public int RoleId { get; set; }

        public RoleModel Role { get; set; }
    }
}
