/*
 * Returns every supplier as a model, sorted by name, through a context created for each call from
 * ContextFactory; the other members of the repository throw NotSupportedException.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Inventory
{
    public class SupplierRepository : InitRepository, ISupplierRepository
    {
        #region Constructors
        public SupplierRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
        { }
        #endregion

        #region IBaseRepository implementation

        public async Task<IEnumerable<SupplierModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Sorting runs in the database, and ToListAsync loads the rows before the context
                // is disposed, so the conversion below works on objects already in memory.
                var list = await dbContext.Suppliers.OrderBy(u => u.Name).ToListAsync();

                // The conversion is deferred and runs each time the caller enumerates the result;
                // an empty table gives an empty sequence.
                return list.Select(s => SupplierConverter.ToModel(s));
            }
        }

        /// <summary>
        /// Only GetAllAsync is supported; the other members of IBaseRepository always throw
        /// NotSupportedException.
        /// </summary>
        public Task<SupplierModel> GetByIdAsync(int id)
        {
            throw new NotSupportedException();
        }

        public Task Update(SupplierModel model)
        {
            throw new NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new NotSupportedException();
        }

        public Task<SupplierModel> Create(SupplierModel model)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
