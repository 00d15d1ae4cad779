/*
 * Contract for managing collection groups: paged search, create, update, delete, moving samples,
 * and syncing. MoveCheckAsync and MoveToCollectionGroupAsync take the same model, so a move can be
 * checked before it is performed.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ICollectionGroupLogic
    {
        Task<PageResponse<CollectionGroupInfoModel>> Search(PageRequest<CollectionGroupFilter, CollectionGroupFields> request);

        Task<CollectionGroupInfoModel> CreateAsync(CollectionGroupCreateModel model);

        Task<CollectionGroupInfoModel> UpdateAsync(CollectionGroupUpdateModel model);

        Task MoveCheckAsync(CollectionGroupMoveToModel model);

        Task<SamplesMoveToCollectionResultModel> MoveToCollectionGroupAsync(CollectionGroupMoveToModel model);

        /// <summary>
        /// updatedOn defaults to null.
        /// </summary>
        Task<IEnumerable<CollectionGroupModel>> GetCollectionGroupsSyncInfoAsync(DateTime? updatedOn = null);

        /// <summary>
        /// Returns a dictionary from long to long for the synced models.
        /// </summary>
        Task<Dictionary<long, long>> SyncCollectionGroupsAsync(IEnumerable<CollectionGroupModel> models);

        /// <summary>
        /// Takes group ids as longs.
        /// </summary>
        Task ClaimOwnershipAsync(IEnumerable<long> claimedGroupIds);

        Task<CollectionGroupModel> GetCollectionGroupAsync(string sampNo);

        Task Delete(long collectionGroupId, AuditTrailReasonModel reason);

        /// <summary>
        /// The only synchronous member; it returns whether the name exists.
        /// </summary>
        bool CheckCollectionNameExists(string name);
    }
}
