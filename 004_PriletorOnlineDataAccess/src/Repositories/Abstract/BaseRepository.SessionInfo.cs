/*
 * Generic Entity Framework data access for entities keyed by an int Id. Every operation first
 * obtains a context through GetContext. GetContext sets lazy loading when asked, always turns
 * proxy creation off and, when a user is known, stamps the context with the user name, schema and
 * client info. Write methods save at once, except InsertAsync with save set to false, which leaves
 * the added entity pending until a later save. Lookups by id report a missing row through
 * ThrowIfNotFound, which throws ResourceNotFoundException.
 */
using Priletor.Online.Common.Exceptions;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public abstract class BaseRepository<TEntity> : IBaseRep<TEntity>
        where TEntity : class, IEntity
    {
        private IContextFactory contextFactory;
        private IApplicationContext applicationContext;

        public BaseRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
        {
            this.contextFactory = contextFactory;
            this.applicationContext = applicationContext;
        }

        public virtual async Task DeleteAsync(TEntity entity)
        {
            IPriletorDB context = GetContext();

            context.Set<TEntity>().Remove(entity);

            await context.SaveChangesAsync();
        }

        public virtual async Task DeleteByIdAsync(int id)
        {
            IPriletorDB context = GetContext();

            var entity = await context.Set<TEntity>().FindAsync(id);

            // FindAsync checks entities the context already tracks before querying the database.
            // The check throws before Remove, so a missing id never reaches SaveChangesAsync.
            ThrowIfNotFound(entity, id);

            context.Set<TEntity>().Remove(entity);

            await context.SaveChangesAsync();
        }

        public virtual async Task DeleteRangeAsync(TEntity[] entities)
        {
            IPriletorDB context = GetContext();

            context.Set<TEntity>().RemoveRange(entities);

            await context.SaveChangesAsync();
        }

        public virtual async Task DeleteRangeByIdsAsync(int[] ids)
        {
            IPriletorDB context = GetContext();

            // Id 0 is excluded here, so a 0 in ids is always reported as not found.
            var entities = await context.Set<TEntity>().Where(e => e.Id != 0 && ids.Contains(e.Id)).ToArrayAsync();

            context.Set<TEntity>().RemoveRange(entities);

            // Removal is saved before the missing ids are checked, so the matches are deleted even
            // when the method then throws. For example, ids {3, 7} with only 3 present deletes 3
            // and then reports "7".
            await context.SaveChangesAsync();

            // Except also collapses duplicate ids, so each missing id appears once in the message.
            var notFoundIds = ids.Except(entities.Select(s => s.Id));

            if (notFoundIds.Any())
            {
                throw new ResourceNotFoundException($"Sorry, could not find entity with Ids: {string.Join(",", notFoundIds)}");
            }
        }

        public async Task<IEnumerable<TEntity>> GetAllAsync(bool lazy = false, params Common.Enums.EntityType[] includes)
        {
            IPriletorDB context = GetContext(lazy);

            IQueryable<TEntity> query = context.Set<TEntity>();
            // Each include is resolved to a navigation path by the title of its EntityType value.
            query = IncludeMany(query, includes);

            return await query.ToListAsync();
        }

        public virtual async Task<TEntity> GetAsync(int id, bool lazy = false, params Common.Enums.EntityType[] includes)
        {
            IPriletorDB context = GetContext(lazy);

            IQueryable<TEntity> query = context.Set<TEntity>();
            query = IncludeMany(query, includes);
            // The includes are applied before the Id filter, so the single row comes back with the
            // requested navigations loaded.
            var result = await query.FirstOrDefaultAsync(c => c.Id == id);

            ThrowIfNotFound(result, id);

            return result;
        }

        public virtual async Task InsertAsync(TEntity[] entities)
        {
            IPriletorDB context = GetContext();

            context.Set<TEntity>().AddRange(entities);

            await context.SaveChangesAsync();
        }

        public virtual async Task InsertAsync(TEntity entity, bool save = true)
        {
            IPriletorDB context = GetContext();

            context.Set<TEntity>().Add(entity);

            // With save false the entity is only added to the set, and nothing is written until
            // some later SaveChangesAsync.
            if (save)
            {
                await context.SaveChangesAsync();
            }
        }

        public virtual async Task Save()
        {
            // Passing false switches lazy loading off on the factory as a side effect before
            // saving.
            IPriletorDB context = GetContext(false);

            await context.SaveChangesAsync();
        }

        public virtual async Task UpdateAsync(TEntity entity)
        {
            IPriletorDB context = GetContext();

            // Marking the entry Modified attaches a detached entity and flags every property, so
            // the whole row is written.
            context.Entry(entity).State = EntityState.Modified;

            await context.SaveChangesAsync();
        }

        public virtual async Task UpdateRange(TEntity[] entities)
        {
            IPriletorDB context = GetContext();

            // Tracked instances are indexed by Id so copies of the incoming entities can be found.
            var entityMap = context.Set<TEntity>().Local.ToDictionary(e => e.Id);

            foreach (var entity in entities)
            {
                if (entityMap.ContainsKey(entity.Id))
                {
                    // All clashing tracked copies are detached in a first pass, before any entity
                    // is marked. Otherwise EF rejects attaching a second instance with the same
                    // key.
                    context.Entry(entityMap[entity.Id]).State = EntityState.Detached;
                }
            }

            foreach (var entity in entities)
            {
                context.Entry(entity).State = EntityState.Modified;
            }

            await context.SaveChangesAsync();
        }

        protected IQueryable<TEntity> IncludeMany(IQueryable<TEntity> query, params Common.Enums.EntityType[] includes)
        {
            // A null includes array returns the query unchanged.
            if (includes != null)
            {
                foreach (var item in includes)
                {
                    query = query.Include(item.GetTitle());
                }
            }

            return query;
        }

        protected IPriletorDB GetContext(bool? lazy = null)
        {
            // A null lazy leaves the factory's current lazy-loading setting as it was.
            if (null != lazy)
            {
                contextFactory.LazyLoadingEnabled = lazy.Value;
            }

            contextFactory.ProxyCreationEnabled = false;

            var context = contextFactory.GetContext<IPriletorDB>();

            // With no application context or no user, the context is returned without context
            // info.
            var user = applicationContext?.GetUser();

            if (user != null)
            {
                // A missing UserId is sent as 0.
                int userId = user.UserId ?? 0;

                // Only PriceType.Cost maps to "CP". Sell, any other value, or a null role or price
                // type falls back to "SELL".
                string priceType = user.Role?.PriceType switch
                {
                    Common.Enums.PriceType.Cost => "CP",
                    Common.Enums.PriceType.Sell => "SELL",
                    _ => "SELL"
                };

                context.SetContextInfo(new(User: $"{applicationContext.UserName}", Schema: "PRILETOR_ONLINE", ClientInfo: $"priceType={priceType};currUserId={userId}"));
            }

            return context;
        }


        public virtual void ThrowIfNotFound(TEntity entity, int id)
        {
            if (entity == null)
            {
                throw new ResourceNotFoundException($"{typeof(TEntity).Name} {id} cannot be found");
            }
        }
    }
}
