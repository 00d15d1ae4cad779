/*
 * Builds a tree of user interface items marked with one role's permissions.
 * GetHierarchicalWithRolePermission reads all items and the role's permissions once, then treats
 * items without a ParentId as roots. ToHierarchicalModel and ToHierarchicalModelRecurcive call
 * each other to attach children, found by ParentId. Each node carries a copy of the first
 * permission matching its item id, or null if there is none.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserInterfaceItemLogic : BaseLogic<UserInterfaceItemModel>, IUserInterfaceItemLogic
    {
        private readonly IUserInterfaceItemRepository userInterfaceItemRepository;
        private readonly IPermissionRepository permissionRepository;

        public UserInterfaceItemLogic(
            IApplicationContext appContext,
            IUserInterfaceItemRepository repository,
            IPermissionRepository permissionRepository)
            : base(appContext, repository)
        {
            userInterfaceItemRepository = repository;
            this.permissionRepository = permissionRepository;
        }

        public async Task<IEnumerable<UserInterfaceItemModel>> GetAllAsync() =>
            await userInterfaceItemRepository.GetAllAsync();

        public async Task<IEnumerable<UIPermissionModel>> GetHierarchicalWithRolePermission(int roleId)
        {
            var uiItems = await userInterfaceItemRepository.GetAllAsync();
            var permissions = await permissionRepository.GetByRoleIdAsync(roleId);

            var roots = uiItems
                .Where(ui => !ui.ParentId.HasValue);

            // Select is lazy, so the tree is built when the caller enumerates the result. Every
            // further enumeration builds it again from the lists already loaded.
            return roots.Select(ui => ToHierarchicalModel(ui, uiItems, permissions));
        }

        private UIPermissionModel ToHierarchicalModel(
            UserInterfaceItemModel uiItem,
            IEnumerable<UserInterfaceItemModel> uiItems,
            IEnumerable<PermissionModel> rolePermissions)
        {
            // Only the first matching permission is used. The values are copied into a new
            // PermissionModel, not shared with the list.
            var permission = rolePermissions
                .FirstOrDefault(rp => rp.UserInterfaceItemId == uiItem.Id);

            return new UIPermissionModel
            {
                Id = uiItem.Id,
                Name = uiItem.Name,
                DisplayName = uiItem.DisplayName,
                ParentId = uiItem.ParentId,
                Children = ToHierarchicalModelRecurcive(uiItems, rolePermissions, uiItem.Id),
                RolePermission = permission == null 
                ? null 
                : new PermissionModel 
                {
                    Id = permission.Id,
                    AccessType = permission.AccessType,
                    RoleId = permission.RoleId,
                    UserInterfaceItemId = permission.UserInterfaceItemId 
                },
                UserInterfaceItemType = uiItem.UserInterfaceItemType,
                UserInterfaceItemSwitchType = uiItem.SwitchType
            };
        }

        /// <summary>
        /// Returns null, not an empty list, for a leaf, so Children can be null. Example: items 1
        /// (no parent), 2 (parent 1) and 3 (parent 2) give root 1 with child 2, and 2 has child 3,
        /// whose Children is null. The whole item list is scanned once for every node.
        /// </summary>
        private IEnumerable<UIPermissionModel> ToHierarchicalModelRecurcive(
            IEnumerable<UserInterfaceItemModel> uiItems,
            IEnumerable<PermissionModel> rolePermissions,
            int parentId)
        {
            var children = uiItems?.Where(ui => ui.ParentId == parentId);

            if (children != null && children.Count() > 0)
            {
                var uiPermissions = new List<UIPermissionModel>();

                foreach (var item in children)
                {
                    uiPermissions.Add(
                        ToHierarchicalModel(item, uiItems, rolePermissions));
                }

                return uiPermissions;
            }

            return null;
        }
    }
}
