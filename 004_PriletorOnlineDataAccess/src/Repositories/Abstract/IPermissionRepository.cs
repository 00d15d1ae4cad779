/*
 * Permission models keyed by role and UI item, with reads of a user's permission values and a
 * yes-or-no access check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IPermissionRepository : IBaseRepository<PermissionModel>
    {
        Task<IEnumerable<PermissionModel>> GetByRoleIdAsync(int roleId);

        Task<PermissionModel> GetByUniqueKeyAsync(int roleId, int uiItemId);

        /// <summary>
        /// The GetValuesAsync overloads narrow a user's values: all of them, one UI name, several
        /// names, or one UserInterfaceItemType.
        /// </summary>
        Task<IEnumerable<PermissionValueModel>> GetValuesAsync(int userId);

        Task<IEnumerable<PermissionValueModel>> GetValuesAsync(string uiName, int userId);

        Task<IEnumerable<PermissionValueModel>> GetValuesAsync(IEnumerable<string> uiNames, int userId);

        Task<IEnumerable<PermissionValueModel>> GetValuesAsync(UserInterfaceItemType type, int userId);

        /// <summary>
        /// Checks a set of UI items for one user against a minimum AccessType.
        /// </summary>
        Task<bool> CheckPermissionsAsync(IEnumerable<string> uiItems, int userId, AccessType minAccess);
    }
}
