/*
 * Flattens one permission into plain values: the UI item's id, names, type, switch type and
 * tooltip, the role's id and name, and the access type as an integer id.
 */
using Priletor.Online.DataAccess.Enums;

namespace Priletor.Online.Models
{
    public class PermissionValueModel
    {
        public int UIItemId { get; set; }
        public string UIItemName { get; set; }
        public string UIItemDisplayName { get; set; }
        public UserInterfaceItemType UIItemType { get; set; }
        public UserInterfaceItemSwitchType UIItemSwitchType { get; set; }
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public int AccessTypeId { get; set; }
        public string Tooltip { get; set; }
    }
}
