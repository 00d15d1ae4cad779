/*
 * Manages location records: reading, paged search, and create, update and delete. Create and
 * Update stamp audit fields with the current user id and UTC time, rebuild the location's storage
 * rules from the model, reconcile its image uploads against the model's list, and then persist
 * with SaveAsync. When that save fails, the helpers look for a missing parent or an unknown
 * storage rule to report instead; otherwise the original exception is rethrown. Update also
 * rejects a parent that would make the location tree cyclic, and Delete refuses a location that
 * still has child locations or inventory.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation.Location
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;

    using Abstract.Location;

    using Common.Enums;
    using Common.Paging;
    using Common.Utils;

    using DataAccess.Entities;
    using DataAccess.Entities.Helpers;
    using DataAccess.Filters;
    using DataAccess.Repositories.Abstract;
    using DataAccess.Repositories.Abstract.Inventory;
    using DataAccess.Repositories.Abstract.Location;
    using DataAccess.SqlConverters.Location;

    using Priletor.Online.Models;

    using Task = System.Threading.Tasks.Task;

    public class LocationLogic : ILocationLogic
    {
        /// <summary>
        /// Source of the current user's id for the CreatedBy and UpdatedBy audit stamps on
        /// locations and their storage rules.
        /// </summary>
        private readonly IApplicationContext applicationContext;
        private readonly ILocationRepository locationRepository;
        private readonly ILocationStorageRuleRepository locationStorageRuleRepository;

        private readonly IStorageRuleRepository storageRuleRepository;

        private readonly IInventoryRepository inventoryRepository;

        public LocationLogic(
            IApplicationContext applicationContext,
            ILocationRepository locationRepository,
            ILocationStorageRuleRepository locationStorageRuleRepository,
            IStorageRuleRepository storageRuleRepository,
            IInventoryRepository inventoryRepository)
        {
            this.applicationContext = applicationContext;
            this.locationRepository = locationRepository;
            this.locationStorageRuleRepository = locationStorageRuleRepository;
            this.storageRuleRepository = storageRuleRepository;
            this.inventoryRepository = inventoryRepository;
        }

        public async Task<IEnumerable<LocationModel>> GetAllAsync()
        {
            return (await this.locationRepository.GetAsync(false))
                .Select(l => l.ToModel(1));
        }

        public async Task<LocationModel> GetByIdAsync(int id)
        {
            return (await this.locationRepository.GetAsync(id)).ToModel(1);
        }

        public async Task<PageResponse<LocationModel>> Search(PageRequest<LocationFilter> request)
        {
            var pagingEngine = locationRepository.GetPagingEngine(request.Skip, request.Take, request.SortField, request.SortOrder, request.Filter);

            // Count and page items are awaited separately from the same engine, built from the
            // request's window, sort and filter.
            var totalCount = await pagingEngine.GetTotalCountAsync();
            var locations = await pagingEngine.GetPageItemsAsync();

            return new PageResponse<LocationModel>(request)
            {
                TotalCount = totalCount,
                PageItems = locations.Select(l => l.ToModel(1))
            };
        }

        public async Task<LocationModel> Create(LocationModel locationModel)
        {
            // Audit fields are set on the model before PopulateEntity runs, so they are in place
            // when the model fills the new entity.
            locationModel.CreatedBy = applicationContext.UserId;
            locationModel.CreatedOn = DateTime.UtcNow;

            var locationEntity = this.locationRepository.Create();

            locationModel.PopulateEntity(locationEntity);

            // Storage rules and uploads are staged on the entity graph here, before the SaveAsync
            // below.
            AddNewLocationStorageRules(locationModel, locationEntity);

            await UpdateUploads(locationModel, locationEntity);

            try
            {
                await this.locationRepository.SaveAsync();
            }
            catch (Exception e)
            {
                // The save error is translated. A missing parent id raises ObjectNotFoundException
                // first, then an unknown storage rule id does the same. If both checks pass,
                // CheckStorageRulesAndThrow rethrows the original exception, so this catch never
                // swallows a failure.
                await this.CheckParent(locationModel.ParentId, e);
                await CheckStorageRulesAndThrow(locationModel.LocationStorageRules, e);
            }

            // The result is mapped from the saved entity, not from the input model.
            return locationEntity.ToModel(1);
        }

        public async Task Update(LocationModel locationModel)
        {
            locationModel.UpdatedBy = applicationContext.UserId;
            locationModel.UpdatedOn = DateTime.UtcNow;

            // EntityType.LocationUpload is passed with the load; UpdateUploads below compares the
            // model's images against this entity's LocationUploads.
            var locationEntity = await this.locationRepository.GetAsync(locationModel.Id, false, EntityType.LocationUpload);

            if (locationEntity == null)
            {
                throw new ObjectNotFoundException($"No Location was found with the id: {locationModel.Id}");
            }

            // The cycle check runs before PopulateEntity, so a rejected parent leaves the loaded
            // entity unchanged.
            await CheckParentIsDescendant(locationModel);

            locationModel.PopulateEntity(locationEntity);

            // Existing storage rules are deleted and then rebuilt from the model, so the model's
            // list replaces them entirely. A null or empty list leaves the location with no rules.
            await locationStorageRuleRepository.DeleteAsync(locationModel.Id, false);

            AddNewLocationStorageRules(locationModel, locationEntity);

            await UpdateUploads(locationModel, locationEntity);

            try
            {
                await this.locationRepository.SaveAsync();
            }
            catch (Exception e)
            {
                // Only storage rules are rechecked here, because the parent's existence was
                // already verified by CheckParentIsDescendant.
                await CheckStorageRulesAndThrow(locationModel.LocationStorageRules, e);
            }
        }

        public async Task Delete(int id)
        {
            // The guard runs first, so nothing is removed when children or inventory remain.
            // Storage rules and uploads are removed before the location itself.
            await ThrowIfHasChildrenOrInventory(id);

            await locationStorageRuleRepository.DeleteAsync(id, false);
            await locationRepository.RemoveUploadAsync(id, null, false, false);

            await locationRepository.DeleteAsync(id, true, false);
        }

        /// <summary>
        /// Creates a new storage rule entity for every model rule, stamps it with the current user
        /// and UTC time, and adds it to the location's collection. Null or empty input adds
        /// nothing.
        /// </summary>
        private void AddNewLocationStorageRules(LocationModel locationModel, Location locationEntity)
        {
            if (locationModel.LocationStorageRules != null && locationModel.LocationStorageRules.Any())
            {
                foreach (var model in locationModel.LocationStorageRules)
                {
                    var entity = locationStorageRuleRepository.Create();
                    model.CreatedBy = applicationContext.UserId;
                    model.CreatedOn = DateTime.UtcNow;
                    model.PopulateNewEntity(entity);
                    locationEntity.LocationStorageRules.Add(entity);
                }
            }
        }

        /// <summary>
        /// Reconciles the entity's uploads with the model's images. A null image list leaves the
        /// uploads untouched, while an empty list removes all of them.
        /// </summary>
        private async Task UpdateUploads(LocationModel locationModel, Location locationEntity)
        {
            if (locationModel.LocationImages == null)
            {
                return;
            }

            // Example: entity uploads {1, 2, 3} and model images {2, 4} give removedIds {1, 3}.
            // The loop then updates 2 in place and creates 4.
            var removedIds = locationEntity.LocationUploads.Select(x => x.UploadId).Except(locationModel.LocationImages.Select(x => x.UploadId)).ToArray();

            if (removedIds.Length > 0)
            {
                await locationRepository.RemoveUploadAsync(locationEntity.Id, removedIds, false, false);
            }

            int orderNumber = 1;
            foreach (var locationUploadModel in locationModel.LocationImages.ToList())
            {
                // SingleOrDefault throws if the entity holds the same UploadId twice.
                var uploadEntity = locationEntity.LocationUploads.SingleOrDefault(x => x.UploadId == locationUploadModel.UploadId);
                if (uploadEntity == null)
                {
                    locationUploadModel.OrderNumber = orderNumber;
                    uploadEntity = (LocationUpload)locationRepository.CreateUpload();
                    locationUploadModel.PopulateNewEntity(uploadEntity);
                    locationEntity.LocationUploads.Add(uploadEntity);
                }
                else
                {
                    locationUploadModel.OrderNumber = orderNumber;
                    locationUploadModel.PopulateEntity(uploadEntity);
                }
                orderNumber = 0;
            }
        }

        /// <summary>
        /// Walks up the Parent chain from the requested parent; reaching the location's own id
        /// means the move would create a cycle. Example: moving location 5 under 9, whose parent is
        /// 5, visits 9 and then 5, and throws. Making 5 its own parent throws on the first step. A
        /// parent that cannot be found throws not found, and a location with no ParentId skips the
        /// check.
        /// </summary>
        private async Task CheckParentIsDescendant(LocationModel locationModel)
        {
            if (locationModel.ParentId.HasValue)
            {
                var targetParent = await locationRepository.GetAsync(locationModel.ParentId.Value);
                if (targetParent == null)
                {
                    throw new ObjectNotFoundException(
                        $"No parent location was found with the id: {locationModel.ParentId.Value}");
                }

                while (targetParent != null)
                {
                    if (targetParent.Id == locationModel.Id)
                    {
                        throw new UpdateException(
                            $"The specified parent with id {locationModel.ParentId.Value} is a descendant of the location with id: {locationModel.Id}");
                    }

                    targetParent = targetParent.Parent;
                }
            }
        }

        /// <summary>
        /// Called only after a failed save. A parent id that is absent, zero or negative is treated
        /// as no parent and skips the lookup.
        /// </summary>
        private async Task CheckParent(int? parentId, Exception ex)
        {
            if (parentId.HasValue && parentId.Value > 0)
            {
                var targetParent = await this.locationRepository.GetAsync(parentId.Value, false);
                if (targetParent == null)
                {
                    throw new ObjectNotFoundException($"No parent location was found with the id: {parentId}");
                }
            }
        }

        /// <summary>
        /// Loads every storage rule and throws not found for the first model rule whose
        /// StorageRuleId is absent; a null rule list is treated as empty. If all ids exist, the
        /// original save exception is rethrown, so this method never returns normally.
        /// </summary>
        private async Task CheckStorageRulesAndThrow(IEnumerable<LocationStorageRuleModel> locationStorageRules, Exception ex)
        {
            var srs = await storageRuleRepository.GetAsync(false);
            foreach (var model in locationStorageRules ?? Enumerable.Empty<LocationStorageRuleModel>())
            {
                if (srs.Any(s => s.Id == model.StorageRuleId) == false)
                {
                    throw new ObjectNotFoundException($"No StorageRule was found with the id: {model.StorageRuleId}");
                }
            }

            throw ex;
        }

        /// <summary>
        /// A location that cannot be found passes the guard, and the delete proceeds. Child
        /// locations are checked before inventory.
        /// </summary>
        private async Task ThrowIfHasChildrenOrInventory(int id)
        {
            var location = await this.locationRepository.GetAsync(id);

            if (location != null)
            {
                if (location.Locations != null && location.Locations.Any())
                {
                    throw new UpdateException("Failed to delete location " + location.Name + " because it has child locations.");
                }

                var filter = new InventoryFilter
                {
                    LocationId = id
                };

                // Take is 1 because only the first matching inventory's name is needed for the
                // error message.
                var pageRequest = new PageRequest<InventoryFilter>
                {
                    Take = 1,
                    Filter = filter
                };

                var inventories = await inventoryRepository.Search(pageRequest);

                if (inventories.Count > 0)
                {
                    throw new UpdateException("Failed to delete location " + location.Name + " because it is associated with inventory " + inventories.PageItems.First().Name + ".");
                }
            }
        }
    }
}
