/*
 * Assigns and removes user roles, and repeated calls have no extra effect. Create returns the
 * existing assignment for the same user and role if there is one. Otherwise it checks that both
 * the user and the role exist, and if the insert then fails on the unique key, it reads back and
 * returns the stored row. Delete ignores the error raised when no row was affected, so deleting an
 * assignment that is not there succeeds quietly.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserRoleLogic : BaseLogic<UserRoleModel>, IUserRoleLogic
    {
        private readonly IUserRoleRepository userRoleRepository;
        private readonly IRoleRepository roleRepository;
        private readonly IUserProfileRepository userProfileRepository;

        public UserRoleLogic(
            IApplicationContext appContext,
            IUserRoleRepository repository,
            IRoleRepository roleRepository,
            IUserProfileRepository userProfileRepository)
            : base(appContext, repository)
        {
            userRoleRepository = repository;
            this.roleRepository = roleRepository;
            this.userProfileRepository = userProfileRepository;
        }

        public async Task<UserRoleModel> Create(UserRoleModel model)
        {
            // This runs before the existence checks, so an existing pair is returned without
            // checking the user or role again.
            var existRole = await userRoleRepository.GetByUniqueKeyAsync(model.UserId, model.RoleId);

            if (existRole != null)
            {
                return existRole;
            }

            await ThrowNotExistsUser(model.UserId);
            await ThrowNotExistsRole(model.RoleId);

            try
            {
                model.CreatedBy = ApplicationContext.UserId;
                model.CreatedOn = DateTime.UtcNow;
                return await userRoleRepository.Create(model);
            }
            catch (Exception exception)
            {
                // GetBaseException follows InnerException to the innermost exception, where the
                // database message is. That message is matched on "UNIQUE KEY" or on the
                // constraint name.
                var exceptionBase = exception.GetBaseException();

                if (exceptionBase != null)
                {
                    if (exceptionBase.Message.Contains("UNIQUE KEY") 
                        || exceptionBase.Message.Contains("UK_CIM_USERROLES_1"))
                    {
                        // Covers another insert of the same pair that happens between the first
                        // lookup and Create.
                        return await userRoleRepository.GetByUniqueKeyAsync(model.UserId, model.RoleId);
                    }
                }

                throw;
            }
        }

        public async Task Delete(UserRoleModel model)
        {
            try
            {
                await userRoleRepository.Delete(model);
            }
            catch (Exception exception)
            {
                // Matches on the message text only. Any other failure is rethrown with throw;,
                // which keeps its stack trace.
                if (exception.Message.Contains("unexpected number of rows"))
                {
                    return;
                }

                throw;
            }
        }

        private async Task ThrowNotExistsUser(int userId)
        {
            var user = await userProfileRepository.GetByIdAsync(userId);

            if (user == null)
            {
                throw new LogicValidationException($"The user with id {userId} is not exists.");
            }
        }

        private async Task ThrowNotExistsRole(int roleId)
        {
            var role = await roleRepository.GetByIdAsync(roleId);

            if (role == null)
            {
                throw new LogicValidationException($"The role with id {roleId} is not exists.");
            }
        }
    }
}
