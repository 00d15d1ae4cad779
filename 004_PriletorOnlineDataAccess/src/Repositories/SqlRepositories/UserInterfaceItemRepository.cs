/*
 * Lists user interface items. GetAllAsync opens a context from the factory using the application's
 * connection info and returns every item converted by UserInterfaceItemConverter. The create,
 * read-by-id, update and delete members throw NotImplementedException.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class UserInterfaceItemRepository : InitRepository, IUserInterfaceItemRepository
    {
        public UserInterfaceItemRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
        {
        }

        public Task<UserInterfaceItemModel> Create(UserInterfaceItemModel model)
        {
            throw new System.NotImplementedException();
        }

        public Task Delete(int id)
        {
            throw new System.NotImplementedException();
        }

        public async Task<IEnumerable<UserInterfaceItemModel>> GetAllAsync()
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // ToListAsync loads the rows, sorted by OrderNumber, before the context is
                // disposed. The following Select is deferred, but it only runs over that in-memory
                // list, so enumerating the result later needs no open connection.
                return (await dbContext.UserInterfaceItems
                    .OrderBy(x => x.OrderNumber)
                    .ToListAsync())
                    .Select(ur => UserInterfaceItemConverter.ToModel(ur));
            }
        }

        public Task<UserInterfaceItemModel> GetByIdAsync(int id)
        {
            throw new System.NotImplementedException();
        }

        public Task Update(UserInterfaceItemModel model)
        {
            throw new System.NotImplementedException();
        }
    }
}
