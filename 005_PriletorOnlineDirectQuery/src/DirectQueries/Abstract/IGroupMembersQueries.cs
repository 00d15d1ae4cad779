using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for the members of a group, addressed by a string group id.
    /// </summary>
    public interface IGroupMembersQueries
    {
        /// <summary>
        /// Updates group last view
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <returns>Task</returns>
        Task UpdateGroupMembersAsync(string groupId);

        /// <summary>
        /// Deletes group members
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <param name="sampleIds">Group sample numbers</param>
        /// <returns>Task</returns>
        Task DeleteGroupMembersAsync(string groupId, IEnumerable<string> sampleIds);
    
        /// <summary>
        /// Gets number of members in the group
        /// </summary>
        /// <param name="groupId">Group Identifier</param>
        /// <returns>Task with number of members</returns>
        Task<int> GetCountMembersAsync(string groupId);
    }
}
