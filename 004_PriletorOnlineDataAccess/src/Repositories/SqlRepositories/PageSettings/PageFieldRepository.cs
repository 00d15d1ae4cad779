/*
 * Loads page field records, each with its page, whose page name matches a given name regardless of
 * case, and opens a database context only when an application context was supplied at
 * construction.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    public class PageFieldRepository : BaseRepository<PageField>, IPageFieldRepository
    {
        private readonly IApplicationContext _applicationContext;

        public PageFieldRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
            _applicationContext = applicationContext;
        }
        
        /// <summary>
        /// This constructor ignores the factory and leaves the application context null, so any
        /// query through it ends in NotSupportedException from GetContext.
        /// </summary>
        public PageFieldRepository(IContextFactory contextFactory) : base(null, null)
        {
        }

        protected override IPriletorDB GetContext(bool enableLazyLoading = false)
        {
            if (_applicationContext == null)
                throw new System.NotSupportedException();

            return base.GetContext(enableLazyLoading);
        }

        public async Task<IEnumerable<PageField>> GetByPageAsync(string pageName)
        {
            // Both sides are lowercased, so "Home" matches a page stored as "home".
            return await GetContext().PageFields.Include(x => x.Page).Where(x => x.Page.Name.ToLower() == pageName.ToLower()).ToArrayAsync();
        }
    }
}
