/*
 * Request for one named operation on an analysis of a sample, with an audit reason, an origin
 * modified timestamp and an optional force flag.
 */
using System;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisOperationModel
    {
        public string SampleId { get; set; }
        public string AnalysisId { get; set; }
        public string Operation { get; set; }
        public AuditTrailReasonModel Reason { get; set; }
        public DateTime? OriginModified { get; set; }
        public bool? ForceUpdate { get; set; }
    }
}
