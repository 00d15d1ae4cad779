/*
 * Declares group-role creation and deletion; Delete takes a whole model rather than an id.
 */
using Priletor.Online.Models;
using Priletor.Online.SIMC.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IGroupRoleLogic
    {
        Task<GroupRoleModel> Create(GroupRoleModel model);
        Task Delete(GroupRoleModel model);
    }
}
