/*
 * Handles reads of user profiles and an update that saves a profile together with its optional
 * user extension. Most methods forward to IUserProfileRepository, but lookup by LDAP user id goes
 * through IUserQueries instead. Update runs inside an ambient TransactionScope, so the profile
 * write and the extension create or update commit together. It then reads the profile back after
 * the scope has ended.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.BusinessLogic.Exceptions;
using System.Transactions;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserProfileLogic : BaseLogic<UserProfileModel>, IUserProfileLogic
    {
        private readonly IUserProfileRepository userProfileRepository;
        private readonly IUserExtensionLogic userExtensionLogic;
        private readonly IUserQueries userQueries;

        public UserProfileLogic(IApplicationContext appContext,
            IUserProfileRepository repository, IUserExtensionLogic userExtensionLogic, 
            IUserQueries userQueries)
            : base(appContext, repository)
        {
            userProfileRepository = repository;
            this.userExtensionLogic = userExtensionLogic;
            this.userQueries = userQueries;
        }

        public async Task<UserProfileModel> GetByIdAsync(int id)

        {
            return await userProfileRepository.GetByIdAsync(id);
        }

        public async Task<UserProfileModel> Update(UserProfileModel model)
        {
            // Uses ReadCommitted with a 30-minute timeout. TransactionScopeAsyncFlowOption.Enabled
            // lets the ambient transaction follow the awaits below; without it, the scope does not
            // flow across them.
            using (var transactionScope
                = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions()
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(30),
                    }, TransactionScopeAsyncFlowOption.Enabled))
            {
                await userProfileRepository.Update(model);

                if (model.UserExtension != null)
                {
                    // The extension is looked up by the profile's id, which fits
                    // UserExtensionLogic.Create requiring the extension's Id to be a user id. An
                    // existing extension is updated; otherwise a new one is created.
                    if (await userExtensionLogic.GetByIdAsync(model.Id) != null)
                    {
                        await userExtensionLogic.Update(model.UserExtension);
                    }
                    else
                    {
                        await userExtensionLogic.Create(model.UserExtension);
                    }
                }

                // If Complete is not called, disposing the scope rolls back both writes. Any
                // exception thrown above skips this line and so causes a rollback.
                transactionScope.Complete();
            }

            // This read runs after the scope is disposed, outside the transaction, so it sees the
            // committed state.
            return await userProfileRepository.GetByIdAsync(model.Id);            
        }

        public async Task<UserProfileModel> GetByIdWithRolesAsync(int id)
        {
            return await userProfileRepository.GetByIdWithRolesAsync(id);
        }

        public async Task<UserProfileModel> GetByNameAsync(string userName)
        {
            return await userProfileRepository.GetByNameAsync(userName);
        }

        public async Task<UserProfileModel> GetByLdapUserIdAsync(string ldapUserId)
        {                      
            return await userQueries.GetByLdapUserIdAsync(ldapUserId);
        }

        public async Task<PageResponse<UserProfileModel>> Search(PageRequest<UserProfileFilter, UserProfileSortFields> request, string roleNameSort = null)
        {
            return await userProfileRepository.Search(request, roleNameSort);
        }

        public async Task<IEnumerable<UserProfileModel>> GetSyncInfoAsync(DateTime? modified)
        {
            return await userProfileRepository.GetSyncInfoAsync(modified);
        }

        /// <summary>
        /// Calls UserHasRolesOrGroups rather than a check for roles alone.
        /// </summary>
        public async Task<bool> UserHasRoles(int id)
        {
            return await userProfileRepository.UserHasRolesOrGroups(id);
        }
    }
}
