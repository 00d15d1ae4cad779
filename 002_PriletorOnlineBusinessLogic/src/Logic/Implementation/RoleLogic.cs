/*
 * Manages roles: creating them with a starting permission for each UI item, renaming them,
 * switching them active or inactive, and deleting them. Private guards read the current role from
 * the repository and throw LogicValidationException to block duplicate names and changes to system
 * roles. Each write runs its guards before stamping the user and UTC time and calling the
 * repository. The UI item logic is used only when a role is created, to build its first
 * permissions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class RoleLogic : BaseLogic<RoleModel>, IRoleLogic
    {
        private readonly IRoleRepository roleRepository;

        private readonly IUserInterfaceItemLogic userInterfaceItemLogic;

        public RoleLogic(IApplicationContext appContext, IRoleRepository repository, IUserInterfaceItemLogic userInterfaceItemLogic)
            : base(appContext, repository)
        {
            this.roleRepository = repository;
            this.userInterfaceItemLogic = userInterfaceItemLogic;
        }

        /// <summary>
        /// New roles always start active. The role and its permissions are handed to the repository
        /// in a single call.
        /// </summary>
        public async Task<RoleModel> Create(RoleModel model)
        {
            await this.ThrowDuplicatedRoleNameAsync(model);
            model.CreatedBy = ApplicationContext.UserId;
            model.CreatedOn = DateTime.UtcNow;
            model.IsActive = true;
            var newPermissions = await this.GetNewPermissionsForNewRoleAsync();

            return await roleRepository.CreateWithPermissions(model, newPermissions);
        }

        public async Task Delete(int id)
        {
            await ThrowDeletedSystemRoleAsync(id);

            await roleRepository.Delete(id);
        }

        public async Task<IEnumerable<RoleModel>> GetAllAsync(SortOrder sortOrder)
        {
            return await roleRepository.GetAllAsync(sortOrder);
        }

        public async Task<RoleModel> GetByIdAsync(int id)
        {
            return await roleRepository.GetByIdAsync(id);
        }

        public async Task Update(RoleModel model)
        {
            // The rename check runs before the duplicate-name check. Renaming a system role to a
            // name that already exists therefore reports the system-role error.
            await ThrowRenamedSystemRoleAsync(model);
            await ThrowDuplicatedRoleNameAsync(model);

            model.UpdatedBy = this.ApplicationContext.UserId;
            model.UpdatedOn = DateTime.UtcNow;

            await roleRepository.Update(model);

        }

        /// <summary>
        /// An unknown id is ignored without error. The update model is built from scratch with only
        /// the id, name, new status and update stamp filled in. The name is copied from the stored
        /// role so that it stays the same.
        /// </summary>
        public async Task UpdateStatus(int id, bool isActive)
        {
            var currentRole = await roleRepository.GetByIdAsync(id);
            if (currentRole == null)
            {
                return;
            }

            var updatedModel = new RoleModel
            {
                Id = currentRole.Id,
                IsActive = isActive,
                Name = currentRole.Name,
                UpdatedBy = ApplicationContext.UserId,
                UpdatedOn = DateTime.UtcNow
            };

            await roleRepository.Update(updatedModel);
        }

        private async Task ThrowRenamedSystemRoleAsync(RoleModel model)
        {
            var currentRole = await roleRepository.GetByIdAsync(model.Id);
            if (currentRole.IsSystem && !string.Equals(currentRole.Name, model.Name))
            {
                throw new LogicValidationException("The system role " + currentRole.Name + " can't be reanamed.");
            }
        }

        private async Task ThrowDeletedSystemRoleAsync(int roleId)
        {
            var currentRole = await roleRepository.GetByIdAsync(roleId);
            if (currentRole.IsSystem)
            {
                throw new LogicValidationException("The system role " + currentRole.Name + " can't be deleted.");
            }
        }

        /// <summary>
        /// Serves both create and update, since a role with the same name counts as a conflict only
        /// when its id differs. Updating role 5 while keeping its name finds role 5 and passes. If
        /// role 7 already has that name, it throws.
        /// </summary>
        private async Task ThrowDuplicatedRoleNameAsync(RoleModel model)
        {
            var roleWithCurrentName = await roleRepository.GetByNameAsync(model.Name);
            if (roleWithCurrentName != null && roleWithCurrentName.Id != model.Id)
            {
                throw new LogicValidationException("The role with name " + model.Name + " already exists.");
            }
        }

        /// <summary>
        /// Builds one unsaved permission per UI item, leaving RoleId unset here. Every item is
        /// Enabled except the one whose name equals the UserRoles title, which starts Disabled.
        /// With three items including that one, two come out Enabled and one Disabled.
        /// </summary>
        private async Task<IEnumerable<PermissionModel>> GetNewPermissionsForNewRoleAsync()
        {
            var result = new List<PermissionModel>();

            var uiItems = await userInterfaceItemLogic.GetAllAsync();
            foreach (var item in uiItems)
            {
                result.Add(
                    new PermissionModel
                    {
                        UserInterfaceItemId = item.Id,
                        AccessType = item.Name == UserInterfaceItems.UserRoles.GetTitle() ? AccessType.Disabled : AccessType.Enabled,
                        CreatedBy = this.ApplicationContext.UserId,
                        CreatedOn = DateTime.UtcNow
                    });
            }

            return result;
        }
    }
}
