/*
 * User-group links, with lookup of one link by user id.
 */
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IUserGroupRepository : IBaseRepository<UserGroupModel>
    {
        Task<UserGroupModel> GetByUserIdAsync(int userId);
    }
}
