/*
 * Three plain result shapes. ResultBaseModel holds one stored result, ResultSpecificationModel
 * holds five limits from lower specification to upper specification, and
 * ResultSpecificationModelExtended adds analysis details and free-input flags. All limits are
 * strings, so any numeric comparison needs parsing first.
 */
using System;

namespace Priletor.Online.Models.ResultModels
{
    public class ResultBaseModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public DateTime? CollectedDate { get; set; }

        public string ResultOriginal { get; set; }

        public string SecResult { get; set; }

        public string Qualifier { get; set; }

        public string Analyst { get; set; }
    }

    public class ResultSpecificationModel
    {
        public string LowerSpecification { get; set; }

        public string LowerWarning { get; set; }

        public string Target { get; set; }

        public string UpperWarning { get; set; }

        public string UpperSpecification { get; set; }
    }

    /// <summary>
    /// Adds per-analysis metadata to the inherited limits, so one object carries both.
    /// </summary>
    public class ResultSpecificationModelExtended : ResultSpecificationModel
    {
        public string AnalysisCode { get; set; }

        public string AnalysisName { get; set; }

        public string Mdl { get; set; }

        public string Pql { get; set; }

        public string Unit { get; set; }

        public string MethodReference { get; set; }

        public bool FreeInputResult { get; set; }

        public bool FreeInputSecondaryResult { get; set; }

        public bool FreeInputQualifier { get; set; }

        public string SpecialInformationForm { get; set; }
    }
}
