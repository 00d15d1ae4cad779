using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Mixtures
{
    /// <summary>
    /// Mixture templates, which can be used to fill out new mixtures.
    /// </summary>
    public interface IMixtureTemplateLogic
    {
        Task<IEnumerable<MixtureTemplateModel>> GetAllAsync();

        Task<PageResponse<MixtureTemplateModel>> Search(PageRequest<MixtureTemplateFilter> request);

        Task<MixtureTemplateModel> GetByIdAsync(int id);

        Task Update(MixtureTemplateModel model);

        Task<MixtureTemplateModel> Create(MixtureTemplateModel model);

        Task Delete(int id);

        /// <summary>
        /// Fills out a mixture model based on a mixture template model
        /// </summary>
        /// <param name="model">Mixture template that will be used to populate the new mixture</param>
        /// <returns>Mixture Dummy, including all items</returns>
        Task<MixtureModel> GetFilledMixture(MixtureTemplateModel model);
    }
}
