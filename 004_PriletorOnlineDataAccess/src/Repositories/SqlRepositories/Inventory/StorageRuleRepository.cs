/*
 * Reads storage rules through the shared base repository, which supplies the database context via
 * GetContext. Its one override loads every row of StorageRules, sorted by name, into a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using System.Data.Entity;
using System.Linq;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    public class StorageRuleRepository : BaseRepository<StorageRule>, IStorageRuleRepository
    {
        public StorageRuleRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
        }

        public override async Task<IEnumerable<StorageRule>> GetAsync(bool lazy = false,
            params EntityType[] includes)
        {
            // ToListAsync runs the query at once, so callers get a fully loaded list in name order
            // rather than a deferred query.
            return await GetContext().StorageRules.OrderBy(s => s.Name).ToListAsync();
        }
    }
}
