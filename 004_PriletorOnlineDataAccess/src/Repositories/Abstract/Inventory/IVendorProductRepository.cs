/*
 * VendorProduct entities with upload handling over VendorProductUploadModel; search pages through
 * VendorProductModel results from a VendorProductFilter request.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    public interface IVendorProductRepository : IBaseRep<VendorProduct>, IBaseUploadRepository<VendorProductUploadModel>
    {
        Task<PageResponse<VendorProductModel>> Search(PageRequest<VendorProductFilter> request);
    }
}
