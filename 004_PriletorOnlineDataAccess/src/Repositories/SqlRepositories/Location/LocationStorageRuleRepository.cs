/*
 * Deletes the link rows that tie a location to its storage rules. DeleteAsync loads every link row
 * for the given location id and marks them all removed. It commits them with SaveChangesAsync only
 * when save is true, and otherwise leaves the removals pending on the context.
 */
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Location;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Location
{
    public class LocationStorageRuleRepository : BaseRepository<LocationStorageRule>, ILocationStorageRuleRepository
    {
        public LocationStorageRuleRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
        }
        
        #region public methods       
        public async Task DeleteAsync(int locationId, bool save = true)
        {            
            var dbContext = GetContext();
            // When no links exist, the list is empty and RemoveRange marks nothing.
            var deleteItems = await dbContext.LocationStorageRules.Where(ls => ls.LocationId == locationId).ToListAsync();
            dbContext.LocationStorageRules.RemoveRange(deleteItems);
            
            if (save)
                await dbContext.SaveChangesAsync();
        }
        #endregion
    }
}
