/*
 * Manages the current user's saved custom views and last searches. It hands storage to
 * ICustomViewQueries and scopes reads and deletes by the user id from IApplicationContext. Before
 * returning a list, GetAsync seeds the user's default views: it reads a status value, creates
 * whichever defaults are missing inside one transaction, records the status and then queries.
 * Create and Update write through the query object and then re-read the stored view, so the caller
 * gets what was persisted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Transactions;
using Priletor.Online.BusinessLogic.Enums;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class CustomViewLogic : ICustomViewLogic
    {
        private readonly IApplicationContext _applicationContext;
        private readonly ICustomViewQueries _customViewQueries;

        public CustomViewLogic(IApplicationContext applicationContext, ICustomViewQueries customViewQueries)
        {
            _applicationContext = applicationContext;
            _customViewQueries = customViewQueries;

            // Construction fails with LogicValidationException when the context has no user id;
            // the later UserId.Value reads rely on this check.
            if (!_applicationContext.UserId.HasValue)
                throw new LogicValidationException("User not found.");
        }

        public async Task<IEnumerable<CustomViewModel>> GetAsync(CustomViewType customViewType)
        {
            // The status is nullable; null means no status has been recorded for this user.
            var hasDefaultCustomViews = await _customViewQueries.CheckUserHasDefaultCustomViews(_applicationContext.UserId.Value);

            // A null status is cast from 0 and isCreate is true; otherwise isCreate is false. This
            // runs on every GetAsync call, and even a HasDefaultCustomView status still opens the
            // transaction and writes the status.
            await CreateDefaultCustomViews((HasDefaultCustomViewsEnum)hasDefaultCustomViews.GetValueOrDefault(), !hasDefaultCustomViews.HasValue);

            return await _customViewQueries.GetAsync(_applicationContext.UserId.Value, customViewType);
        }

        public async Task<CustomViewModel> GetByIdAsync(int id)
        {
            return await _customViewQueries.GetByIdAsync(_applicationContext.UserId.Value, id);
        }

        public async Task<CustomViewModel> CreateAsync(CustomViewModel model)
        {
            // CreateAsync returns the new id, which is used to read the view back under the
            // current user.
            var result = await _customViewQueries.CreateAsync(model);

            return await _customViewQueries.GetByIdAsync(_applicationContext.UserId.Value, result);
        }

        public async Task<CustomViewModel> UpdateAsync(CustomViewModel model)
        {
            await _customViewQueries.UpdateAsync(model);

            // The view is re-read by model.Id under the current user, not under any user id
            // carried in the model.
            return await _customViewQueries.GetByIdAsync(_applicationContext.UserId.Value, model.Id);
        }

        public async Task DeleteAsync(int id)
        {
            await _customViewQueries.DeleteAsync(_applicationContext.UserId.Value, id);
        }

        public async Task<CustomViewModel> GetLastSearchAsync(CustomViewType customViewType)
        {
            return await _customViewQueries.GetLastSearchAsync(_applicationContext.UserId.Value, customViewType);
        }

        public async Task UpdateLastSearchAsync(CustomViewModel model)
        {
            await _customViewQueries.UpdateLastSearchAsync(model);
        }

        private async Task CreateDefaultCustomViews(HasDefaultCustomViewsEnum customViews, bool isCreate)
        {
            // ReadCommitted with a 30-minute timeout covers every default-view insert plus the
            // status update.
            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = IsolationLevel.ReadCommitted,
                Timeout = new System.TimeSpan(0, 30, 0)
            };

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // awaits below. Without it the scope would not flow across continuations, and
            // disposing it on another thread throws.
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
            {
                switch (customViews)
                {
                    // A user with no defaults gets all of them: six base views plus two
                    // collection-group views, eight inserts in all.
                    case HasDefaultCustomViewsEnum.NoDefaultCustomView:
                        await GenerateBaseDefaultCustomViews();
                        await GenerateCollectionGroupCustomViews();
                        break;
                    // Both partial states add only the two collection-group views, on the basis
                    // that the base views already exist.
                    case HasDefaultCustomViewsEnum.NotFullDefaultCustomViewOld:
                    case HasDefaultCustomViewsEnum.NotFullDefaultCustomView:
                        await GenerateCollectionGroupCustomViews();
                        break;
                    case HasDefaultCustomViewsEnum.HasDefaultCustomView:
                        break;
                    default:
                        // An unknown value throws before Complete, so disposing the scope rolls
                        // back anything written in it.
                        throw new System.ArgumentOutOfRangeException(nameof(customViews), customViews,
                            "HasDefaultCustomViewsEnum not contains such type");
                }

                // The status write is inside the same transaction, so it commits only together
                // with the inserted views.
                await _customViewQueries.UpdateUserHasDefaultCustomViews(_applicationContext.UserId.Value, isCreate);

                // Complete must come last. Any exception before this point leaves the scope
                // uncompleted, and disposal then rolls the transaction back.
                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Adds two CollectionGroup views sorted ascending by collectionGroupName, one with a
        /// lastViewedSamples tile and one with a topViewedSamples tile.
        /// </summary>
        private async Task GenerateCollectionGroupCustomViews()
        {
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.CollectionGroup,
                Name = "Last 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"collectionGroupName\",\"tile\":{\"type\":\"lastViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.CollectionGroup,
                Name = "Top 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"collectionGroupName\",\"tile\":{\"type\":\"topViewedSamples\",\"param\":{}}}"
            });
        }
        /// <summary>
        /// Adds six views, two each for Sample, LogBatch and QaqcBatch. The Sample views carry only
        /// a tile, while the batch views also sort ascending by batchName.
        /// </summary>
        private async Task GenerateBaseDefaultCustomViews()
        {
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.Sample,
                Name = "Last 15 viewed",
                Data = "{\"tile\":{\"type\":\"lastViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.Sample,
                Name = "Top 15 viewed",
                Data = "{\"tile\":{\"type\":\"topViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.LogBatch,
                Name = "Last 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"batchName\",\"tile\":{\"type\":\"lastViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.LogBatch,
                Name = "Top 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"batchName\",\"tile\":{\"type\":\"topViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.QaqcBatch,
                Name = "Last 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"batchName\",\"tile\":{\"type\":\"lastViewedSamples\",\"param\":{}}}"
            });
            await _customViewQueries.CreateAsync(new CustomViewModel
            {
                CustomViewTypeId = CustomViewType.QaqcBatch,
                Name = "Top 15 viewed",
                Data = "{\"sortDirection\":\"asc\",\"sortField\":\"batchName\",\"tile\":{\"type\":\"topViewedSamples\",\"param\":{}}}"
            });
        }
    }
}
