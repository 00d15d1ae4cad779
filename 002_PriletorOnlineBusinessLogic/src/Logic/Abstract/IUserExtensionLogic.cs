/*
 * Declares read by integer id, update and create for user extension models; only Create hands back
 * a model.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IUserExtensionLogic
    {
        Task<UserExtensionModel> GetByIdAsync(int id);

        Task Update(UserExtensionModel model);

        Task<UserExtensionModel> Create(UserExtensionModel model);
    }
}
