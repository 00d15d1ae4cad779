/*
 * Reads pages of workload queue rows for analyses or for samples. Each method takes a typed
 * PageRequest filter and a set of FieldModel fields and can be cancelled by token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IWorkloadQueueQueries
    {
        Task<IEnumerable<WorkloadQueueOutputModel>> GetAnalysesPage(PageRequest<WorkloadQueueAnalysesFilter> request, IEnumerable<FieldModel> fields, CancellationToken cancellationToken);

        /// <summary>
        /// Only the samples page takes the useCollected flag.
        /// </summary>
        Task<IEnumerable<WorkloadQueueOutputModel>> GetSamplesPage(PageRequest<WorkloadQueueSamplesFilter> request, IEnumerable<FieldModel> fields, bool useCollected, CancellationToken cancellationToken);
    }
}
