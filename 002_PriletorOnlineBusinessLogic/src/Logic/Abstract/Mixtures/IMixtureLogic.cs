/*
 * Declares read by integer id, create and update for mixture models; only Create returns a model.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Mixtures
{
    public interface IMixtureLogic
    {
        Task<MixtureModel> GetByIdAsync(int id);

        Task<MixtureModel> Create(MixtureModel model);

        Task Update(MixtureModel model);
    }
}
