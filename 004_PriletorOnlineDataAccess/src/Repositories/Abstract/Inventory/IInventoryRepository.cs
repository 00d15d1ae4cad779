/*
 * Inventory entities plus upload handling over InventoryUploadModel, with paged search returning
 * InventoryModel values and a name lookup returning a model.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Inventory
{
    public interface IInventoryRepository : IBaseRep<Entities.Inventory>, IBaseUploadRepository<InventoryUploadModel>
    {
        Task<PageResponse<InventoryModel>> Search(PageRequest<InventoryFilter> request);
        
        Task<InventoryModel> GetByNameAsync(string name);
    }
}
