using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    /// <summary>
    /// Represents the class for base Db context implementation to SQL database based on entity type.
    /// Supports CRUD operation.
    /// </summary>
    /// <typeparam name="TEntity">
    /// The type of the entity.
    /// </typeparam>
    public abstract class BaseRepository<TEntity> : IBaseRep<TEntity>
        where TEntity : class
    {
        /// <summary>
        /// Private, so subclasses that need the factory or context keep their own copies.
        /// </summary>
        private readonly IContextFactory contextFactory;

        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRepository{TEntity}" /> class.
        /// </summary>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="applicationContext">The application context.</param>
        public BaseRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
        {
            this.contextFactory = contextFactory;
            this.applicationContext = applicationContext;
        }

        /// <summary> Gets the asynchronous. </summary>
        /// <param name="id">      Identifier for the. </param>
        /// <param name="lazy">Enable/Disable lazy loading. </param>
        /// <param name="includes"> The including Tables. </param>
        /// <returns>An awaitable task. </returns>
        public virtual async Task<TEntity> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            // FindAsync looks in the context's tracked entities before querying, so an entity
            // added but not yet saved can be returned. The includes argument is not used here.
            return await this.GetContext(lazy).Set<TEntity>().FindAsync(id);
        }

        /// <summary> Gets this instance. </summary>
        /// <param name="lazy">Enable/Disable lazy loading. </param>
        /// <param name="includes"> The including Tables. </param>
        /// <returns>An awaitable task. </returns>
        public virtual async Task<IEnumerable<TEntity>> GetAsync(bool lazy = false, params EntityType[] includes)
        {
            // Loads the whole table for TEntity. The includes argument is not used.
            return await this.GetContext(lazy).Set<TEntity>().ToListAsync();
        }

        /// <summary> Gets this instance. </summary>
        /// <param name="lazy">Enable/Disable lazy loading. </param>
        /// <param name="includes"> The including Tables. </param>
        /// <returns>An enumerable of <typeparamref name="TEntity"/>. </returns>
        public virtual IEnumerable<TEntity> Get(bool lazy = false, params EntityType[] includes)
        {
            return this.GetContext(lazy).Set<TEntity>().ToList();
        }

        /// <summary>
        /// Creates a new <typeparamref name="TEntity"/> instance with the primary values already set.
        /// </summary>
        /// <returns> The <typeparamref name="TEntity"/>. </returns>
        public virtual TEntity Create()
        {
            // The entity is created and added on the context from GetContext. It is written only
            // when SaveAsync saves that same context.
            var dbContext = this.GetContext();

            var entity = dbContext.Set<TEntity>().Create();
            dbContext.Set<TEntity>().Add(entity);

            return entity;
        }

        /// <summary>
        /// Saves any changes made since the database context was initialized or
        /// last saved by calling this method.
        /// </summary>
        /// <returns>
        /// Returns Task.
        /// </returns>
        public virtual async Task SaveAsync()
        {
            // Saves only what is pending on the context GetContext returns here, so callers rely
            // on getting the same context they changed.
            await this.GetContext().SaveChangesAsync();
        }

        /// <summary> Deletes the asynchronous. </summary>
        /// <param name="id">           Identifier for the. </param>
        /// <param name="save">         if set to <c>true</c> save changes. </param>
        /// <param name="throwNotFound">if set to <c>true</c> throw not found. </param>
        /// <returns>
        /// Returns Task.
        /// </returns>
        /// <exception cref="ObjectNotFoundException">Objects was not found.</exception>
        public virtual async Task DeleteAsync(int id, bool save = true, bool throwNotFound = false)
        {
            // With save false the removal stays pending until SaveAsync is called on the same
            // context.
            var dbContext = this.GetContext();

            var entity = await dbContext.Set<TEntity>().FindAsync(id);
            if (entity != null)
            {
                dbContext.Set<TEntity>().Remove(entity);
                if (save)
                {
                    await dbContext.SaveChangesAsync();
                }
            }
            else if (throwNotFound)
            {
                // A missing id is ignored unless throwNotFound is set.
                throw new ObjectNotFoundException($"No {typeof(TEntity).Name} was found with the id: {id}");
            }
        }

        /// <summary> Gets the context. </summary>
        /// <param name="enableLazyLoading">Enable/Disable lazy loading.</param>
        /// <returns>An object of <see cref="IPriletorDB"/></returns>
        protected virtual IPriletorDB GetContext(bool enableLazyLoading = false)
        {
            // Lazy loading and proxy creation are switched together on each call. Asking for a
            // plain context therefore also turns off proxies on a shared context that an earlier
            // call left lazy.
            var context = this.contextFactory.GetContextOnce(this.applicationContext.ConnectionInfo);
            if (context is DbContext)
            {
                (context as DbContext).Configuration.LazyLoadingEnabled = enableLazyLoading;
                (context as DbContext).Configuration.ProxyCreationEnabled = enableLazyLoading;
            }

            return context;
        }
    }
}
