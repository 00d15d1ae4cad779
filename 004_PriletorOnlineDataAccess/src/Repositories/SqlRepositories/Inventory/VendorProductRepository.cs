/*
 * Vendor product repository built on BaseRepository. It overrides single-item loading and adds
 * paged searching and upload handling. Search applies the filter, counts the matches, orders and
 * pages the query, eagerly loads the navigations and converts the rows to VendorProductModel.
 * GetAsync ignores its lazy and includes arguments and always loads a fixed graph of vendor,
 * product details, packaging, unit and uploads. Unlike the base version, it returns null when no
 * row matches instead of throwing. Upload removal is delegated to a generic helper keyed on the
 * "VendorProductId" link column.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    public class VendorProductRepository : BaseRepository<Entities.VendorProduct>, IVendorProductRepository
    {
        private IApplicationContext applicationContext;

        public VendorProductRepository(IApplicationContext applicationContext, IContextFactory contextFactory) : base(contextFactory, applicationContext) 
        {
            this.applicationContext = applicationContext;
        }

        public override async Task<Entities.VendorProduct> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            // Lazy loading is forced off here, so everything the caller needs must be in these
            // Include calls.
            return await GetContext(false).VendorProducts
                .Include(vp => vp.Vendor)
                .Include(vp => vp.Product)
                .Include(vp => vp.Product.ProductSafetyTypes.Select(x => x.SafetyType))
                .Include(vp => vp.Product.ProductStorageRules.Select(x => x.StorageRule))
                .Include(vp => vp.Product.ProductWarningTypes.Select(x => x.WarningType))
                .Include(vp => vp.Packaging)
                .Include(vp => vp.Unit)
                .Include(vp => vp.VendorProductsUploads)
                .Include(vp => vp.VendorProductsUploads.Select(x => x.Upload))
                .Include(vp => vp.VendorProductsUploads.Select(x => x.DocumentType))
                .FirstOrDefaultAsync(vp => vp.Id == id);
        }

        public async Task<PageResponse<VendorProductModel>> Search(PageRequest<VendorProductFilter> request)
        {
            // The response is built from the request even when the request is null.
            var result = new PageResponse<VendorProductModel>(request);

            var context = this.GetContext(false);

            var query = context.VendorProducts.AsQueryable();

            if (request?.Filter != null)
            {
                query = ApplyFilter(query, request.Filter);
            }

            // The count is taken after filtering but before sorting and paging, so TotalCount
            // covers every match and not just this page.
            result.TotalCount = await query.CountAsync();

            if (request != null && !string.IsNullOrEmpty(request.SortField))
            {
                query = ApplySorting(query, request.SortField, request.SortOrder);
            }
            else
            {
                // LINQ to Entities requires an ordered query before Skip, so Id is the default
                // order.
                query = query.OrderBy(i => i.Id);
            }

            if (request != null)
            {
                // For example, Skip 20 and Take 10 return the 21st to 30th ordered rows.
                query = query.Skip(request.Skip).Take(request.Take);
            }

            // The includes are added after paging, so only the page's rows load their related
            // data.
            var sqlResult = await query
                .Include(vp => vp.Packaging)
                .Include(vp => vp.Unit)
                .Include(vp => vp.Vendor)
                .Include(vp => vp.Product)
                .Include(vp => vp.VendorProductsUploads)
                .Include(vp => vp.VendorProductsUploads.Select(x => x.Upload))
                .Include(vp => vp.VendorProductsUploads.Select(x => x.DocumentType))
                .ToListAsync();

            result.PageItems = sqlResult.Select(i => VendorProductConverter.ToModel(i)).ToList();

            return result;
        }

        public IEntityUpload CreateUpload()
        {
            // DbSet.Create returns a new instance without adding it to the set. The caller must
            // attach or add it before saving.
            return GetContext(false).VendorProductsUploads.Create();
        }

        public async Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false)
        {
            var context = GetContext(false);

            // "VendorProductId" names the column that links an upload row to its vendor product.
            await this.RemoveUploadAsync<VendorProductUploadModel, Entities.VendorProductsUpload>(context, uploads, entityId, "VendorProductId", save, throwNotFound);
        }

        /// <summary>
        /// An unrecognised sort field returns the query ordered by Id.
        /// </summary>
        private IQueryable<Entities.VendorProduct> ApplySorting(IQueryable<Entities.VendorProduct> query, string sortField, SortOrder sortOrder)
        {
            // Sort fields are matched case-insensitively against the titles of
            // VendorProductSortFields values.
            if (sortField.Equals(VendorProductSortFields.Name.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return ApplySortingDirection(query, sortOrder, i => i.Name);
            }
            if (sortField.Equals(VendorProductSortFields.VendorName.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                // Sorting by vendor name goes through the Vendor navigation, which becomes a join
                // in SQL.
                return ApplySortingDirection(query, sortOrder, i => i.Vendor.Name);
            }

            return query.OrderBy(i => i.Id);
        }

        private IQueryable<Entities.VendorProduct> ApplySortingDirection<TKey>(IQueryable<Entities.VendorProduct> query, SortOrder sortOrder,
            System.Linq.Expressions.Expression<Func<Entities.VendorProduct, TKey>> keySelector)
        {
            // Any order other than Desc sorts ascending.
            if (sortOrder == SortOrder.Desc)
            {
                return query.OrderByDescending(keySelector);
            }

            return query.OrderBy(keySelector);
        }

        private IQueryable<Entities.VendorProduct> ApplyFilter(IQueryable<Entities.VendorProduct> query, VendorProductFilter filter)
        {
            // The filters combine with AND, and an empty or null text filter is skipped.
            if (!string.IsNullOrEmpty(filter.Name))
            {
                // Both sides are lowercased, making this a case-insensitive substring match that
                // runs in SQL.
                query = query.Where(i => i.Name.ToLower().Contains(filter.Name.ToLower()));
            }
            if (filter.Amount != null)
            {
                // Both range bounds are inclusive. From 5 and To 10 keep amounts 5 and 10.
                query = query.Where(vp => vp.Amount >= filter.Amount.From && vp.Amount <= filter.Amount.To);
            }
            if (!string.IsNullOrEmpty(filter.CASNumber))
            {
                // The CAS number filter matches through the related Product.
                query = query.Where(i => i.Product.CasNumber.ToLower().Contains(filter.CASNumber.ToLower()));
            }
            if (!string.IsNullOrEmpty(filter.VendorName))
            {
                query = query.Where(vp => vp.Vendor.Name.ToLower().Contains(filter.VendorName.ToLower()));
            }

            return query;
        }
    }
}
