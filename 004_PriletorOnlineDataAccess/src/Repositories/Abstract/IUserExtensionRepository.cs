/*
 * User extension models, with a batch fetch that takes an array of ids and returns many.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IUserExtensionRepository : IBaseRepository<UserExtensionModel>
    {
        Task<IEnumerable<UserExtensionModel>> GetByIdAsync(int[] ids);
    }
}
