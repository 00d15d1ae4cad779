/*
 * Reads products for paged search and manages the documents attached to a product, each method
 * opening its own context from ContextFactory with ApplicationContext.ConnectionInfo. Search
 * narrows the products with ApplyFilter and counts the matches. It then orders them through
 * ApplySorting or by Id, cuts out the requested page and eager-loads related data before
 * converting the rows with ProductConverter. The upload members read product documents with their
 * upload and document type, create new document entities, and hand removal to the base
 * repository's generic RemoveUploadAsync, keyed on ProductId. Reading a single product and writing
 * products throw NotSupportedException.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Upload;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    public class ProductRepository : InitRepository, IProductRepository
    {
        #region Constructors
        public ProductRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
        { }
        #endregion

        #region IBaseRepository implementation

        public async Task<PageResponse<ProductModel>> Search(PageRequest<ProductFilter> request)
        {
            // The response is built from the request even when request is null; the null checks
            // below then leave the query unfiltered, ordered by Id and unpaged.
            var result = new PageResponse<ProductModel>(request);

            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var query = dbContext.Products.AsQueryable();

                if (request?.Filter != null)
                {
                    query = ApplyFilter(query, request.Filter);
                }

                // Counted after filtering but before paging, so TotalCount is the number of all
                // matching products, not the size of the returned page.
                result.TotalCount = await query.CountAsync();

                // An order is always set before Skip, which LINQ to Entities requires; with no
                // sort field the order is Id ascending.
                query = string.IsNullOrEmpty(request?.SortField)
                    ? query.OrderBy(i => i.Id)
                    : ApplySorting(query, request.SortField, request.SortOrder);

                if (request != null)
                {
                    query = query.Skip(request.Skip).Take(request.Take);
                }

                // The Includes come after paging, so only the products on this page load their
                // unit, documents, images and the safety, storage and warning types reached
                // through the join entities.
                var list = await query
                    .Include(p => p.Unit)
                    .Include(i => i.ProductDocuments)
                    .Include(i => i.ProductImages)
                    .Include(i => i.ProductSafetyTypes.Select(pst => pst.SafetyType))
                    .Include(i => i.ProductStorageRules.Select(pst => pst.StorageRule))
                    .Include(i => i.ProductWarningTypes.Select(pst => pst.WarningType))
                    .ToListAsync();

                result.PageItems = list.Select(i => ProductConverter.ToModel(i)).ToList();
            }

            return result;
        }

        private IQueryable<Product> ApplySorting(IQueryable<Product> query, string sortField, SortOrder sortOrder)
        {
            // Sort fields match the enum titles while ignoring case; for example "NAME" with Desc
            // orders by Name from Z to A, and any other sort order sorts ascending.
            if (sortField.Equals(Enums.ProductSortFields.Name.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return sortOrder == SortOrder.Desc
                    ? query.OrderByDescending(i => i.Name)
                    : query.OrderBy(i => i.Name);
            }

            if (sortField.Equals(Enums.ProductSortFields.CasNumber.GetTitle(), StringComparison.InvariantCultureIgnoreCase))
            {
                return sortOrder == SortOrder.Desc
                    ? query.OrderByDescending(i => i.CasNumber)
                    : query.OrderBy(i => i.CasNumber);
            }

            // An unknown sort field falls back to Id ascending and does not fail.
            return query.OrderBy(i => i.Id);
        }

        private IQueryable<Product> ApplyFilter(IQueryable<Product> query, ProductFilter filter)
        {
            if (!string.IsNullOrEmpty(filter.Name))
            {
                // Both sides are lowercased, so this is a case-insensitive substring match;
                // filters that are set together are combined with AND.
                query = query.Where(i => i.Name.ToLower().Contains(filter.Name.ToLower()));
            }
            if (!string.IsNullOrEmpty(filter.CASNumber))
            {
                query = query.Where(i => i.CasNumber.ToLower().Contains(filter.CASNumber.ToLower()));
            }
            if (filter.BaseUnitId.HasValue)
            {
                // The unit filter is an exact match on BaseUnitId.
                query = query.Where(p => p.BaseUnitId == filter.BaseUnitId.Value);
            }

            return query;
        }

        /// <summary>
        /// Products are only searched; these members of IBaseRepository always throw
        /// NotSupportedException.
        /// </summary>
        public Task<ProductModel> GetByIdAsync(int id)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<ProductModel>> GetAllAsync()
        {
            throw new NotSupportedException();
        }

        public Task Update(ProductModel model)
        {
            throw new NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new NotSupportedException();
        }

        public Task<ProductModel> Create(ProductModel model)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IBaseUploadRepository implementation
        public async Task<IEnumerable<UploadModel>> GetUploadsByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Loads the product together with each document's type, upload and upload type, so
                // the converter gets entities whose related data is already loaded.
                var model = await dbContext.Products
                    .Include(x => x.ProductDocuments)
                    .Include(x => x.ProductDocuments.Select(y => y.DocumentType))
                    .Include(x => x.ProductDocuments.Select(y => y.Upload))
                    .Include(x => x.ProductDocuments.Select(y=>y.Upload).Select(z=>z.UploadType))
                    .Where(x => x.Id == id)
                    .FirstOrDefaultAsync();

                if (model == null)
                {
                    // A missing product raises an exception; it does not return an empty list.
                    throw new ObjectNotFoundException($"No Product was found with the id: {id}");
                }

                // Documents with the highest OrderNumber come first, and ties are ordered by
                // earliest CreatedOn.
                return model.ProductDocuments
                                        .OrderByDescending(x => x.OrderNumber)
                                        .ThenBy(x => x.CreatedOn)
                                        .Select(x => UploadConverter.ToModel(x.Upload, x.DocumentType));
            }
        }

        public async Task<ProductDocumentModel> GetUploadByUniqueKeyAsync(int entityId, int uploadId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var dbEntity = await dbContext.ProductDocuments
                    .Include(x => x.Upload)
                    .Include(x => x.DocumentType)
                    .Where(x => x.ProductId == entityId && x.UploadId == uploadId)
                    .FirstOrDefaultAsync();
                // Unlike GetUploadsByIdAsync, this method does not check for a missing row; a null
                // dbEntity goes straight to the converter.
                return ProductDocumentConverter.ToModel(dbEntity);
            }
        }

        public IEntityUpload CreateUpload()
        {
            // Returns a new ProductDocument instance from the context's set; it is not added to
            // the set or saved here.
            return ContextFactory.GetContext(ApplicationContext.ConnectionInfo).ProductDocuments.Create();
        }

        public async Task RemoveUploadAsync(int entityId, int[] uploads = null, bool save = true, bool throwNotFound = false)
        {
            var context = ContextFactory.GetContext(ApplicationContext.ConnectionInfo);
            // Removal goes to the base helper, which is told to match rows on ProductId; uploads,
            // save and throwNotFound are passed through unchanged.
            await this.RemoveUploadAsync<ProductDocumentModel, ProductDocument>(context, uploads, entityId, nameof(ProductDocument.ProductId), save, throwNotFound);
        }
        #endregion
    }
}
