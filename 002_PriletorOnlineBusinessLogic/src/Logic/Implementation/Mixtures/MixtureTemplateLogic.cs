/*
 * Handles mixture templates, and most methods simply forward to IMixtureTemplateRepository. Create
 * is the only method that adds logic: it stamps the current user and UTC time on the template and
 * on each component before saving. Update forwards the model without setting any audit fields.
 * GetFilledMixture returns whatever MixtureModel the repository builds from the given template.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Abstract.Mixtures;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Mixtures;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Mixtures
{
    public class MixtureTemplateLogic : BaseLogic<MixtureTemplateModel>, IMixtureTemplateLogic
    {
        /// <summary>
        /// A typed copy of the repository passed to BaseLogic, kept so the template-specific calls
        /// are reachable.
        /// </summary>
        private readonly IMixtureTemplateRepository repository;

        public MixtureTemplateLogic(IApplicationContext appContext, IMixtureTemplateRepository repository)
            : base(appContext, repository)
        {
            this.repository = repository;
        }

        public async Task<MixtureTemplateModel> Create(MixtureTemplateModel model)
        {
            model.CreatedBy = ApplicationContext.UserId;
            model.CreatedOn = System.DateTime.UtcNow;

            // A null Components collection throws here, before the repository is called.
            foreach (var component in model.Components)
            {
                component.CreatedBy = ApplicationContext.UserId;
                component.CreatedOn = System.DateTime.UtcNow;
            }

            return await repository.Create(model);
        }

        public async Task Delete(int id)
        {
            await repository.Delete(id);
        }

        public async Task<IEnumerable<MixtureTemplateModel>> GetAllAsync()
        {
            return await repository.GetAllAsync();
        }

        public async Task<MixtureTemplateModel> GetByIdAsync(int id)
        {
            return await repository.GetByIdAsync(id);
        }

        public async Task<PageResponse<MixtureTemplateModel>> Search(PageRequest<MixtureTemplateFilter> request)
        {
            return await repository.Search(request);
        }

        public async Task Update(MixtureTemplateModel model)
        {
            await repository.Update(model);
        }

        public async Task<MixtureModel> GetFilledMixture(MixtureTemplateModel model)
        {
            return await repository.GetFilledMixture(model);
        }

    }
}
