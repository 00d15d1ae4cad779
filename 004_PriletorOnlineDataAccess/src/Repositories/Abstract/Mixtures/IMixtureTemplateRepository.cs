/*
 * Mixture template models with paged search, name lookup, and conversion of a template into a
 * filled MixtureModel, the type IMixtureRepository.Create accepts.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Mixtures
{
    public interface IMixtureTemplateRepository : IBaseRepository<MixtureTemplateModel>
    {
        Task<PageResponse<MixtureTemplateModel>> Search(PageRequest<MixtureTemplateFilter> request);
        Task<MixtureTemplateModel> GetByNameAsync(string name);
        Task<MixtureModel> GetFilledMixture(MixtureTemplateModel model);
    }
}
