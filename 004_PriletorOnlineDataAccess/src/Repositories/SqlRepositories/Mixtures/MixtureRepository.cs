/*
 * Creates mixtures as new inventory records built from existing inventory items, and reads them
 * back with their related data. Create runs CreateAttempt, which checks components against stock,
 * units and an optional template, deducts the used amounts from each source inventory and saves
 * everything in one SaveChangesAsync call; a concurrency failure is retried once. GetAsync loads a
 * mixture and its components in two queries on one context, then records the view in per-user
 * last-viewed and global top-viewed tables before saving. The upload helpers work with inventory
 * upload rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Mixtures;
using Priletor.Online.DataAccess.SqlConverters.Mixtures;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Mixtures
{
    // The sibling namespace SqlRepositories.Inventory would hide the entity type otherwise.
    using Inventory = Priletor.Online.DataAccess.Entities.Inventory;

    /// <summary>
    /// Repository for inventory rows that act as mixtures, built on the generic inventory
    /// repository base.
    /// </summary>
    public class MixtureRepository : BaseRepository<Inventory>, IMixtureRepository
    {
        /// <summary>
        /// Kept here as well as in the base so the view-tracking methods can read the current
        /// UserId.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        public MixtureRepository(IApplicationContext applicationContext, IContextFactory contextFactory) : base(contextFactory, applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// At most two attempts run: the first attempt rethrows DbUpdateConcurrencyException so it
        /// lands here, while the second turns that exception into a DbEntityValidationException, so
        /// a second concurrency failure never reaches this catch.
        /// </summary>
        public async Task<Inventory> Create(MixtureModel model)
        {
            try
            {
                return await CreateAttempt(model, true);
            }
            catch (DbUpdateConcurrencyException)
            {
                return await CreateAttempt(model, false);
            }
        }

        public override async Task<Inventory> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            // The mixture entity-type title is the ObjectType key for both view-tracking tables.
            var objectType = EntityType.Mixture.GetTitle();
            var dbContext = GetContext(false);

            var inventory = await dbContext
                .Inventories
                .Include(i => i.Location)
                .Include(i => i.Location.LocationStorageRules)
                .Include(i => i.Location.LocationStorageRules.Select(x => x.StorageRule))
                .Include(i => i.Supplier)
                .Include(i => i.InventoriesUploads)
                .Include(i => i.InventoriesUploads.Select(x => x.Upload))
                .Include(i => i.InventoriesUploads.Select(x => x.DocumentType))
                .Include(i => i.VendorProduct.Packaging)
                .Include(i => i.VendorProduct.Unit)
                .Include(i => i.VendorProduct.VendorProductsUploads)
                .Include(i => i.VendorProduct.VendorProductsUploads.Select(x => x.Upload))
                .Include(i => i.VendorProduct.VendorProductsUploads.Select(x => x.DocumentType))
                .Include(i => i.VendorProduct.Vendor)
                .Include(i => i.VendorProduct.Product)
                .Include(i => i.VendorProduct.Product.ProductImages)
                .Include(i => i.VendorProduct.Product.ProductDocuments)
                .Include(i => i.VendorProduct.Product.ProductDocuments.Select(x => x.Upload))
                .Include(i => i.VendorProduct.Product.ProductDocuments.Select(x => x.DocumentType))
                .Include(i => i.VendorProduct.Product.ProductSafetyTypes.Select(pst => pst.SafetyType))
                .Include(i => i.VendorProduct.Product.ProductStorageRules.Select(pst => pst.StorageRule))
                .Include(i => i.VendorProduct.Product.ProductWarningTypes.Select(pst => pst.WarningType))
                .Include(i => i.ConsumptionUnit)
                .Include(i => i.StorageUnit)
                .Include(i => i.MixtureTemplate)
                .FirstOrDefaultAsync(i => i.Id == id);

            // The list is not kept; its entities are loaded into the same context as the inventory
            // above, where EF can attach them to the mixture's component collection along with
            // their products, uploads and unit base units.
            await dbContext
                .MixtureComponents
                .Include(mc => mc.InventoryComponent.VendorProduct.Product)
                .Include(mc => mc.InventoryComponent.VendorProduct.Product.ProductDocuments)
                .Include(mc => mc.InventoryComponent.VendorProduct.Product.ProductDocuments.Select(x => x.Upload))
                .Include(mc => mc.InventoryComponent.VendorProduct.Product.ProductDocuments.Select(x => x.DocumentType))
                .Include(mc => mc.InventoryComponent.VendorProduct.VendorProductsUploads)
                .Include(mc => mc.InventoryComponent.VendorProduct.VendorProductsUploads.Select(x => x.Upload))
                .Include(mc => mc.InventoryComponent.VendorProduct.VendorProductsUploads.Select(x => x.DocumentType))
                .Include(mc => mc.InventoryComponent.InventoriesUploads)
                .Include(mc => mc.InventoryComponent.InventoriesUploads.Select(x => x.Upload))
                .Include(mc => mc.InventoryComponent.InventoriesUploads.Select(x => x.DocumentType))
                .Include(mc => mc.Unit.BaseUnit)
                .Where(x => x.InventoryMixtureId == id)
                .ToListAsync();

            // Both view updates only stage changes; the single SaveChangesAsync below persists
            // them, and it runs even when no inventory matched id.
            await LastViewedMixturesUpdate(dbContext, id, objectType);
            await TopViewedMixturesUpdate(dbContext, id, objectType);

            await dbContext.SaveChangesAsync();
            return inventory;
        }

        public IEntityUpload CreateUpload()
        {
            // The upload entity is only created by the set, not added to it; the caller attaches
            // it.
            return GetContext(false).InventoriesUploads.Create();
        }

        public async Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false)
        {
            var context = GetContext(false);
            // "InventoryId" names the foreign key the shared helper filters upload rows by.
            await BaseUploadRepositoryExtensions.RemoveUploadAsync<InventoryUploadModel, InventoriesUpload>(this, context, uploads, entityId, "InventoryId", save, throwNotFound);
        }

        private async Task<Inventory> CreateAttempt(MixtureModel model, bool first)
        {
            var dbContext = GetContext(false);
            
            // The template is loaded with its components so the checks after the component loop
            // can compare against them.
            var template = await dbContext
                .MixtureTemplates
                .Include(x => x.MixTemplComps)
                .FirstOrDefaultAsync(x => x.Id == model.MixtureTemplateId);

            // A MixtureTemplateId of zero or less with no match means no template; a positive id
            // that matches nothing is rejected.
            if (template == null && model.MixtureTemplateId > 0)
            {
                throw new DbEntityValidationException($"No Mixture was found with the id: {model.MixtureTemplateId}");
            }

            // The new mixture gets its values from the model; components are added to its
            // InventoryMixture collection in the loop below.
            var entity = dbContext.Inventories.Create();
            MixtureConverter.PopulateNewEntity(model, entity);

            var ids = (from x in model.MixtureComponents
                select x.InventoryComponentId).Distinct().ToArray();

            // Duplicates are found by count: component ids 4, 4 and 9 give two distinct ids
            // against three components, so the model is rejected.
            if (ids.Count() < model.MixtureComponents.Count())
            {
                throw new DbEntityValidationException("There are duplicated inventories in mixture components.");
            }
            
            // Each source inventory is loaded with its storage unit and vendor product, which the
            // unit checks and template check read.
            var inventories = await dbContext
                .Inventories
                .Include(x => x.StorageUnit)
                .Include(x => x.VendorProduct)
                .Where(x => ids.Contains(x.Id))
                .ToListAsync();

            // Units for both the requested amounts and the sources' storage units are fetched in
            // one query.
            var unitIds = (from x in model.MixtureComponents
                select x.UnitId).Union(from x in inventories
                select x.StorageUnitId).Distinct().ToArray();

            var units = await dbContext
                .Units
                .Where(x => unitIds.Contains(x.Id))
                .ToListAsync();

            foreach (var item in model.MixtureComponents)
            {
                var storedInventory = inventories.FirstOrDefault(x => x.Id == item.InventoryComponentId);
                if (storedInventory == null)
                {
                    throw new DbEntityValidationException($"No Inventory was found with the id: {item.InventoryComponentId}");
                }
                // A unit without a BaseUnitId is its own base, so both sides resolve to a base id
                // before comparing.
                var baseUsUnitId = storedInventory.StorageUnit.BaseUnitId ?? storedInventory.StorageUnitId;

                var unit = units.FirstOrDefault(x => x.Id == item.UnitId);
                if (unit == null)
                {
                    throw new DbEntityValidationException($"No Unit was found with the id: {item.UnitId}");
                }
                var baseUnitId = unit.BaseUnitId ?? unit.Id;

                // Only units sharing a base are convertible; e.g. a storage unit with BaseUnitId 7
                // and a requested unit whose id is 7 with no base both resolve to 7 and pass.
                if (baseUsUnitId != baseUnitId)
                {
                    throw new DbEntityValidationException("Unsupported unit conversion.");
                }

                // Both sides are compared in base units: with AvailableAmount 2, storage factor
                // 1000, requested 500 at factor 1, 2000 >= 500 passes, and the adjustment below
                // gives (2000 - 500) / 1000 = 1.5 left in storage units.
                if (storedInventory.AvailableAmount * storedInventory.StorageUnit.ConversionFactor <
                    item.Amount * unit.ConversionFactor)
                {
                    //other user might use it simultaneously
                    throw new DbEntityValidationException($"There is not enough amount. Inventory id: {storedInventory.Id}");
                }

                //adjust available amount                
                storedInventory.AvailableAmount = (storedInventory.AvailableAmount *
                                                  storedInventory.StorageUnit.ConversionFactor -
                                                  item.Amount * unit.ConversionFactor) /
                                                  storedInventory.StorageUnit.ConversionFactor;
                // Remainders below 0.01, such as 0.005 from rounding, are snapped to zero.
                if (storedInventory.AvailableAmount < 0.01)
                {
                    storedInventory.AvailableAmount = 0;
                }

                // A zero TotalAmount gets int.MaxValue instead of dividing by zero; otherwise with
                // TotalAmount 3 and 1.5 left the percent is 50.
                if (storedInventory.TotalAmount == 0)
                {
                    storedInventory.AmountPercent = int.MaxValue;
                }
                else
                {
                    storedInventory.AmountPercent =
                        100 * storedInventory.AvailableAmount / storedInventory.TotalAmount;
                }

                //create mixture component
                var mixComp = dbContext.MixtureComponents.Create();
                // The component row is filled from the model item and added to the new mixture, so
                // it is saved with the mixture and the adjusted source amounts.
                MixtureComponentConverter.PopulateNewEntity(item, mixComp);
                entity.InventoryMixture.Add(mixComp);
            }

            // The mixture is added before the template check, which reads components through its
            // InventoryMixture collection.
            dbContext.Inventories.Add(entity);

            if (template != null)
            {
                var comps = template.MixTemplComps.ToList();
                foreach(var mtc in comps)
                {
                    // Components are grouped by product; each template component must be matched
                    // by components of its product.
                    var gr = entity.InventoryMixture.Where(x => x.InventoryComponent.VendorProduct.ProductId == mtc.ProductId);

                    // Every component of a template product must use exactly the template's unit.
                    if (gr.Any(x => x.UnitId != mtc.UnitId))
                    {
                        throw new DbEntityValidationException($"Incorrect unit in component for Product with the id: {mtc.ProductId}");
                    }

                    // The template amount is a minimum in base units: the sum of the matching
                    // components, each scaled by its unit factor, must reach it, and an empty
                    // group sums to zero and fails unless the template amount is zero.
                    if (mtc.Amount * mtc.Unit.ConversionFactor > gr.Sum(x => x.Amount * x.Unit.ConversionFactor))
                    {
                        throw new DbEntityValidationException($"Incorrect amount for Product with the id: {mtc.ProductId}");
                    }
                }
            }

            // These amounts come from PopulateNewEntity; a mixture with either at zero is refused
            // before anything is saved.
            if (entity.AvailableAmount == 0 || entity.TotalAmount == 0)
            {
                throw new DbEntityValidationException($"Failed to create mixture. Total amount = 0.");
            }

            try
            {
                await dbContext.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // On the first attempt the exception goes back to Create for a retry; on the retry
                // it becomes a user-facing validation error.
                if (first)
                {
                    throw;
                }
                throw new DbEntityValidationException("Database table locked. Please try again later.");
            }

            return entity;
        }

        private async Task LastViewedMixturesUpdate(IPriletorDB dbContext, int mixtureId, string objectType)
        {
            // Last-viewed entries are per user and object type; an existing entry only gets its
            // timestamp refreshed.
            var lastViewed = await dbContext.LastViewedObjects.FirstOrDefaultAsync(l => (l.ObjectId == mixtureId) && (l.UserId == _applicationContext.UserId) && (l.ObjectType == objectType));
            if (lastViewed == null)
            {
                // Ordered oldest first so the entry removed at the limit is the least recently
                // viewed.
                var lastViewedItems = dbContext.LastViewedObjects.Where(l => (l.UserId == _applicationContext.UserId) && (l.ObjectType == objectType)).OrderBy(l => l.ViewedOn).ToArray();

                // At most one entry is removed per new view, keeping the count near
                // Constants.LastViewedObjectsLimit.
                if (lastViewedItems.Length >= Constants.LastViewedObjectsLimit)
                {
                    dbContext.LastViewedObjects.Remove(lastViewedItems.First());
                }

                // A missing UserId is stored as 0 through GetValueOrDefault.
                dbContext.LastViewedObjects.Add(new LastViewedObject() { ObjectId = mixtureId, ObjectType = objectType, UserId = _applicationContext.UserId.GetValueOrDefault(), ViewedOn = DateTime.UtcNow });
            }
            else
            {
                lastViewed.ViewedOn = DateTime.UtcNow;
            }
        }

        private async Task TopViewedMixturesUpdate(IPriletorDB dbContext, int mixtureId, string objectType)
        {
            // Top-viewed counts are shared across users: one row per object and type, starting at
            // 1 and incremented on each later view.
            var topViewed = await dbContext.TopViewedObjects.FirstOrDefaultAsync(t => (t.ObjectId == mixtureId) && (t.ObjectType == objectType));
            if (topViewed == null)
            {
                dbContext.TopViewedObjects.Add(new TopViewedObject() { ObjectId = mixtureId, ObjectType = objectType, ViewsCount = 1 });
            }
            else
            {
                topViewed.ViewsCount++;
            }
        }
    }
}
