/*
 * Reads and searches inventory rows through an Entity Framework context and records which
 * inventories are viewed. GetAsync loads one non-mixture inventory with its related data, then
 * updates the current user's last-viewed list and the global per-inventory view counter before
 * saving everything in one SaveChangesAsync call. Search builds one IQueryable step by step: an
 * optional restriction to last-viewed or top-viewed ids, then the filter conditions, a count,
 * sorting and paging. After paging, the page can be reordered to follow the view-history order.
 * The two view-update helpers only stage changes on the context they are given, so the caller must
 * save that same context afterwards.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    /// <summary>
    /// Inventory repository that adds view tracking, filtering and sorting on top of the base
    /// repository's context handling.
    /// </summary>
    public class InventoryRepository : BaseRepository<Entities.Inventory>, IInventoryRepository
    {
        /// <summary>
        /// Kept alongside the base class copy because the view-tracking queries read the current
        /// user's UserId from it.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        public InventoryRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
            : base(contextFactory, applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns null when the id does not exist or belongs to a mixture, because of the
        /// !IsMixture condition. The view is still recorded for the requested id either way, since
        /// the tracking calls run after the query whatever it returned.
        /// </summary>
        public override async Task<Entities.Inventory> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            var objectType = EntityType.Inventory.GetTitle();
            var dbContext = GetContext();
            Entities.Inventory result = await dbContext.Inventories
                 .Include(i => i.Location)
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
                 .FirstOrDefaultAsync(i => i.Id == id && !i.IsMixture);
            // Both updates are staged on the same dbContext, so the single SaveChangesAsync below
            // writes the last-viewed and top-viewed changes together.
            await LastViewedInventoriesUpdate(dbContext, id, objectType);
            await TopViewedInventoriesUpdate(dbContext, id, objectType);
            await dbContext.SaveChangesAsync();

            return result;
        }

        /// <summary>
        /// Returns one page of inventory models plus the total count of all matching rows before
        /// paging. When there is no explicit sort field and a view-history mode is on, items on the
        /// page follow the view order rather than name order.
        /// </summary>
        public async Task<PageResponse<InventoryModel>> Search(PageRequest<InventoryFilter> request)
        {
            // Empty arrays by default, so the reordering step further down is skipped unless a
            // view-history mode filled one of them.
            var lastViewedIds = new int[0];
            var topViewedIds = new int[0];
            var result = new PageResponse<InventoryModel>(request);
            var dbContext = GetContext();
            // Turned on because this query has no Include calls, so navigation properties on the
            // returned entities load on first access.
            dbContext.Configuration.LazyLoadingEnabled = true;
            dbContext.Configuration.ProxyCreationEnabled = true;
            IQueryable<Entities.Inventory> query = dbContext.Inventories.AsQueryable();

            if (request?.Filter != null)
            {
                // ShowLastViewed wins over ShowTopViewed: with both set, only the last-viewed
                // restriction applies, and the other filters are then combined with it by AND.
                if (request.Filter.ShowLastViewed)
                {
                    lastViewedIds = GetLastViewedInventoryIds(dbContext);
                    // The id array is loaded into memory first, and Contains over it becomes an IN
                    // list in the SQL query.
                    query = query.Where(i => lastViewedIds.Contains(i.Id));
                }
                else if (request.Filter.ShowTopViewed)
                {
                    topViewedIds = GetTopViewedInventoryIds(dbContext);
                    query = query.Where(i => topViewedIds.Contains(i.Id));
                }

                query = ApplyFilter(query, request.Filter);
            }

            // Counted after filtering but before Skip/Take, so TotalCount covers every matching
            // row, not just this page.
            result.TotalCount = await query.CountAsync();
            // With no sort field the default is ascending by Name; Skip and Take below need some
            // ordering in place before they can page the query.
            query = string.IsNullOrEmpty(request?.SortField)
                ? query.OrderBy(i => i.Name)
                : ApplySorting(query, request.SortField, request.SortOrder);
            query = query
                .Skip(request.Skip)
                .Take(request.Take);
            var inventories = await query.ToListAsync();
            var inventoriesByViewesOrder = new List<Entities.Inventory>();

            // The page was cut in Name order, and only the rows on that page are then rearranged.
            // Example: lastViewedIds [7, 3, 9] (newest first) and a page [3, 7, 9] gives [7, 3,
            // 9]. Ids that are not on this page are skipped by the null check.
            if (string.IsNullOrEmpty(request?.SortField) && lastViewedIds.Any())
            {
                foreach (var inventoryId in lastViewedIds)
                {
                    var inventory = inventories.Find(i => i.Id == inventoryId);
                    if (inventory != null)
                    {
                        inventoriesByViewesOrder.Add(inventory);
                    }
                }
            }
            else if (string.IsNullOrEmpty(request?.SortField) && topViewedIds.Any())
            {
                foreach (var inventoryId in topViewedIds)
                {
                    var inventory = inventories.Find(i => i.Id == inventoryId);
                    if (inventory != null)
                    {
                        inventoriesByViewesOrder.Add(inventory);
                    }
                }
            }
            else
            {
                // An explicit sort field, or no view-history mode, keeps the order the database
                // returned.
                inventoriesByViewesOrder = inventories;
            }

            result.PageItems = inventoriesByViewesOrder.Select(i => InventoryConverter.ToInventoryModel(i)).ToList();

            return result;
        }

        /// <summary>
        /// Exact, case-sensitivity-as-database-collation match on Name; if several rows share the
        /// name, whichever the database returns first is used.
        /// </summary>
        public async Task<InventoryModel> GetByNameAsync(string name)
        {
            var dbContext = GetContext();

            Entities.Inventory result = await dbContext.Inventories
                 .FirstOrDefaultAsync(i => i.Name == name);

            return InventoryConverter.ToInventoryModel(result);
        }

        /// <summary>
        /// Matches sortField against each sort-field title ignoring case; an unrecognised field
        /// falls back to ascending Id, so paging still has a fixed order.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplySorting(IQueryable<Entities.Inventory> query, string sortField, SortOrder sortOrder)
        {
            if (sortField.Equals(DataAccess.Enums.InventorySortFields.Name.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.Name);
            }

            if (sortField.Equals(DataAccess.Enums.InventorySortFields.ItemCode.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.ItemCode);
            }

            if (sortField.Equals(DataAccess.Enums.InventorySortFields.AmountPercent.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.AmountPercent);
            }

            if (sortField.Equals(DataAccess.Enums.InventorySortFields.TotalAmount.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                // Total amounts are only comparable within one base unit, so rows are first
                // grouped by base unit (a unit with no BaseUnitId counts as its own base), always
                // ascending whatever sortOrder is. Then the amount is normalised by the storage
                // unit's ConversionFactor. Example: 2 at factor 1000 sorts as 2000, above 500 at
                // factor 1.
                var orderedByBaseUnit = query.OrderBy(i => (i.StorageUnit.BaseUnitId ?? i.StorageUnitId));
                // The final ThenBy on Id breaks ties so that the same rows land on the same page
                // between requests.
                return sortOrder == SortOrder.Desc ? orderedByBaseUnit.ThenByDescending(i => (i.TotalAmount * i.StorageUnit.ConversionFactor)).ThenBy(i => i.Id) : orderedByBaseUnit.ThenBy(i => (i.TotalAmount * i.StorageUnit.ConversionFactor)).ThenBy(i => i.Id);
            }

            if (sortField.Equals(DataAccess.Enums.InventorySortFields.ShelfLife.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.ShelfLife);
            }

            if (sortField.Equals(DataAccess.Enums.InventorySortFields.Location.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.Location.Name);
            }

            return query.OrderBy(i => i.Id);
        }

        /// <summary>
        /// Orders by the selected key in the requested direction; Id is always a secondary
        /// ascending key so equal keys keep a fixed order across Skip/Take pages.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplySortingDirection<TKey>(IQueryable<Entities.Inventory> query, SortOrder sortOrder, System.Linq.Expressions.Expression<Func<Entities.Inventory, TKey>> keySelector)
        {
            return sortOrder == SortOrder.Desc
                ? query.OrderByDescending(keySelector).ThenBy(i => i.Id)
                : query.OrderBy(keySelector).ThenBy(i => i.Id);
        }

        /// <summary>
        /// Each step narrows the query by AND, so the order of these calls does not change which
        /// rows match.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilter(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            query = ApplyFilterByProperties(query, filter);
            query = ApplyFilterByCreatedRange(query, filter);
            query = ApplyFilterByPriceRange(query, filter);
            query = ApplyFilterByAmountPercentRange(query, filter);
            query = ApplyFilterByTotalAmountRange(query, filter);
            query = ApplyFilterByShelfLifeRange(query, filter);
            query = ApplyFilterByCollections(query, filter);
            return query;
        }

        /// <summary>
        /// Text filters match a substring ignoring case by lowering both sides inside the SQL
        /// expression. Id and flag filters are exact matches and apply only when the nullable value
        /// is set.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByProperties(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Name))
            {
                query = query.Where(i => i.Name.ToLower().Contains(filter.Name.ToLower()));
            }

            if (!string.IsNullOrEmpty(filter.ItemCode))
            {
                query = query.Where(i => i.ItemCode.ToLower().Contains(filter.ItemCode.ToLower()));
            }

            if (!string.IsNullOrEmpty(filter.VendorName))
            {
                // Filters through VendorProduct.Vendor, so this navigation chain is joined in SQL,
                // not loaded into memory.
                query = query.Where(i => i.VendorProduct.Vendor.Name.ToLower().Contains(filter.VendorName.ToLower()));
            }

            if (!string.IsNullOrEmpty(filter.SupplierName))
            {
                query = query.Where(i => i.Supplier.Name.ToLower().Contains(filter.SupplierName.ToLower()));
            }

            if (filter.ProductId.HasValue)
            {
                query = query.Where(i => i.VendorProduct.ProductId == filter.ProductId.Value);
            }

            if (filter.UnitId.HasValue)
            {
                query = query.Where(i => i.StorageUnitId == filter.UnitId.Value);
            }

            if (filter.LocationId.HasValue)
            {
                query = query.Where(i => i.LocationId == filter.LocationId.Value);
            }

            if (filter.IsMixture.HasValue)
            {
                query = query.Where(i => i.IsMixture == filter.IsMixture.Value);
            }

            if (filter.MixtureTemplateId.HasValue)
            {
                query = query.Where(i => i.MixtureTemplateId == filter.MixtureTemplateId.Value);
            }

            return query;
        }

        /// <summary>
        /// Both bounds are inclusive and either one may be left out; a null range object adds no
        /// condition.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByCreatedRange(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.Created != null)
            {
                if (filter.Created.From.HasValue)
                {
                    query = query.Where(i => i.CreatedOn >= filter.Created.From.Value);
                }
                if (filter.Created.To.HasValue)
                {
                    query = query.Where(i => i.CreatedOn <= filter.Created.To.Value);
                }
            }

            return query;
        }

        /// <summary>
        /// Inclusive price range; for example From 10 and To 20 keeps prices 10 through 20, and
        /// with only To set there is no lower bound.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByPriceRange(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.Price != null)
            {
                if (filter.Price.From.HasValue)
                {
                    query = query.Where(i => i.Price >= filter.Price.From.Value);
                }
                if (filter.Price.To.HasValue)
                {
                    query = query.Where(i => i.Price <= filter.Price.To.Value);
                }
            }

            return query;
        }

        /// <summary>
        /// Same inclusive, open-ended bound handling as the price range, applied to AmountPercent.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByAmountPercentRange(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.AmountPercent != null)
            {
                if (filter.AmountPercent.From.HasValue)
                {
                    query = query.Where(i => i.AmountPercent >= filter.AmountPercent.From.Value);
                }
                if (filter.AmountPercent.To.HasValue)
                {
                    query = query.Where(i => i.AmountPercent <= filter.AmountPercent.To.Value);
                }
            }

            return query;
        }

        /// <summary>
        /// Bounds apply to the raw TotalAmount, with no unit conversion, unlike the TotalAmount
        /// sort.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByTotalAmountRange(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.TotalAmount != null)
            {
                if (filter.TotalAmount.From.HasValue)
                {
                    query = query.Where(i => i.TotalAmount >= filter.TotalAmount.From.Value);
                }
                if (filter.TotalAmount.To.HasValue)
                {
                    query = query.Where(i => i.TotalAmount <= filter.TotalAmount.To.Value);
                }
            }

            return query;
        }

        /// <summary>
        /// Combines an inclusive ShelfLife range with the ShelfLifeHasValue flag. With both given,
        /// the two are joined by OR, not AND. Example: range 10..20 with ShelfLifeHasValue false
        /// keeps rows with shelf life 10 to 20 plus rows with no shelf life.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByShelfLifeRange(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.ShelfLife != null)
            {
                // If the range object is present but has neither bound, none of the branches below
                // match and no condition is added, not even the has-value one.
                if (filter.ShelfLifeHasValue.HasValue)
                {
                    if (filter.ShelfLife.From.HasValue && filter.ShelfLife.To.HasValue)
                    {
                        query = query.Where(i => i.ShelfLife >= filter.ShelfLife.From.Value && i.ShelfLife <= filter.ShelfLife.To.Value || i.ShelfLife.HasValue == filter.ShelfLifeHasValue);
                    }
                    else if (filter.ShelfLife.From.HasValue)
                    {
                        query = query.Where(i => i.ShelfLife >= filter.ShelfLife.From.Value || i.ShelfLife.HasValue == filter.ShelfLifeHasValue);
                    }
                    else if (filter.ShelfLife.To.HasValue)
                    {
                        query = query.Where(i => i.ShelfLife <= filter.ShelfLife.To.Value || i.ShelfLife.HasValue == filter.ShelfLifeHasValue);
                    }
                }
                else
                {
                    // With the flag unset, a row with no ShelfLife fails these comparisons, so
                    // range-only filtering leaves out rows without a shelf life.
                    if (filter.ShelfLife.From.HasValue)
                    {
                        query = query.Where(i => i.ShelfLife >= filter.ShelfLife.From.Value);
                    }
                    if (filter.ShelfLife.To.HasValue)
                    {
                        query = query.Where(i => i.ShelfLife <= filter.ShelfLife.To.Value);
                    }
                }
            }
            else
            {
                // With no range, the flag alone picks rows with a shelf life (true) or without one
                // (false).
                if (filter.ShelfLifeHasValue.HasValue)
                {
                    query = query.Where(i => i.ShelfLife.HasValue == filter.ShelfLifeHasValue);
                }
            }

            return query;
        }

        /// <summary>
        /// Each list matches a row when any of its product's linked types has a name in that list.
        /// Different lists are joined by AND, and null or empty lists add no condition.
        /// </summary>
        private IQueryable<Entities.Inventory> ApplyFilterByCollections(IQueryable<Entities.Inventory> query, InventoryFilter filter)
        {
            if (filter.SafetyTypes != null && filter.SafetyTypes.Any())
            {
                query = query.Where(i => i.VendorProduct.Product.ProductSafetyTypes.Any(pst => filter.SafetyTypes.Contains(pst.SafetyType.Name)));
            }

            if (filter.WarningTypes != null && filter.WarningTypes.Any())
            {
                query = query.Where(i => i.VendorProduct.Product.ProductWarningTypes.Any(pwt => filter.WarningTypes.Contains(pwt.WarningType.Name)));
            }

            if (filter.StorageRules != null && filter.StorageRules.Any())
            {
                query = query.Where(i => i.VendorProduct.Product.ProductStorageRules.Any(psr => filter.StorageRules.Contains(psr.StorageRule.Name)));
            }
            return query;
        }

        #region MostViewedInventories

        /// <summary>
        /// Returns the current user's last-viewed inventory ids, newest first, and Search uses this
        /// order to arrange the page. The null-ObjectId condition means the ?? 0 fallback only
        /// serves the int conversion. The count is not capped here; LastViewedInventoriesUpdate
        /// limits how many entries exist.
        /// </summary>
        private int[] GetLastViewedInventoryIds(IPriletorDB dbContext)
        {
            var objectType = EntityType.Inventory.GetTitle();
            return dbContext.LastViewedObjects
                .Where(l => l.UserId == _applicationContext.UserId && l.ObjectType == objectType && l.ObjectId != null)
                .OrderByDescending(l => l.ViewedOn)
                .Select(l => l.ObjectId ?? 0)
                .ToArray();
        }

        /// <summary>
        /// Counts are shared across all users. Returns at most TopViewedObjectsLimit ids, most
        /// viewed first, and that order is used to arrange the Search page.
        /// </summary>
        private int[] GetTopViewedInventoryIds(IPriletorDB dbContext)
        {
            var objectType = EntityType.Inventory.GetTitle();
            return dbContext.TopViewedObjects
                .Where(t => t.ObjectType == objectType)
                .OrderByDescending(t => t.ViewsCount)
                .Take(Constants.TopViewedObjectsLimit)
                .Select(t => t.ObjectId.Value)
                .ToArray();
        }

        /// <summary>
        /// A repeat view only refreshes ViewedOn, which moves the entry to the front of the
        /// newest-first list. A new view at or over the limit removes the single oldest entry
        /// before adding. Example: limit 10 with 10 entries stays at 10. Nothing is saved here.
        /// </summary>
        private async Task LastViewedInventoriesUpdate(IPriletorDB dbContext, int inventoryId, string objectType)
        {
            var lastViewedInventory = await dbContext.LastViewedObjects.FirstOrDefaultAsync(l =>
                l.ObjectId == inventoryId && l.UserId == _applicationContext.UserId && l.ObjectType == objectType);
            if (lastViewedInventory == null)
            {
                // Sorted oldest first, so First() below is the entry to remove.
                var lastViewedObjects = dbContext.LastViewedObjects.Where(l => l.UserId == _applicationContext.UserId && l.ObjectType == objectType).OrderBy(l => l.ViewedOn).ToArray();
                if (lastViewedObjects.Length >= Constants.LastViewedObjectsLimit)
                {
                    dbContext.LastViewedObjects.Remove(lastViewedObjects.First());
                }
                dbContext.LastViewedObjects.Add(new LastViewedObject
                {
                    ObjectId = inventoryId,
                    ObjectType = objectType,
                    UserId = _applicationContext.UserId.GetValueOrDefault(),
                    ViewedOn = DateTime.UtcNow
                });
            }
            else
            {
                lastViewedInventory.ViewedOn = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Keeps one global counter per inventory: the first view creates it with 1 and each later
        /// view adds 1. The change is only staged and becomes permanent when the caller saves.
        /// </summary>
        private async Task TopViewedInventoriesUpdate(IPriletorDB dbContext, int inventoryId, string objectType)
        {
            var topViewedInvetory = await dbContext.TopViewedObjects.FirstOrDefaultAsync(t => t.ObjectId == inventoryId && t.ObjectType == objectType);
            if (topViewedInvetory == null)
            {
                dbContext.TopViewedObjects.Add(new TopViewedObject
                {
                    ObjectId = inventoryId,
                    ObjectType = objectType,
                    ViewsCount = 1
                });
            }
            else
            {
                topViewedInvetory.ViewsCount++;
            }
        }

        #endregion MostViewedInventories

        /// <summary>
        /// DbSet.Create builds a new entity instance of the set's type but does not add or attach
        /// it to the context.
        /// </summary>
        public IEntityUpload CreateUpload()
        {
            return GetContext().InventoriesUploads.Create();
        }

        /// <summary>
        /// Passes the inventory's model and link-entity types to the generic helper, with
        /// "InventoryId" as the key name. The uploads, save and throwNotFound arguments are handed
        /// over unchanged.
        /// </summary>
        public async Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false)
        {
            IPriletorDB context = GetContext();

            await this.RemoveUploadAsync<InventoryUploadModel, InventoriesUpload>(context, uploads, entityId, "InventoryId", save, throwNotFound);
        }


    }
}
