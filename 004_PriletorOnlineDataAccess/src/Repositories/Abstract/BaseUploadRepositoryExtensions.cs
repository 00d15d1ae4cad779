/*
 * Removes upload link rows for one parent entity. A lambda built at runtime selects TEntity rows
 * whose named property equals the entity id, optionally narrowed to given upload ids; the rows are
 * then removed and, if asked, saved.
 */
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public static class BaseUploadRepositoryExtensions
    {
        public static async Task RemoveUploadAsync<T, TEntity>(this IBaseUploadRepository<T> repository, IPriletorDB dbContext,
            int[] uploads, int entityId, string propName, bool save, bool throwNotFound) where T : BaseModel where TEntity : class, IEntityUpload
        {
            // A null uploads array removes every link for the entity, but an empty array matches
            // nothing: uploads = {} gives an empty list, which throws when throwNotFound is set.
            var collection = uploads == null
                ? await GetEntitiesByPropertyValue<TEntity>(dbContext, propName, entityId).ToListAsync()
                : await GetEntitiesByPropertyValue<TEntity>(dbContext, propName, entityId).Where(x => uploads.Contains(x.UploadId)).ToListAsync();

            if (throwNotFound && collection.Count == 0)
            {
                throw new ObjectNotFoundException($"No Uploads was found for Database entity with the id: {entityId}");
            }

            dbContext.Set<TEntity>().RemoveRange(collection);

            if (save)
            {
                // With save false the removals stay pending in the context until the caller saves
                // it.
                await dbContext.SaveChangesAsync();
            }
        }

        private static IQueryable<TEntity> GetEntitiesByPropertyValue<TEntity>(IPriletorDB dbContext, string propName, int value)
            where TEntity : class {
            var param = Expression.Parameter(typeof(TEntity), "x");
            // Builds x => x.<propName> == value. PropertyOrField throws if TEntity has no such
            // member, and the member must be int, since Expression.Equal needs both sides to be
            // the same type.
            var lambda = Expression.Lambda<System.Func<TEntity, bool>>(
                Expression.Equal(Expression.PropertyOrField(param, propName), Expression.Constant(value)), param);

            return dbContext.Set<TEntity>().Where(lambda);
        }
    }
}
