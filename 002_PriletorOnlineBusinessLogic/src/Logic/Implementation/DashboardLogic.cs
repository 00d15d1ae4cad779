/*
 * Creates, reads, searches, updates, copies and deletes dashboards through IDashboardRepository,
 * checking ownership against the current user id from IApplicationContext. A dashboard whose
 * UserId is -1 can be read, copied and updated by any user, and Update forces it to be shared and
 * not default. When a dashboard is saved as default and was not default before, the repository's
 * ResetDefault runs first. Reading by id records a last-viewed entry. Save failures are wrapped in
 * InvalidOperationException or UpdateException.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class DashboardLogic : IDashboardLogic
    {
        private readonly IApplicationContext applicationContext;
        private readonly IDashboardRepository dashboardRepository;
        private readonly ILastViewedRepository lastViewedRepository;

        public DashboardLogic(
            IApplicationContext applicationContext,
            IDashboardRepository dashboardRepository,
            ILastViewedRepository lastViewedRepository)
        {
            this.applicationContext = applicationContext;
            this.dashboardRepository = dashboardRepository;
            this.lastViewedRepository = lastViewedRepository;
        }

        public async Task<DashboardModel> Create(DashboardModel model)
        {
            // The default reset happens before the new entity is populated and saved.
            await EnsureSingleDefault(model);

            model.CreatedBy = applicationContext.UserId;
            model.CreatedOn = DateTime.UtcNow;

            // The repository hands out a new entity, PopulateEntity fills it from the model, and
            // the same entity is converted back after SaveAsync.
            var entity = dashboardRepository.Create();
            DashboardConverter.PopulateEntity(model, entity);

            try
            {
                await dashboardRepository.SaveAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("An error occurred while creating the entity.", ex);
            }

            return DashboardConverter.ToModel(entity, applicationContext.UserId);
        }

        public async Task Delete(int id)
        {
            var entity = await dashboardRepository.GetAsync(id);

            // Only the owner may delete. A shared or -1 dashboard owned by someone else raises the
            // same not-found error as a missing id.
            if (entity == null || entity.UserId != applicationContext.UserId)
                throw new ObjectNotFoundException(string.Format("No Dashboard was found with the id: {0}", id));

            await dashboardRepository.DeleteAsync(id);
        }

        public async Task<DashboardModel> GetByIdAsync(int id)
        {
            var entity = await dashboardRepository.GetAsync(id);

            // A dashboard is visible when it is owned by the caller, is shared, or has UserId -1.
            // Otherwise the method returns null rather than throwing.
            if ((entity == null) || (entity.UserId != applicationContext.UserId && entity.IsShared == false && entity.UserId != -1))
                return null;

            // The last-viewed entry is written only after the access check passes.
            await lastViewedRepository.LastViewedObjectUpdate(entity.Id, null, EntityType.Dashboard.GetTitle());

            return DashboardConverter.ToModel(entity, applicationContext.UserId);
        }

        public async Task<DashboardModel> GetOutOfBox()
        {
            return await dashboardRepository.GetOutOfBox();
        }

        public async Task<PageResponse<DashboardModel>> Search(int userId, PageRequest<DashboardFilter> request)
        {
            // Paging uses the userId argument, not the context user. The total count and the page
            // items come from two separate calls on the same paging engine.
            var pagingEngine = dashboardRepository.GetPagingEngine(userId, request.Take, request.Filter);
            var totalCount = await pagingEngine.GetTotalCountAsync();
            var pageItems = await pagingEngine.GetPageItemsAsync();
            var response = new PageResponse<DashboardModel>(request)
            {
                TotalCount = totalCount,
                PageItems = pageItems
            };

            return response;
        }

        public async Task Update(DashboardModel model)
        {
            var entity = await dashboardRepository.GetAsync(model.Id);

            // Only the owner or a -1 dashboard may be updated; another user's shared dashboard is
            // rejected as not found.
            if (entity == null || (entity.UserId != applicationContext.UserId && entity.UserId != -1))
                throw new ObjectNotFoundException(string.Format("No Dashboard was found with the id: {0}", model.Id));

            // The default check is skipped for -1 dashboards because they are forced to
            // non-default just below.
            if (entity.UserId != -1)
                await EnsureSingleDefault(model, entity);

            model.UpdatedBy = applicationContext.UserId;
            model.UpdatedOn = DateTime.UtcNow;

            // For example, saving a -1 dashboard with IsDefault true and IsShared false stores
            // IsDefault false and IsShared true.
            if (entity.UserId == -1)
            {
                model.IsDefault = false;
                model.IsShared = true;
            }

            DashboardConverter.PopulateEntity(model, entity);

            try
            {
                await dashboardRepository.SaveAsync();
            }
            catch (Exception ex)
            {
                throw new UpdateException("An error occurred while updating the entity.", ex);
            }
        }

        public async Task<DashboardModel> Copy(int id, string name)
        {
            var entity = await dashboardRepository.GetAsync(id);

            // Uses the same visibility rule as GetByIdAsync, but throws instead of returning null.
            if (entity == null || (entity.UserId != applicationContext.UserId && entity.IsShared == false && entity.UserId != -1))
                throw new ObjectNotFoundException(string.Format("No Dashboard was found with the id: {0}", id));

            // Only Tiles is copied from the source. The copy belongs to the current user, and
            // UserId.Value throws InvalidOperationException if the context has no user id.
            var model = new DashboardModel
            {
                UserId = applicationContext.UserId.Value,
                Name = name,
                Tiles = entity.Tiles,
                CreatedBy = applicationContext.UserId,
                CreatedOn = DateTime.UtcNow
            };

            var newEntity = dashboardRepository.Create();
            DashboardConverter.PopulateEntity(model, newEntity);

            try
            {
                await dashboardRepository.SaveAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("An error occurred while creating the entity.", ex);
            }

            return DashboardConverter.ToModel(newEntity, applicationContext.UserId);
        }

        /// <summary>
        /// Resets other defaults only when the model asks to be default and the stored entity is
        /// not already default. Create passes no entity, so a new default dashboard always triggers
        /// the reset, while re-saving an existing default does not.
        /// </summary>
        private async Task EnsureSingleDefault(DashboardModel model, Dashboard entity = null)
        {
            if (model.IsDefault && (entity == null || !entity.IsDefault))
                await dashboardRepository.ResetDefault();
        }
    }
}
