/*
 * Base for repositories, storing the application context and context factory passed to its
 * constructor; the factory is fixed, while subclasses can replace ApplicationContext.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public class InitRepository
    {
        protected IApplicationContext ApplicationContext { get; set; }

        protected IContextFactory ContextFactory { get; }

        public InitRepository(IApplicationContext appContext, IContextFactory contextFactory)
        {
            ApplicationContext = appContext;
            ContextFactory = contextFactory;
        }
    }
}
