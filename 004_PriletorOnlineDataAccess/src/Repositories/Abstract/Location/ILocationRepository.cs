/*
 * Location entities with upload handling, a name lookup, and a paging engine built from skip,
 * take, a sort field name as a string, sort order and filter.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Location
{
    public interface ILocationRepository : IBaseRep<Entities.Location>, IBaseUploadRepository<LocationUploadModel>
    {
        Task<Entities.Location> GetByNameAsync(string name);

        IPagingEngine<Entities.Location> GetPagingEngine(int skip, int take, string sortField, SortOrder sortOrder, LocationFilter filter);
    }
}
