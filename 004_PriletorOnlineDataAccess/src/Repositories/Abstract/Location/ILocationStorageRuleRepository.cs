/*
 * Storage rules for locations, with a delete overload taking a location id.
 */
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Location
{
    public interface ILocationStorageRuleRepository : IBaseRep<LocationStorageRule>
    {
        Task DeleteAsync(int locationId, bool save = true);
    }
}
