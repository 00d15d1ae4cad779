/*
 * Handles inventory records: paged search, loading one by id, and creating or updating one from an
 * InventoryModel. Create and Update stamp the current user and UTC time on the model, copy it into
 * a repository-tracked entity through InventoryConverter, reconcile the entity's upload links with
 * the model's Uploads list, then save once. Create first requires an existing vendor product. A
 * failed save goes to CheckInventoryAndThrow, which rethrows the caught exception.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Inventory;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Inventory
{
    using Priletor.Online.DataAccess.Entities;
    using Priletor.Online.DataAccess.Entities.Helpers;

    public class InventoryLogic : IInventoryLogic
    {

        private readonly IApplicationContext applicationContext;
        private readonly IInventoryRepository inventoryRepository;
        private readonly IVendorProductRepository vendorProductRepository;

        public InventoryLogic(IApplicationContext applicationContext, IInventoryRepository inventoryRepository, IVendorProductRepository vendorProductRepository)
        {
            this.applicationContext = applicationContext;
            this.inventoryRepository = inventoryRepository;
            this.vendorProductRepository = vendorProductRepository;
        }

        public async Task<PageResponse<InventoryModel>> Search(PageRequest<InventoryFilter> request)
        {
            // The repository already returns models, so no conversion happens here.
            return await inventoryRepository.Search(request);
        }

        public async Task<InventoryModel> GetByIdAsync(int id)
        {
            return InventoryConverter.ToInventoryModel(await inventoryRepository.GetAsync(id, true));
        }

        public async Task<InventoryModel> Create(InventoryModel inventoryModel)
        {
            inventoryModel.CreatedBy = applicationContext.UserId;
            inventoryModel.CreatedOn = DateTime.UtcNow;

            // Looked up before the entity is created, so a missing or unknown VendorProductId
            // throws ObjectNotFoundException before Create is called.
            VendorProduct vendorProduct = await GetVendorProduct(inventoryModel.VendorProductId);

            //From model to new inventory object
            Inventory inventory = inventoryRepository.Create();
            InventoryConverter.PopulateNewEntity(inventoryModel, inventory, vendorProduct);
            await UpdateUploads(inventoryModel, inventory);

            try
            {
                await inventoryRepository.SaveAsync();
            }
            catch (Exception ex)
            {
                // The exception is thrown again, so a failed save never reaches the return below.
                await CheckInventoryAndThrow(inventoryModel, ex);
            }

            // Built from the entity after SaveAsync, not from the input model.
            return InventoryConverter.ToInventoryModel(inventory);
        }

        public async Task Update(InventoryModel inventoryModel)
        {
            inventoryModel.UpdatedBy = applicationContext.UserId;
            inventoryModel.UpdatedOn = DateTime.UtcNow;

            //Get Inventory entity
            Inventory inventory = await inventoryRepository.GetAsync(inventoryModel.Id);            
            // An unknown Id throws ObjectNotFoundException before the entity is changed; Update
            // never creates a record.
            if (inventory == null)
            {
                throw new System.Data.ObjectNotFoundException($"No Inventory was found with the id: {inventoryModel.Id}");
            }

            //Populate Inventory
            InventoryConverter.PopulateEntity(inventoryModel, inventory);
            await UpdateUploads(inventoryModel, inventory);
            try
            {
                await inventoryRepository.SaveAsync();
            }
            catch (Exception ex)
            {
                await CheckInventoryAndThrow(inventoryModel, ex);
            }
        }

        /// <summary>
        /// Matches inventory.InventoriesUploads to inventoryModel.Uploads by UploadId. A null list
        /// leaves the links untouched, and an empty list removes them all. Example: the entity
        /// links uploads 4 and 7 and the model lists 7 and 9, so 4 is removed through the
        /// repository, 7's link is updated in place, and a new link for 9 is added to the entity.
        /// </summary>
        private async Task UpdateUploads(InventoryModel inventoryModel, Inventory inventory)
        {
            if (inventoryModel.Uploads == null)
            {
                return;
            }

            // Ids linked on the entity but missing from the model; Except also drops repeated ids.
            var uploadIdsForRemoval = inventory.InventoriesUploads
                .Select(x => x.UploadId)
                .Except(inventoryModel.Uploads.Select(x => x.UploadId))
                .ToArray();

            if (uploadIdsForRemoval.Length > 0)
            {
                await inventoryRepository.RemoveUploadAsync(inventory.Id, uploadIdsForRemoval);
            }

            //loop through the upload list and if there is no link, it will create one
            int orderNumber = 1;
            foreach (InventoryUploadModel inventoryUploadModel in inventoryModel.Uploads.ToList())
            {
                //Add/update inventory upload relation
                InventoriesUpload inventoriesUpload = inventory.InventoriesUploads.SingleOrDefault(x => x.UploadId == inventoryUploadModel.UploadId);
                // SingleOrDefault throws if the entity holds two links with the same UploadId.
                if (inventoriesUpload == null)
                {
                    inventoryUploadModel.OrderNumber = orderNumber;
                    // The cast throws if CreateUpload returns anything other than an
                    // InventoriesUpload.
                    inventoriesUpload = (InventoriesUpload)inventoryRepository.CreateUpload();

                    inventoryUploadModel.PopulateNewEntity(inventoriesUpload);
                    inventory.InventoriesUploads.Add(inventoriesUpload);
                }
                else
                {
                    inventoryUploadModel.OrderNumber = orderNumber;
                    inventoryUploadModel.PopulateEntity(inventoriesUpload);
                }

                orderNumber = 0;
            }
        }

        /// <summary>
        /// Throws the caught exception again, so callers see the save failure.
        /// </summary>
        private Task CheckInventoryAndThrow(InventoryModel inventoryModel, Exception ex)
        {
            throw ex;
        }

        /// <summary>
        /// A null id and an id the repository cannot find both end in the same
        /// ObjectNotFoundException.
        /// </summary>
        private async Task<VendorProduct> GetVendorProduct(int? vendorProductId)
        {


            if (vendorProductId != null)
            {
                VendorProduct vendorProduct = await vendorProductRepository.GetAsync(vendorProductId.Value);
                if (vendorProduct != null)
                {
                    return vendorProduct;
                }
            }

            throw new System.Data.ObjectNotFoundException($"No VendorProduct was found with the id: {vendorProductId}");
        }
    }
}
