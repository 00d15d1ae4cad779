/*
 * Group-user links, plus a lookup of one link by group name.
 */
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IGroupUserRepository  : IBaseRepository<GroupUserModel>
    {
        Task<GroupUserModel> GetByGroupNameAsync(string name);
    }
}
