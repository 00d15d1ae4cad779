/*
 * Declares creating and deleting user role models; Delete takes the whole model rather than an id.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUserRoleLogic
    {
        Task<UserRoleModel> Create(UserRoleModel model);

        Task Delete(UserRoleModel model);
    }
}
