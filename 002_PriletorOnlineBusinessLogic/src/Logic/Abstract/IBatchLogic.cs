/*
 * Contract for batches: searching by batch type, reading, creating and updating log batches, and
 * moving items into them. It also covers batch configuration and pick-list lookups, listing
 * samples in a batch, and generating the next log-batch id. ApplyUpdateScryptAsync runs inside a
 * caller-owned QBulk rather than saving on its own.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IBatchLogic
    {
        Task<PageResponse<BatchModel>> Search(BatchType batchType, PageRequest<BatchFilter> request);

        /// <summary>
        /// light defaults to false, so the full model is loaded unless the caller opts out.
        /// </summary>
        Task<LogBatchModel> GetAsync(string id, bool light = false);

        /// <summary>
        /// Looked up by title, not by id.
        /// </summary>
        Task<LogBatchModel> GetVirtual(string title);

        Task<LogBatchModel> UpdateAsync(LogBatchUpdateModel updateModel);

        Task<LogBatchModel> CreateAsync(LogBatchCreateModel createModel);

        Task MoveToLogBatchAsync(LogBatchMoveToModel model);

        Task<IEnumerable<string>> GetLogBatchTypes();

        Task<LogBatchConfigModel> GetLogBatchConfiguration(string logBatchType);

        /// <summary>
        /// The take argument caps the number of names returned.
        /// </summary>
        Task<IEnumerable<string>> GetBatchesPickListsNames(string logBatchType, string pickListName, int take);

        Task<IEnumerable<PickListBatchModel>> GetLogBatchPickListsContent(string plName, string plItem, int take);

        Task<PageResponse<SampleCoreModel>> GetLogBatchSamples(PageRequest<SampleCoreFilterModel> requestModel);

        Task<string> GenerateNextLogBatchId();

        Task<LogBatchConfigModel> GetLogBatchConfigurationById(string groupId);

        /// <summary>
        /// The caller supplies the QBulk, so this step joins the caller's batch of writes.
        /// </summary>
        Task ApplyUpdateScryptAsync(string groupId, QBulk qBulk);
    }
}
