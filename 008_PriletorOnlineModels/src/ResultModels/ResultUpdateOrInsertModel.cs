/*
 * Describes a write to one result. The key fields, ResultChecksum and Hsec are plain values, while
 * each changeable column is wrapped in UpdateValueField<T>, so every column carries its own update
 * wrapper.
 */
using System;
using Priletor.Online.Models.Common;

namespace Priletor.Online.Models.ResultModels
{
    public class ResultUpdateOrInsertModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        /// <summary>
        /// A string here, as on ResultRemoveModel, while ResultKeyModel and ResultOriginModel use
        /// an int ReplNum.
        /// </summary>
        public string ReplicateNumber { get; set; }

        public string ResultChecksum { get; set; }

        public UpdateValueField<string> Result { get; set; }

        public long Hsec { get; set; }

        public UpdateValueField<DateTime> ResultModifiedDate { get; set; }

        public UpdateValueField<string> ResultModifiedUser { get; set; }

        public UpdateValueField<Priletor.Online.Enums.ResultViolationType> ViolationType { get; set; }

        public UpdateValueField<string> ViolationValue { get; set; }

        public UpdateValueField<DateTime> ViolationDate { get; set; }

        public UpdateValueField<string> ViolationUser { get; set; }

        public UpdateValueField<DateTime> StartDate { get; set; }

        public UpdateValueField<string> MDL { get; set; }

        public UpdateValueField<float> DilutionFactor { get; set; }

        public UpdateValueField<string> Analyst { get; set; }
    }
}
