using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Queries over attachments linked to an object identified by code and entity type.
    /// </summary>
    public interface IAttachmentQueries
    {
        /// <summary>
        /// Load attachments per paging parameters
        /// </summary>
        /// <param name="objectCode">Object code</param>
        /// <param name="objectType">Object Type</param>
        /// <param name="skip">How many elements to skip from beginning</param>
        /// <param name="take">How many elements to take after skip performed</param>
        /// <param name="includeTotal">Is total count of elements required</param>
        /// <param name="filter">Filter values</param>
        /// <param name="sortField">Sort field name</param>
        /// <param name="sortOrder">Sort order</param>
        /// <returns>Attachment page per comination of parameters specified</returns>
        Task<IEnumerable<AttachmentQueryModel>> GetPageAsync(string objectCode, EntityType objectType, int skip, int take, bool includeTotal, AttachmentFilter filter, AttachmentSortFields sortField, SortOrder sortOrder);

        /// <summary>
        /// Load attachments with basic fields specified in ATTACHMENTS metadata table
        /// </summary>
        /// <param name="objectTypeName">Object type name</param>
        /// <param name="locationCode">Location code</param>
        /// <returns>Attachment collection containing requested fields'</returns>
        Task<IEnumerable<AttachmentQueryModel>> GetBasicAttachments(string objectTypeName, string locationCode = null);
    }
}
