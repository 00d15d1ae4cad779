/*
 * Reads a user's permission values, checks access against a minimum level, and updates stored
 * permissions. All reads go directly to the permission repository. The GetValuesAsync overloads
 * differ only in how the UI items are chosen: all items, one name, several names, or an item type.
 * Update is the only method with rules of its own: it refuses a missing permission or one whose
 * role or UI item would change, then stamps the current user and UTC time before saving.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class PermissionLogic : BaseLogic<PermissionModel>, IPermissionLogic
    {
        private readonly IPermissionRepository permissionRepository;

        public PermissionLogic(IApplicationContext appContext, IPermissionRepository repository) : base(appContext, repository)
        {
            this.permissionRepository = repository;
        }

        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(int userId)
        {
            return await this.permissionRepository.GetValuesAsync(userId);
        }

        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(string uiName, int userId)
        {
            return await this.permissionRepository.GetValuesAsync(uiName, userId);
        }

        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(IEnumerable<string> uiNames, int userId)
        {
            return await this.permissionRepository.GetValuesAsync(uiNames, userId);
        }

        public async Task<IEnumerable<PermissionValueModel>> GetValuesAsync(UserInterfaceItemType type, int userId)
        {
            return await this.permissionRepository.GetValuesAsync(type, userId);
        }

        /// <summary>
        /// Returns the repository's answer on whether the user reaches minAccess on the given UI
        /// items.
        /// </summary>
        public async Task<bool> CheckPermissionsAsync(IEnumerable<string> uiItems, int userId, AccessType minAccess)
        {
            return await this.permissionRepository.CheckPermissionsAsync(uiItems, userId, minAccess);
        }

        public async Task Update(PermissionModel model)
        {
            // Existence is checked first. A missing id therefore fails with the not-exists
            // message; the assignment check alone would do nothing when no row is found.
            await this.ThrowNotExistsPermissionsAsync(model.Id);
            await this.ThrowChangedPermissionAssignmentAsync(model);

            model.UpdatedBy = this.ApplicationContext.UserId;
            model.UpdatedOn = System.DateTime.UtcNow;

            await this.permissionRepository.Update(model);

        }

        /// <summary>
        /// Compares the stored row with the incoming model, and a different RoleId or
        /// UserInterfaceItemId throws. An update can change a permission's other values but never
        /// move it to another role or UI item.
        /// </summary>
        private async Task ThrowChangedPermissionAssignmentAsync(PermissionModel model)
        {
            var permission = await this.permissionRepository.GetByIdAsync(model.Id);
            if (permission != null)
            {
                if (permission.RoleId != model.RoleId || permission.UserInterfaceItemId != model.UserInterfaceItemId)
                {
                    throw new LogicValidationException("Permission assignment can't be changed.");
                }
            }
        }

        private async Task ThrowNotExistsPermissionsAsync(int id)
        {
            var permissions = await this.permissionRepository.GetByIdAsync(id);
            if (permissions == null)
            {
                throw new LogicValidationException($"Permission with id {id} is not exists.");
            }
        }
    }
}
