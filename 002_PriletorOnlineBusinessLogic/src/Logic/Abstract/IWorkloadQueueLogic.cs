/*
 * Declares paged workload queue queries for samples and analyses, each shaped by a FieldModel list
 * and accepting a CancellationToken, plus paged field value lookups and a reorder call.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IWorkloadQueueLogic
    {
        /// <summary>
        /// Only the samples query takes the useCollected flag.
        /// </summary>
        Task<PageResponse<WorkloadQueueOutputModel>> GetSamplesPage(PageRequest<WorkloadQueueSamplesFilter> request, IEnumerable<FieldModel> fields, bool useCollected, CancellationToken cancellationToken);
        Task<PageResponse<WorkloadQueueOutputModel>> GetAnalysesPage(PageRequest<WorkloadQueueAnalysesFilter> request, IEnumerable<FieldModel> fields, CancellationToken cancellationToken);

        /// <summary>
        /// The two GetFieldValues overloads differ only in filter type, FieldValueFilter versus
        /// FieldValuesFilter, so the request's static type picks the overload.
        /// </summary>
        Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValueFilter> request);
        Task<PageResponse<IdValueModel>> GetFieldValues(string field, PageRequest<FieldValuesFilter> request);

        /// <summary>
        /// Returns a sequence of sample id strings.
        /// </summary>
        Task<IEnumerable<string>> ReorderOperation(IEnumerable<string> sampleIds, string initialStatus, int numberOfSamples);
    }
}
