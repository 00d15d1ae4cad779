/*
 * Keeps a per-user, per-object-type list of recently viewed objects in the LastViewedObjects
 * table, capped at Constants.LastViewedObjectsLimit rows. Both methods look for an existing row
 * for the current user and type. If one is found, its ViewedOn timestamp is refreshed. Otherwise
 * the oldest row is evicted when the cap is reached, and a new row is added. The second method
 * matches on either id and also stores owner fields. Each call gets a context from the inherited
 * factory with the current connection info and commits with one SaveChangesAsync.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class LastViewedRepository : InitRepository, ILastViewedRepository
    {
        private readonly IApplicationContext _applicationContext;

        public LastViewedRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
            _applicationContext = appContext;
        }

        /// <summary>
        /// The lookup key depends on which id is given: a non-null objectId is matched against
        /// ObjectId alone, otherwise ObjectStringId is compared.
        /// </summary>
        public async Task LastViewedObjectUpdate(int? objectId, string objectStringId, string objectType)
        {
            var dbContext = ContextFactory.GetContextOnce(_applicationContext.ConnectionInfo);

            var lastViewedObject = objectId.HasValue
                ? await dbContext.LastViewedObjects.FirstOrDefaultAsync(l =>
                    l.ObjectId == objectId && l.UserId == _applicationContext.UserId && l.ObjectType == objectType)
                : await dbContext.LastViewedObjects.FirstOrDefaultAsync(l =>
                    l.ObjectStringId == objectStringId && l.UserId == _applicationContext.UserId && l.ObjectType == objectType);

            if (lastViewedObject == null)
            {
                // Loads every row of this user and type into memory, oldest ViewedOn first, so
                // First() below is the least recently viewed entry.
                var viewedObjects = dbContext.LastViewedObjects
                    .Where(l => l.UserId == _applicationContext.UserId && l.ObjectType == objectType)
                    .OrderBy(l => l.ViewedOn)
                    .ToArray();

                // Example: with the limit at N and N rows already stored, the oldest is removed
                // and the new row added, leaving N. Only one row is removed per call.
                if (viewedObjects.Length >= Constants.LastViewedObjectsLimit)
                {
                    dbContext.LastViewedObjects.Remove(viewedObjects.First());
                }

                // UserId falls back to 0 through GetValueOrDefault when the context has no user;
                // timestamps are stored in UTC.
                dbContext.LastViewedObjects.Add(new LastViewedObject
                {
                    ObjectId = objectId,
                    ObjectStringId = objectStringId,
                    ObjectType = objectType,
                    UserId = _applicationContext.UserId.GetValueOrDefault(),
                    ViewedOn = DateTime.UtcNow
                });
            }
            else
            {
                lastViewedObject.ViewedOn = DateTime.UtcNow;
            }

            // The removal, the insert or the timestamp change are all written together by this one
            // save.
            await dbContext.SaveChangesAsync();
        }

        public async Task UpdateOrInsertLastViewedSampleAsync(int? objectId, string objectStringId, string objectType, string owner, string sReadOwner)
        {
            var dbContext = ContextFactory.GetContextOnce(_applicationContext.ConnectionInfo);

            // A row matches if either supplied id equals its column. A null objectId or an empty
            // objectStringId drops that half of the test.
            var lastViewedObject = await dbContext.LastViewedObjects.FirstOrDefaultAsync(l =>
                ((objectId.HasValue && l.ObjectId == objectId) ||
                 (!string.IsNullOrEmpty(objectStringId) && l.ObjectStringId == objectStringId)) &&
                l.UserId == _applicationContext.UserId && l.ObjectType == objectType);

            if (lastViewedObject == null)
            {
                var viewedObjects = dbContext.LastViewedObjects
                    .Where(l => l.UserId == _applicationContext.UserId && l.ObjectType == objectType)
                    .OrderBy(l => l.ViewedOn).ToArray();

                if (viewedObjects.Length >= Constants.LastViewedObjectsLimit)
                {
                    dbContext.LastViewedObjects.Remove(viewedObjects.First());
                }

                dbContext.LastViewedObjects.Add(new LastViewedObject
                {
                    ObjectId = objectId,
                    ObjectStringId = objectStringId,
                    ObjectType = objectType,
                    UserId = _applicationContext.UserId.GetValueOrDefault(),
                    ViewedOn = DateTime.UtcNow,
                    Sowner = owner,
                    Sreadowner = sReadOwner
                });
            }
            else
            {
                // On update, a null objectId keeps the stored ObjectId. ObjectStringId and both
                // owner fields are overwritten even when the new values are null.
                lastViewedObject.ObjectId = objectId ?? lastViewedObject.ObjectId;
                lastViewedObject.ObjectStringId = objectStringId;
                lastViewedObject.ViewedOn = DateTime.UtcNow;
                lastViewedObject.Sowner = owner;
                lastViewedObject.Sreadowner = sReadOwner;
            }

            await dbContext.SaveChangesAsync();
        }
    }
}
