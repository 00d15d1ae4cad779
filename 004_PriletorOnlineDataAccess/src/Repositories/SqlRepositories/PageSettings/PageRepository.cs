using System;
using System.Linq;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    /// <summary>
    /// Represents the class for page repositories.
    /// </summary>
    public class PageRepository : BaseRepository<Page>, IPageRepository
    {
        /// <summary>
        /// Kept alongside the base class copy because the base fields are private and this class
        /// needs them for its own checks and queries.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IContextFactory _contextFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PageRepository" /> class.
        /// </summary>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="applicationContext">The application context.</param>
        public PageRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
            : base(contextFactory, applicationContext)
        {
            _contextFactory = contextFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <param name="enableLazyLoading">if set to <c>true</c> [enable lazy loading].</param>
        /// <returns>The <see cref="IPriletorDB"/> object.</returns>
        /// <exception cref="System.NotSupportedException">No application context is available.</exception>
        protected override IPriletorDB GetContext(bool enableLazyLoading = false)
        {
            // A null application context means there is no connection info for the base lookup, so
            // the call fails with NotSupportedException rather than a null reference deeper down.
            if (_applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.GetContext(enableLazyLoading);
        }

        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="pageName">The pageName.</param>
        /// <param name="connectionInfo">connection info.</param>
        /// <returns>The page.</returns>
        public Page GetByName(string pageName, Common.DBConnection.ConnectionInfo connectionInfo)
        {
            // Uses the connection info passed by the caller, not the application context, so this
            // lookup works without GetContext. The match is on the exact name and returns null
            // when no page has it.
            return this._contextFactory.GetContextOnce(connectionInfo).Pages
                                .FirstOrDefault(p => p.Name == pageName);
        }
    }
}
