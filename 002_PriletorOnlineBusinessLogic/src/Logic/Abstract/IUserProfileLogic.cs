using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// User profiles, which can be looked up by id, user name or LDAP user id.
    /// </summary>
    public interface IUserProfileLogic
    {
        Task<UserProfileModel> GetByIdAsync(int id);

        Task<UserProfileModel> Update(UserProfileModel model);

        Task<UserProfileModel> GetByNameAsync(string userName);

        Task<UserProfileModel> GetByLdapUserIdAsync(string ldapUserId);

        /// <summary>
        /// The roleNameSort argument is optional and sits apart from the typed sort fields of the
        /// request.
        /// </summary>
        Task<PageResponse<UserProfileModel>> Search(PageRequest<UserProfileFilter, UserProfileSortFields> request,
            string roleNameSort = null);

        /// <summary>
        /// Unlike GetByIdAsync, this also loads the roles of the profile.
        /// </summary>
        Task<UserProfileModel> GetByIdWithRolesAsync(int id);

        /// <summary>
        /// Passing null for modified leaves the date filter out; otherwise only profiles changed
        /// since then are wanted.
        /// </summary>
        Task<IEnumerable<UserProfileModel>> GetSyncInfoAsync(DateTime? modified);

        /// <summary>
        /// Check if a user profile has an asociated role, or if the user is super admin
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<bool> UserHasRoles(int id);
    }
}
