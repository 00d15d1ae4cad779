/*
 * Product models with upload handling over ProductDocumentModel and a paged search driven by a
 * ProductFilter request.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    public interface IProductRepository : IBaseRepository<ProductModel>, IBaseUploadRepository<ProductDocumentModel>
    {
        Task<PageResponse<ProductModel>> Search(PageRequest<ProductFilter> request);
    }
}
