/*
 * Reads units of measurement from the database through Entity Framework and returns them as
 * UnitModel objects sorted by name. Each call opens its own context from the factory with the
 * application's connection info, queries the Units set and converts each entity with
 * UnitConverter; the lookup by id, create, update and delete methods throw NotSupportedException.
 */
#region Using

using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

#endregion

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    /// <summary>
    /// Репозиторий для работы с единицами измерения
    /// </summary>
    public class UnitRepository : InitRepository, IUnitRepository
    {
        public UnitRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
        }

        public Task<UnitModel> GetByIdAsync(int id)
        {
            throw new System.NotSupportedException();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<UnitModel>> GetAllAsync()
        {
            // The await sits inside the using block, so the query finishes before the context is
            // disposed.
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Sorting by Name happens in the database query, and ToListAsync loads the rows
                // into memory.
                var result = await dbContext.Units.OrderBy(u => u.Name).ToListAsync();

                // The Select is lazy but runs over the loaded list, so each enumeration by the
                // caller converts the entities again without the disposed context.
                return result.Select(u => UnitConverter.ToModel(u, 1));
            }
        }

        public Task Update(UnitModel model)
        {
            throw new System.NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new System.NotSupportedException();
        }

        public Task<UnitModel> Create(UnitModel model)
        {
            throw new System.NotSupportedException();
        }
    }
}
