/*
 * Declares location operations: listing, read by integer id, paged search with LocationFilter,
 * create, update and delete by id. Create returns the model, while Update and Delete return only a
 * Task.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Location
{
    public interface ILocationLogic
    {
        Task<IEnumerable<LocationModel>> GetAllAsync();

        Task<LocationModel> GetByIdAsync(int id);

        Task<PageResponse<LocationModel>> Search(PageRequest<LocationFilter> request);

        Task<LocationModel> Create(LocationModel locationModel);

        Task Update(LocationModel locationModel);

        Task Delete(int id);
    }
}
