/*
 * Declares reads of user interface items: a list from GetAllAsync and, for one role id, a sequence
 * of UIPermissionModel.
 */
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUserInterfaceItemLogic
    {
        Task<IEnumerable<UserInterfaceItemModel>> GetAllAsync();

        Task<IEnumerable<UIPermissionModel>> GetHierarchicalWithRolePermission(int roleId);
    }
}
