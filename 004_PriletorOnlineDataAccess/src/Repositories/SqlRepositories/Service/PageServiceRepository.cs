/*
 * Looks up a Page by its name in the context that the factory supplies for a connection.
 */
using System.Linq;
using System.Linq.Expressions;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract.Service;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.Service
{
    public class PageServiceRepository : IPageServiceRepository
    {
        private readonly IContextFactory _contextFactory;

        public PageServiceRepository(IContextFactory contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public Page GetByName(string pageName, ConnectionInfo connectionInfo)
        {
            // Returns null when no page has this name. If several pages share the name, no
            // ordering is applied, so whichever row the database returns first is used.
            return _contextFactory.GetContextOnce(connectionInfo).Pages.FirstOrDefault(p => p.Name == pageName);
        }
    }
}
