/*
 * Describes one user interface permission node: its identity and display name, an optional parent
 * id and child nodes forming a tree, its item and switch types, and the role's permission.
 */
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Models
{
    public class UIPermissionModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int? ParentId { get; set; }

        public IEnumerable<UIPermissionModel> Children { get; set; }

        public UserInterfaceItemType UserInterfaceItemType { get; set; }

        public UserInterfaceItemSwitchType UserInterfaceItemSwitchType { get; set; }

        public PermissionModel RolePermission { get; set; }
    }
}
