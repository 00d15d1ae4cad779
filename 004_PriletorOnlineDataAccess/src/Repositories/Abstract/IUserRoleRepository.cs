/*
 * User-role links, removable in bulk by role id or singly by model, and found by user and role id.
 */
using Priletor.Online.Models;

using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IUserRoleRepository : IBaseRepository<UserRoleModel>
    {
        Task RemoveByRoleIdAsync(int roleId);
        Task Delete(UserRoleModel model);
        Task<UserRoleModel> GetByUniqueKeyAsync(int userId, int roleId);
    }
}
