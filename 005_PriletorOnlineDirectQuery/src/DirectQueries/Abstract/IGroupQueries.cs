using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for groups and their parameters. Parameters belong to a string group id, and the
    /// list is paged with optional sort field.
    /// </summary>
    public interface IGroupQueries
    {
        /// <summary>
        /// Retrieves list of groups
        /// </summary>
        /// <param name="skip">Records to skip</param>
        /// <param name="take">Records to take</param>
        /// <param name="filter">Filter</param>
        /// <param name="sortField">Sort field</param>
        /// <param name="sortOrder">Sort order</param>
        /// <returns>Groups page</returns>
        Task<PageResponse<GroupModel>> GetGroupsPageAsync(int skip, int take, GroupModelFilter filter, GroupFields? sortField, SortOrder sortOrder);

        /// <summary>
        /// Retrieves list of group's parameters
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <returns>Lsit of group's parameters</returns>
        Task<IEnumerable<GroupParameter>> GetGroupParamsAsync(string groupId);
        
        /// <summary>
        /// Updates group parameter
        /// </summary>
        /// <param name="model">Model to update</param>
        Task SaveGroupParamAsync(GroupParameter model);

        /// <summary>
        /// Deletes group paramters
        /// </summary>
        /// <param name="objId">Group identifier</param>
        /// <param name="paramNumbers">List of parameter numbers</param>
        /// <returns>Task</returns>
        Task DeleteParameters(string objId, IEnumerable<string> paramNumbers);
        
        /// <summary>
        /// Creates group parameter
        /// </summary>
        /// <param name="model">Model to create</param>
        Task CreateGroupParamAsync(GroupParameter model);

        /// <summary>
        /// Updates group parameter
        /// </summary>
        /// <param name="model">Model to update</param>
        Task UpdateGroupParamAsync(GroupParameter model);
    }
}
