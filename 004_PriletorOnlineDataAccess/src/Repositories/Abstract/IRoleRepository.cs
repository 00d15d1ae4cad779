/*
 * Role models with sorted listing, name lookup, and creation of a role together with its
 * permission models in one call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IRoleRepository : IBaseRepository<RoleModel>
    {
        Task<IEnumerable<RoleModel>> GetAllAsync(SortOrder sortOrder);

        Task<RoleModel> GetByNameAsync(string name);

        Task<RoleModel> CreateWithPermissions(RoleModel model, IEnumerable<PermissionModel> rolePermissions);
    }
}
