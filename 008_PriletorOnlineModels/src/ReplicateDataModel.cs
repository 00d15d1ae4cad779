/*
 * Carries the replicate data of one sample, analysis code and analyte, with audit fields and Hsec.
 * Unlike ReplicateDataRawModel, it holds Configuration as a ReplicateInformationModel instead of a
 * string, and it adds the IsNew and IsResultDifferentFromAnalysis flags.
 */
using System;

namespace Priletor.Online.Models
{
    public class ReplicateDataModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public long Hsec { get; set; }

        public ReplicateInformationModel Configuration { get; set; }

        public bool IsNew { get; set; }

        public bool IsResultDifferentFromAnalysis { get; set; }
    }
}
