/*
 * Defines data access for collection groups: searching, fetching by id or by sample, creating,
 * updating, claiming ownership and listing available groups. The Async methods return tasks that
 * do the work. Each Generate*Script method instead returns SQL text and takes a Dapper
 * DynamicParameters supplied by the caller, so the caller decides when that text runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ICollectionGroupQueries
    {
        /// <summary>
        /// A null filter is the default, and sorting defaults to Id ascending. Passing a null
        /// sortField is allowed by the nullable type.
        /// </summary>
        Task<IEnumerable<CollectionGroupInfoModel>> Search(int skip, int take, CollectionGroupFilter filter = null, CollectionGroupFields? sortField = CollectionGroupFields.Id,
            SortOrder sortOrder = SortOrder.Asc);

        Task<CollectionGroupInfoModel> GetByIdAsync(long id);
    
        Task<IEnumerable<CollectionGroupSampleInfoModel>> GetBySamplesAsync(IEnumerable<string> samples);

        Task<int> CreateAsync(CollectionGroupCreateModel model);

        Task UpdateAsync(CollectionGroupUpdateModel model);

        string GenerateRemoveSampleFromGroupScript(DynamicParameters dynamicParameters, string sampNo);

        /// <summary>
        /// Unlike the other script generators, this one also takes the target group id and an
        /// insertOnly flag, which defaults to false.
        /// </summary>
        string GenerateAddSampleToGroupScript(DynamicParameters dynamicParameters, string sampNo, long groupId, bool insertOnly = false);

        Task ClaimOwnershipAsync(IEnumerable<long> collectionGroupIds);

        string GenerateMoveSampleToGroupScript(DynamicParameters dynamicParameters, string sampleId, long groupId);

        Task<IEnumerable<CollectionGroupModel>> GetAvailableCollectionGroupsAsync();

        string GenerateRemoveGroupScript(DynamicParameters dynamicParameters, string groupId);

        /// <summary>
        /// Takes no arguments and returns one info model rather than a list.
        /// </summary>
        Task<CollectionGroupInfoModel> GetUngroupedSamplesInfo();
    }
}
