/*
 * Extends the workload queue filter with due-hour thresholds and a list of sample and Acode pairs.
 */
namespace Priletor.Online.Models
{
    using System.Collections.Generic;
    using WorkloadQueueModels;

    public class WorkloadQueueAnalysesFilter : WorkloadQueueFilter
    {
        /// <summary>
        /// Both thresholds are plain ints that default to 0.
        /// </summary>
        public int DueHours { get; set; }
        public int DueWarnHours { get; set; }
        public IEnumerable<AnalysisFilterBasicModel> AnalysisFilterBasicModels { get; set; }
    }

    public class AnalysisFilterBasicModel
    {
        public string SampNo { get; set; }
        public string Acode { get; set; }
    }
}
