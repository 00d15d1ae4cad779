/*
 * Keeps a view counter per object and object type in the TopViewedObjects table, shared by all
 * users since no user filter is applied. Each method finds the existing row and increments
 * ViewsCount, or inserts a new row starting at 1, then saves. The stored object type is the title
 * string of an EntityType value. The sample variant fixes that type to EntityType.Sample and also
 * records owner fields.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class TopViewedRepository : InitRepository, ITopViewedRepository
    {
        private readonly IContextFactory contextFactory;

        public TopViewedRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
            this.contextFactory = contextFactory;
        }

        public async Task TopViewedObjectUpdate(int? objectId, string objectStringId, EntityType entityType)
        {
            var dbContext = ContextFactory.GetContextOnce(ApplicationContext.ConnectionInfo);
            var objectType = entityType.GetTitle();

            // A non-null objectId is matched against ObjectId only; otherwise ObjectStringId is
            // compared.
            var lastViewedObject = objectId.HasValue
                ? await dbContext.TopViewedObjects.FirstOrDefaultAsync(l =>
                    l.ObjectId == objectId && l.ObjectType == objectType)
                : await dbContext.TopViewedObjects.FirstOrDefaultAsync(l =>
                    l.ObjectStringId == objectStringId && l.ObjectType == objectType);

            if (lastViewedObject == null)
            {
                // A first view inserts a row with ViewsCount 1, so a third call for the same
                // object leaves the count at 3.
                dbContext.TopViewedObjects.Add(new TopViewedObject
                {
                    ObjectId = objectId,
                    ObjectStringId = objectStringId,
                    ObjectType = objectType,
                    ViewsCount = 1
                });
            }
            else
            {
                lastViewedObject.ViewsCount++;
            }

            await dbContext.SaveChangesAsync();
        }

        public async Task UpdateOrInsertTopViewedSampleAsync(int? objectId, string objectStringId, string owner, string sReadOwner)
        {
            var dbContext = ContextFactory.GetContextOnce(ApplicationContext.ConnectionInfo);
            var objectType = EntityType.Sample.GetTitle();

            // Matches on either id. The ObjectId test is skipped when objectId is null, and the
            // string test is skipped when objectStringId is null or empty.
            var topViewedObject = await dbContext.TopViewedObjects.FirstOrDefaultAsync(l =>
                ((objectId.HasValue && l.ObjectId == objectId) ||
                 (!string.IsNullOrEmpty(objectStringId) && l.ObjectStringId == objectStringId)) &&
                l.ObjectType == objectType);

            if (topViewedObject == null)
            {
                dbContext.TopViewedObjects.Add(new TopViewedObject
                {
                    ObjectId = objectId,
                    ObjectStringId = objectStringId,
                    ObjectType = objectType,
                    ViewsCount = 1,
                    Sowner = owner,
                    Sreadowner = sReadOwner
                });
            }
            else
            {
                // Keeps the stored ObjectId when none is given, but always replaces ObjectStringId
                // and the owners, then counts the view.
                topViewedObject.ObjectId = objectId ?? topViewedObject.ObjectId;
                topViewedObject.ObjectStringId = objectStringId;
                topViewedObject.ViewsCount++;
                topViewedObject.Sowner = owner;
                topViewedObject.Sreadowner = sReadOwner;
            }

            // The insert or the increment is committed by this one save.
            await dbContext.SaveChangesAsync();
        }
    }
}
