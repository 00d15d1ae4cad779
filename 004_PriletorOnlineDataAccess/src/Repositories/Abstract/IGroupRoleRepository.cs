/*
 * Group-role links, deletable by model and found by the pair of group name and role id.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IGroupRoleRepository : IBaseRepository<GroupRoleModel>
    {
        Task Delete(GroupRoleModel model);
        Task<GroupRoleModel> GetByUniqueKeyAsync(string groupName, int roleId);
    }
}
