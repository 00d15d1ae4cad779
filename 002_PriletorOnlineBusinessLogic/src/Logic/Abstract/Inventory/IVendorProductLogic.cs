/*
 * Declares paged vendor product search through a VendorProductFilter request and a lookup of one
 * vendor product by integer id.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Inventory
{
    public interface IVendorProductLogic
    {
        Task<PageResponse<VendorProductModel>> Search(PageRequest<VendorProductFilter> request);

        Task<VendorProductModel> GetByIdAsync(int id);
    }
}
