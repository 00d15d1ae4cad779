/*
 * User profile models with batch and name lookups, paged search, a fetch with roles, sync listing
 * since an optional modification time, and a role-or-group membership check.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Enums;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IUserProfileRepository : IBaseRepository<UserProfileModel>
    {
        /// <summary>
        /// Takes its own ConnectionInfo, unlike the other members.
        /// </summary>
        Task<IEnumerable<UserProfileModel>> GetByIdsAsync(ConnectionInfo connectionInfo, int[] ids);

        Task<UserProfileModel> GetByNameAsync(string userName);

        /// <summary>
        /// Sort fields come from UserProfileSortFields; roleNameSort is optional and defaults to
        /// null.
        /// </summary>
        Task<PageResponse<UserProfileModel>> Search(PageRequest<UserProfileFilter, UserProfileSortFields> request, string roleNameSort = null);

        Task<UserProfileModel> GetByIdWithRolesAsync(int id);

        Task<IEnumerable<UserProfileModel>> GetSyncInfoAsync(DateTime? modified);

        Task<bool> UserHasRolesOrGroups(int userId);
    }
}
