/*
 * Declares one asynchronous lookup of a user group model by integer user id.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUserGroupLogic
    {
        Task<UserGroupModel> GetByUserIdAsync(int userId);
    }
}
