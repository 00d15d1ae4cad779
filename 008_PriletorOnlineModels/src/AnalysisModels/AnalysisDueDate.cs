/*
 * Links a sample id and a code to a nullable due date.
 */
using System;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisDueDate
    {
        public string SampleId { get; set; }
        public string Code { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
