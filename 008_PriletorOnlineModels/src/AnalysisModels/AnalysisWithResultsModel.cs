/*
 * Flat row combining one analysis with one result: analysis fields, analyst details spread into
 * separate strings, sample, comment and narrative data, and result fields with specification
 * limits and violation details. Objects that AnalysisModel nests, such as Analyst, AValUser and
 * Results, appear here as prefixed flat columns instead. Total is an integer carried on each row
 * alongside the data.
 */
using Priletor.Online.Enums;
using System;
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisWithResultsModel
    {
        public int Total { get; set; }
        // Analysis info
        public string Code { get; set; }
        public string Name { get; set; }
        public string RltSource { get; set; }
        public float Price { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public short Status { get; set; }

        public bool Validated { get; set; }
        public DateTime? Modified { get; set; }

        public bool IsLogBatchExists { get; set; }

        /// <summary>
        /// Analyst flattened into initials, number, name, photo, link and state; AnalystNumber is a
        /// nullable int, so it can be absent like the strings.
        /// </summary>
        public string AnalystInitials { get; set; }
        public int? AnalystNumber { get; set; }
        public string AnalystName { get; set; }
        public string AnalystDefaultPhoto { get; set; }
        public string ImageLink { get; set; }
        public string CurrentState { get; set; }

        // Data for `Analysis` DTO
        public string AssignInst { get; set; }
        public string AssignAnl { get; set; }
        public DateTime? ADueDate { get; set; }

        public string ARef { get; set; }

        // Sample info
        public string Instrument { get; set; }
        public string SampleId { get; set; }
        public string LogBatch { get; set; }
        public string LocationCode { get; set; }
        public string LocationDescription { get; set; }


        // Comments stuff
        public string Comment { get; set; }
        public int CommentNumb { get; set; }

        // Narrative stuff
        public bool NarrativeIsResult { get; set; }
        public string NarrativeText { get; set; }
        public DateTime? AValDate { get; set; }
        public DateTime? PrepDate { get; set; }
        /// <summary>
        /// Validating user flattened the same way, mirroring the AValUser object in AnalysisModel.
        /// </summary>
        public string AValUserInitials { get; set; }
        public string AValUserUserPhoto { get; set; }
        public string AValUserImageLink { get; set; }
        public string AValUserCurrentState { get; set; }
        public string AValUserName { get; set; }

        public DateTime? NarrativeModDate { get; set; }
        public string NarrativeChecksum { get; set; }
        public bool RepAll { get; set; }
        public bool AddComps { get; set; }
        public string DefaultMdl { get; set; }
        public string DefaultUnit { get; set; }
        public string DefaultMethod { get; set; }

        public bool AllowRawResultManualEntry { get; set; }
        /// <summary>
        /// Sits with the analysis fields, while HasReplicates below belongs to the result block, so
        /// one row can carry both values.
        /// </summary>
        public bool AnalysisHasReplicates { get; set; }
        /// <summary>
        /// A concrete List&lt;string&gt; here, rather than the IEnumerable used for ContId in
        /// AnalysisModel.
        /// </summary>
        public List<string> ContId { get; set; }

        // Result stuff
        public bool IsResult { get; set; }
        public bool FromSpecification { get; set; }
        public bool HasReplicates { get; set; }
        public DateTime? RStartDate { get; set; }
        public DateTime? REndDate { get; set; }
        public string Result { get; set; }

        public string SecondaryResult { get; set; }
        public string Analyte { get; set; }
        /// <summary>
        /// Nullable enum, so a row can have no violation type; ViolationDate is nullable as well.
        /// </summary>
        public ResultViolationType? ViolationType { get; set; }
        public string ViolationValue { get; set; }
        public string ViolationUserName { get; set; }
        public string ViolationUserInitials { get; set; }
        public string ViolationUserPhoto { get; set; }
        public string ViolationUserImageLink { get; set; }
        public string ViolationUserCurrentState { get; set; }
        public DateTime? ViolationDate { get; set; }
        /// <summary>
        /// Non-nullable DateTime, unlike the other dates here, so a row that never sets it holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ResultModifiedDate { get; set; }
        public string ResultmodifiedUser { get; set; }
        public string ResultChecksum { get; set; }
        public string Mdl { get; set; }
        public string RawResult { get; set; }
        public string Qualifier { get; set; }
        /// <summary>
        /// Non-nullable float, so it is 0 when not set.
        /// </summary>
        public float DilutionFactor { get; set; }
        public string Pql { get; set; }
        public string Unit { get; set; }
        public string Method { get; set; }     
        /// <summary>
        /// Limits and target are strings, not numbers, so any numeric comparison against Result
        /// must parse them first.
        /// </summary>
        public string LowerSpecification { get; set; }
        public string LowerWarning { get; set; }
        public string Target { get; set; }
        public string UpperWarning { get; set; }
        public string UpperSpecification { get; set; }

        public bool FreeInputResult { get; set; }
        public bool FreeInputSecondary { get; set; }
        public bool FreeInputQualifier { get; set; }

        public string CasNumb { get; set; }
        /// <summary>
        /// Result analyst columns carry an R prefix, separate from the analysis analyst columns
        /// above.
        /// </summary>
        public string RAnalystInitials { get; set; }
        public int? RAnalystNumber { get; set; }
        public string RAnalystName { get; set; }
        public string RAnalystDefaultPhoto { get; set; }
        public string RImageLink { get; set; }
        public string RCurrentState { get; set; }
    }
}
