/*
 * Declares a single paged product search driven by a ProductFilter page request.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Inventory
{
    public interface IProductLogic
    {
        Task<PageResponse<ProductModel>> Search(PageRequest<ProductFilter> request);
    }
}
