/*
 * Names one sample and analysis by their ids, with an optional OriginModified timestamp.
 */
using System;

namespace Priletor.Online.Models.AnalysisModels
{
    public class BulkAnalysesOperationItemModel
    {
        public string SampleId { get; set; }
        public string AnalysisId { get; set; }
        public DateTime? OriginModified { get; set; }
    }
}
