/*
 * Reads and deletes collection groups through the Entity Framework context that the base
 * repository's GetContext supplies. Collection groups are keyed by long ids, so the inherited
 * int-id get and delete always throw and long-id overloads take their place. The sync query works
 * in one of two modes: with a timestamp it picks groups created or changed after it, and without
 * one it picks groups with no owner or owned by the current user. In both modes it keeps only
 * groups holding at least one sample with IsReviewed equal to 0.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class CollectionGroupRepository : BaseRepository<CollectionGroup>, ICollectionGroupRepository
    {
        private readonly IApplicationContext _applicationContext;

        public CollectionGroupRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public async Task<CollectionGroup> GetCollectionGroupAsync(string sampNo)
        {
            return await GetContext().CollectionGroups.FirstOrDefaultAsync(cg => cg.CollectionGroupSamples.Any(cgs => cgs.SampNo == sampNo));
        }

        public bool CheckCollectionGroupNameExists(string name)
        {
            // Null or empty names return false without running a query; otherwise the result is
            // whether any group's Name matches exactly.
            return !string.IsNullOrEmpty(name) && GetContext().CollectionGroups.Any(cg => cg.Name.Equals(name));
        }

        public override Task DeleteAsync(int id, bool save = true, bool throwNotFound = false)
        {
            // Throws whatever arguments are passed, so deletes must go through the long overload.
            throw new ArgumentException("Can't use int id for colelction groups. Use DeleteAsync(long, ...)");
        }

        public override Task<CollectionGroup> GetAsync(int id, bool lazy = false, params Common.Enums.EntityType[] includes)
        {
            throw new ArgumentException("Can't use int id for collection groups. Use GetAsync(long, ...)");
        }

        public async Task<CollectionGroup> GetAsync(long id, bool lazy = false)
        {
            // FindAsync can return an entity the context already tracks without querying, and
            // returns null when no row has that key.
            return await GetContext(lazy).Set<CollectionGroup>().FindAsync(id);
        }

        public async Task DeleteAsync(long id, bool save = true, bool throwNotFound = false)
        {
            var dbContext = GetContext();
            var entity = await dbContext.Set<CollectionGroup>().FindAsync(id);

            // A missing id is a silent no-op unless throwNotFound is true.
            if (entity != null)
            {
                dbContext.Set<CollectionGroup>().Remove(entity);
                // With save false, the removal stays pending in this context until something saves
                // it.
                if (save)
                {
                    await dbContext.SaveChangesAsync();
                }
            }
            else if (throwNotFound)
            {
                throw new System.Data.Entity.Core.ObjectNotFoundException($"No {typeof(CollectionGroup).Name} was found with the id: {id}");
            }
        }

        public async Task<IEnumerable<CollectionGroup>> GetCollectionGroupsSyncInfoAsync(DateTime? updatedOn)
        {
            if (updatedOn != null)
            {
                // A group counts as changed if UpdatedOn is after the given time, or if it was
                // never updated and CreatedOn is after it. For example, with 10:00 a group created
                // at 10:05 and never updated is included, while one created at 9:00 and updated at
                // 9:30 is not. This branch does not filter by owner.
                return await GetContext().CollectionGroups.Where(cg => cg.UpdatedOn > updatedOn ||
                                                                       (cg.UpdatedOn == null && cg.CreatedOn > updatedOn))
                    .Where(cg => cg.CollectionGroupSamples.Any(cgs => cgs.Sample.IsReviewed == 0)).ToListAsync();
            }

            // Without a timestamp, groups with no owner are returned together with those whose
            // OwnerId is the current user's id.
            return await GetContext().CollectionGroups.Where(cg => cg.OwnerId == null|| cg.OwnerId == _applicationContext.UserId)
                .Where(cg => cg.CollectionGroupSamples.Any(cgs => cgs.Sample.IsReviewed == 0)).ToListAsync();
        }
    }
}
