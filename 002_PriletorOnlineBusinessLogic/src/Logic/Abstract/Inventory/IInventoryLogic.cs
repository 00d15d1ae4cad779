/*
 * Declares paged inventory search with InventoryFilter, read by integer id, create returning the
 * model, and update returning only a Task.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Inventory
{
    public interface IInventoryLogic
    {
        Task<PageResponse<InventoryModel>> Search(PageRequest<InventoryFilter> request);

        Task<InventoryModel> GetByIdAsync(int id);

        Task<InventoryModel> Create(InventoryModel inventoryModel);

        Task Update(InventoryModel inventoryModel);
    }
}
