/*
 * Manages user extension records, checking that the right record exists before each write and
 * stamping audit fields from the application context. Create requires a user profile whose id
 * equals the extension's Id, so an extension shares its id with its user. Update requires an
 * existing extension with that id. Both checks throw LogicValidationException and run before any
 * audit field is set.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;
using Serilog.Context;
using System;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserExtensionLogic : BaseLogic<UserExtensionModel>, IUserExtensionLogic
    {
        private readonly IUserExtensionRepository userExtensionRepository;
        private readonly IUserProfileRepository userProfileRepository;

        public UserExtensionLogic(
            IApplicationContext appContext,
            IUserExtensionRepository repository,
            IUserProfileRepository userProfileRepository           
            )
            : base(appContext, repository)
        {
            userExtensionRepository = repository;
            this.userProfileRepository = userProfileRepository;           
        }

        public async Task<UserExtensionModel> Create(UserExtensionModel model)
        {
            await ThrowNotExistsUser(model.Id);

            model.CreatedBy = ApplicationContext.UserId;
            model.CreatedOn = DateTime.UtcNow;
            return await userExtensionRepository.Create(model);
        }

        public async Task<UserExtensionModel> GetByIdAsync(int id)
        {
            return await userExtensionRepository.GetByIdAsync(id);
        }        

        public async Task Update(UserExtensionModel model)
        {
            await ThrowNotExistsUserExtension(model.Id);

            model.UpdatedBy = ApplicationContext.UserId;
            model.UpdatedOn = DateTime.UtcNow;
            await userExtensionRepository.Update(model);
        }

        /// <summary>
        /// Looks the id up in the profile repository; Create passes the extension's own Id here.
        /// </summary>
        private async Task ThrowNotExistsUser(int userId)
        {
            var user = await userProfileRepository.GetByIdAsync(userId);

            if (user == null)
            {
                throw new LogicValidationException($"The user with id {userId} is not exists.");
            }
        }

        /// <summary>
        /// Costs an extra read of the extension before Update. A missing row is reported as a
        /// validation error instead of being left to the repository.
        /// </summary>
        private async Task ThrowNotExistsUserExtension(int id)
        {
            var userExtension = await userExtensionRepository.GetByIdAsync(id);

            if (userExtension == null)
            {
                throw new LogicValidationException($"The UserExtension with id {id} is not exists.");
            }
        }
    }
}
