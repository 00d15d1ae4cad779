/*
 * Extends the int-keyed base contract on CollectionGroup with long-keyed get and delete overloads,
 * a lookup by sample number, a sync query taking an optional update time, and a name-existence
 * check.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.DataAccess.Enums;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface ICollectionGroupRepository : IBaseRep<CollectionGroup>
    {
        /// <summary>
        /// Retrieves the collection groups projected for synchronization.
        /// </summary>
        Task<IEnumerable<CollectionGroup>> GetCollectionGroupsSyncInfoAsync(DateTime? updatedOn);
        Task<CollectionGroup> GetCollectionGroupAsync(string sampNo);

        Task<CollectionGroup> GetAsync(long id, bool lazy = false);
        Task DeleteAsync(long id, bool save = true, bool throwNotFound = false);
        /// <summary>
        /// Runs synchronously, unlike the other members here.
        /// </summary>
        bool CheckCollectionGroupNameExists(string name);
    }
}
