/*
 * Declares sample operations. These cover datamart search and grouping with cancellation, lookup
 * by id, QA/QC batches, field-value pages, status history and sync info. They also cover location
 * code, barcode scan lookup, sample-number reservation, deletion and department change. Update and
 * insert scripts are added to a caller-supplied QBulk, together with Dapper DynamicParameters, an
 * audit-trail log and an isOracle flag.
 */
using Dapper;
using Priletor.Online.BusinessLogic.Models;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.SampleModels;
using Priletor.Online.Models.Tiles;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ISampleLogic
    {
        Task<PageResponse<IDictionary<string, dynamic>>> SearchDatamartAsync(
            PageRequest<SampleFilter> request,
            CancellationToken cancellationToken);

        Task<SampleOutputModel> GetByIdAsync(string sampNo);

        Task<IEnumerable<string>> GetQaQcBatchesByIdAsync(string sampNo);

        /// <summary>
        /// The two overloads differ only in filter type: FieldValueFilter or FieldValuesFilter.
        /// </summary>
        Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValueFilter> request);
        Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValuesFilter> request);

        Task<PageResponse<SampleGroupModel>> GetSampleGroupsAsync(string groupBy, PageRequest<SampleFilter> request,
            CancellationToken cancellationToken);

        Task<SampleStatusHistoryModel> GetSampleStatusHistory(string sampleId);

        Task<IEnumerable<SampleSyncModel>> GetSampleSyncInfoAsync(IEnumerable<string> sampleIds);
        Task<SyncIdentifiersModel<string>> GetSampleSyncInfoAsync(ChangedUnchangedSamplesFilter filter);
        /// <summary>
        /// Update is generic over the total-sample family and takes a reason; insert below takes a
        /// LoginSampleModel and no reason.
        /// </summary>
        void ApplyUpdateScript<TAnl, TRes, TSpec>(QBulk qBulk, DynamicParameters dynamicParameters, TotalSampleModel<TAnl, TRes, TSpec> model,
           IAuditTrailLog auditTrailLog, bool isOracle, string reason)
           where TAnl : TotalAnalysisModel<TRes, TSpec>
           where TRes : TotalResultModel<TSpec>
           where TSpec : TotalSpecModel;

        void ApplyInsertScript(QBulk qBulk, DynamicParameters dynamicParameters, LoginSampleModel model,
           IAuditTrailLog auditTrailLog, bool isOracle);
        Task<string> GetLocationCode(string sampNo);
        Task<SampleBarcodeScanModel> GetSampleFromScan(string sampleId);
        /// <summary>
        /// count defaults to 1.
        /// </summary>
        Task<IEnumerable<string>> ReserveSampleNumber(int count = 1);
        /// <summary>
        /// eSignUserId and allOrNothing are nullable; the result lists rejected operations.
        /// </summary>
        Task<IEnumerable<RejectedOperationModel>> DeleteSampleAsync(IEnumerable<string> sampleIds, string samplesReason,
            int? eSignUserId, bool? allOrNothing);

        Task<string> ChangeDepartmentAsync(string[] sampleIds, string department, string aggregateDtoReason);
    }
}
