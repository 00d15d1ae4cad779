/*
 * Extends the workload queue filter with a sample status filter and a list of sample ids.
 */
namespace Priletor.Online.Models
{
    using System.Collections.Generic;
    using WorkloadQueueModels;
    using Priletor.Online.Common.Utils;

    public class WorkloadQueueSamplesFilter : WorkloadQueueFilter
    {
        public NullFilterable<string> SampleStatus { get; set; }
        public IEnumerable<string> SampleIds { get; set; }
    }
}
