/*
 * Grants a role an AccessType on one user interface item, holding both the foreign ids and the
 * related objects.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    public class PermissionModel : BaseModel
    {
        public int RoleId { get; set; }

        public int UserInterfaceItemId { get; set; }

        public RoleModel Role { get; set; }

        public UserInterfaceItemModel UserInterfaceItem { get; set; }

        public AccessType AccessType { get; set; }
    }
}
