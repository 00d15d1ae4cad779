/*
 * Contract for paging attachments that belong to a sample, an analysis or a log batch.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAttachmentLogic
    {
        /// <summary>
        /// All three methods share the same request shape, PageRequest with AttachmentFilter and
        /// AttachmentSortFields.
        /// </summary>
        Task<PageResponse<AttachmentWithUserModel>> GetSamplePageAsync(string objectId, PageRequest<AttachmentFilter, AttachmentSortFields> request);

        /// <summary>
        /// An analysis is identified by the sampNo and aCode pair, not by one id.
        /// </summary>
        Task<PageResponse<AttachmentWithUserModel>> GetAnalysisPageAsync(string sampNo, string aCode, PageRequest<AttachmentFilter, AttachmentSortFields> request);

        Task<PageResponse<AttachmentLogBatchModel>> GetLogBatchPageAsync(string objectId, PageRequest<AttachmentFilter, AttachmentSortFields> request);
    }
}
