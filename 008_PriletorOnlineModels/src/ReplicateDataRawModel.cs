/*
 * Mirrors the identifying and audit fields of ReplicateDataModel, but keeps Configuration as a
 * plain string and has no IsNew or IsResultDifferentFromAnalysis flags.
 */
using System;

namespace Priletor.Online.Models
{
    public class ReplicateDataRawModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public long Hsec { get; set; }

        public string Configuration { get; set; }
    }
}
