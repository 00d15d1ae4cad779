/*
 * Base filter for workload queue queries, extended by the sample and analysis filters, combining
 * NullFilterable string fields, optional enums, an Acode list and a context dictionary.
 */
using System.Collections.Generic;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.WorkloadQueueModels
{
    public class WorkloadQueueFilter
    {
        public NullFilterable<string> GroupField { get; set; }
        public SortOrder? GroupOrder { get; set; }
        public NullFilterable<string> SampleDepartment { get; set; }
        public DueStatusEnum? DueStatus { get; set; }
        public IEnumerable<string> Acode { get; set; }
        public NullFilterable<string> AnalysisDepartment { get; set; }
        public NullFilterable<string> AssignedInstrument { get; set; }
        public NullFilterable<string> AssignedAnalyst { get; set; }
        /// <summary>
        /// Initialized empty, so it can be read or added to without a null check unless a caller
        /// assigns null.
        /// </summary>
        public IDictionary<string, object> ContextFilter { get; set; } = new Dictionary<string, object>();
    }
}
