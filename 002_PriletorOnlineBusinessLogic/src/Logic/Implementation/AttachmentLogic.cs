/*
 * Serves paged attachment lists for samples, analyses and log batches, each routed through one
 * private helper that queries the attachment store and maps the rows to models. Analysis
 * attachments are looked up under a composite key built from the sample number and analysis code.
 * Log batch pages also load the batch configuration and mark each attachment whose description
 * equals one of the configured document prompts.
 */
using System.Threading.Tasks;
using System.Linq;
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class AttachmentLogic : IAttachmentLogic
    {
        private readonly IAttachmentQueries _attachmentQueries;
        private readonly IBatchLogic _batchLogic;

        public AttachmentLogic(IAttachmentQueries attachmentQueries, IBatchLogic batchLogic)
        {
            _batchLogic = batchLogic;
            _attachmentQueries = attachmentQueries;
        }

        public async Task<PageResponse<AttachmentWithUserModel>> GetSamplePageAsync(string objectId,
            PageRequest<AttachmentFilter, AttachmentSortFields> request)
        {
            return await GetPageAsync(objectId, EntityType.Sample, request);
        }

        public async Task<PageResponse<AttachmentWithUserModel>> GetAnalysisPageAsync(string sampNo, string aCode,
            PageRequest<AttachmentFilter, AttachmentSortFields> request)
        {
            // The analysis key joins both parts with "_|_", so sample "S1" and code "PH" are
            // looked up as "S1_|_PH".
            return await GetPageAsync($"{sampNo}_|_{aCode}", EntityType.Analysis, request);
        }

        public async Task<PageResponse<AttachmentLogBatchModel>> GetLogBatchPageAsync(string objectId,
            PageRequest<AttachmentFilter, AttachmentSortFields> request)
        {
            var batchConfiguration = await _batchLogic.GetLogBatchConfigurationById(objectId);
            // If the configuration or its prompt list is null, specifiedNames stays null and every
            // attachment below is flagged false.
            var specifiedNames = batchConfiguration?.DocObjectPrompts?.Select(doc => doc.Prompt);

            var attachmentPage =
                await GetPageAsync(objectId, EntityType.LogBatch, request);

            return new PageResponse<AttachmentLogBatchModel>(request.Skip, request.Take)
            {
                TotalCount = attachmentPage.TotalCount,
                PageItems = attachmentPage.PageItems.Select(attachment => new AttachmentLogBatchModel(
                    attachment,
                    specifiedNames?.Any(sfn => sfn.Equals(attachment.Description)) ?? false))
            };
        }

        private async Task<PageResponse<AttachmentWithUserModel>> GetPageAsync(string objectId, EntityType entityType,
            PageRequest<AttachmentFilter, AttachmentSortFields> request)
        {
            // When the request gives no sort field, results are ordered by creation time.
            var queryResult = await _attachmentQueries.GetPageAsync(objectId, entityType, request.Skip, request.Take,
                request.IncludeTotal, request.Filter, request.SortField ?? AttachmentSortFields.CreatedOn,
                request.SortOrder);

            return new PageResponse<AttachmentWithUserModel>(request)
            {
                TotalCount = queryResult.FirstOrDefault()?.Total ?? 0,
                PageItems = queryResult.Select(a => a.ToAttachmentWithUserModel())
            };
        }
    }
}
