/*
 * Links roles to groups and removes such links. Before inserting, it checks that both the group
 * and the role exist. Create never adds a second copy of a pair: a matching link that is already
 * stored is returned instead, whether it is found before the insert or raced in and caught by a
 * unique-key failure during it. Delete absorbs one kind of repository error, so callers see no
 * failure for it. New links are stamped with the current user id from the application context.
 */
using System;
using System.Threading.Tasks;

using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class GroupRoleLogic : BaseLogic<GroupRoleModel>, IGroupRoleLogic
    {
        private readonly IGroupRoleRepository groupRoleRepository;

        private readonly IRoleRepository roleRepository;

        private readonly IGroupRepository groupRepository;

        public GroupRoleLogic(
            IApplicationContext appContext, 
            IGroupRoleRepository groupRoleRepository, 
            IRoleRepository roleRepository, 
            IGroupRepository groupRepository)
            : base(appContext, groupRoleRepository)
        {
            this.groupRoleRepository = groupRoleRepository;
            this.roleRepository = roleRepository;
            this.groupRepository = groupRepository;
        }

        /// <summary>
        /// The lookup by group name and role id runs before the existence checks. An existing link
        /// is therefore returned even if its group or role would now fail validation.
        /// </summary>
        public async Task<GroupRoleModel> Create(GroupRoleModel model)
        {
            var groupRoleModel = await this.groupRoleRepository.GetByUniqueKeyAsync(model.GroupName, model.RoleId);
            if (groupRoleModel != null)
            {
                return groupRoleModel;
            }

            await this.ThrowNotExistsGroup(model.GroupName);
            await this.ThrowNotExistsRole(model.RoleId);

            try
            {
                model.CreatedBy = this.ApplicationContext.UserId;
                model.CreatedOn = DateTime.UtcNow;

                return await this.groupRoleRepository.Create(model);
            }
            catch (Exception e)
            {
                // The innermost exception carries the database message. Text naming a unique key,
                // or the named constraint, is taken to mean the same pair was inserted between the
                // first lookup and this insert, so the stored row is read again and returned. Any
                // other error is rethrown unchanged.
                var innerException = e.GetBaseException();
                if (innerException != null)
                {
                    if (innerException.Message.Contains("UNIQUE KEY") || innerException.Message.Contains("UK_CIM_GROUPROLES_1"))
                    {
                        return await this.groupRoleRepository.GetByUniqueKeyAsync(model.GroupName, model.RoleId);
                    }
                }

                throw;
            }
        }

        public async Task Delete(GroupRoleModel model)
        {
            try
            {
                await this.groupRoleRepository.Delete(model);
            }
            catch (Exception e)
            {
                // An exception whose message contains this text ends the call normally. Every
                // other error is rethrown.
                if (e.Message.Contains("unexpected number of rows"))
                {
                    return;
                }

                throw;
            }
        }

        private async Task ThrowNotExistsGroup(string groupName)
        {
            var groupModel = await this.groupRepository.GetByNameAsync(groupName);
            if (groupModel == null)
            {
                throw new LogicValidationException("The group " + groupName + " is not exists.");
            }
        }

        private async Task ThrowNotExistsRole(int roleId)
        {
            var roleModel = await this.roleRepository.GetByIdAsync(roleId);
            if (roleModel == null)
            {
                throw new LogicValidationException($"The role with id {roleId} is not exists.");
            }
        }
    }
}
