/*
 * Contract for reading analyses and changing them, either one at a time or in bulk. Lookups are
 * always scoped by sample id and analysis id or code. The write methods take a set of
 * sample/analysis pairs plus an AuditTrailReasonModel, so one call can change many analyses.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAnalysisLogic
    {
        Task<PageResponse<AnalysisModel>> Search(string sampleId, PageRequest<AnalysisFilter> pageRequest);

        /// <summary>
        /// includeResultEntryFields defaults to false, so result-entry fields are requested only
        /// when the caller asks for them.
        /// </summary>
        Task<AnalysisModel> GetById(string sampleId, string analysisId, bool includeResultEntryFields = false);

        /// <summary>
        /// Bounded by both a date range and a count limit.
        /// </summary>
        Task<IEnumerable<AnalysisModel>> Top(DateTime from, DateTime to, int limit);

        /// <summary>
        /// The number of history entries is capped by take.
        /// </summary>
        Task<ResultHistoryModel> GetResulHistory(string sampleId, string analysisCode, string analyte, ResultHistoryFilter filter, int take);

        /// <summary>
        /// The tuple list lets one call cover analyses from several samples. The reason model is
        /// passed through with the change.
        /// </summary>
        Task AssignInstrumentAsync(IEnumerable<(string sampleId, string analysisId)> entities, string instrumentCode, AuditTrailReasonModel reason);

        Task AssignAnalystAsync(IEnumerable<(string sampleId, string analysisId)> entities, string analystInitials, AuditTrailReasonModel reason);

        /// <summary>
        /// dueDate is nullable, so a null value is a legal argument here.
        /// </summary>
        Task AssignDueDateAsync(IEnumerable<(string sampleId, string analysisId)> entities, DateTime? dueDate, AuditTrailReasonModel reason);

        Task PerformOperationAsync(AnalysisOperationModel model);

        /// <summary>
        /// Overload of the single-analysis PerformOperationAsync that takes a bulk model.
        /// </summary>
        Task PerformOperationAsync(BulkAnalysesOperationModel model);

        /// <summary>
        /// modified is nullable, so callers may pass no date.
        /// </summary>
        Task<IEnumerable<AnalysisListSyncModel>> GetAnalysisListSyncInfoAsync(DateTime? modified);

        Task<bool> SampleAnalysisExists(string sampNo, string aCode);
    }
}
