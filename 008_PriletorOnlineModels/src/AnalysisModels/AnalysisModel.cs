/*
 * Full view of one analysis on a sample: identity and price, results, status and validation,
 * instrument and analyst assignment with due dates, the analyst and validating user, narrative
 * data, default entry settings, pick lists, special fields, calculation, and per-analysis
 * permissions and access rights. Every member is a settable property with no logic, so any
 * reference member may be null and value members hold their defaults until set.
 */
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string RltSource { get; set; }
        public float Price { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public IEnumerable<ResultModel> Results { get; set; }
        /// <summary>
        /// Status is a short code; this model holds it without interpreting any value.
        /// </summary>
        public short Status { get; set; }

        public bool Validated { get; set; }
        public DateTime? Modified { get; set; }

        public string AssignInst { get; set; }
        public string AssignAnl { get; set; }
        /// <summary>
        /// Both due dates are nullable, so either may be absent independently of the other.
        /// </summary>
        public DateTime? ADueDate { get; set; }
        public DateTime? RADueDate { get; set; }

        public string ARef { get; set; }
        public UserModel Analyst { get; set; }
        public UserModel AValUser { get; set; }

        public string SampleId { get; set; }
        public string LogBatch { get; set; }
        public string LocationCode { get; set; }
        public string LocationDescription { get; set; }
        public string Comment { get; set; }
        public bool NarrativeIsResult { get; set; }
        public string NarrativeText { get; set; }
        public DateTime? NarrativeModDate { get; set; }
        public string NarrativeChecksum { get; set; }

        public bool RepAll { get; set; }
        public bool AddComps { get; set; }
        public string DefaultMdl { get; set; }
        public string DefaultUnit { get; set; }
        public string DefaultMethod { get; set; }
        public bool AllowRawResultManualEntry { get; set; }
        public bool FreeInputResult { get; set; }
        public bool FreeInputSecondary { get; set; }
        public bool FreeInputQualifier { get; set; }

        public bool HasReplicates { get; set; }
        public AnalysisOperationsPermissionsModel OperationsPermissions { get; set; }
        public EntityAccessRightsModel AccessRights { get; set; }

        /// <summary>
        /// One pick list each for the result, secondary and qualifier inputs, matching the three
        /// FreeInput flags above.
        /// </summary>
        public IEnumerable<PickListItemModel> PickListResult { get; set; }
        public IEnumerable<PickListItemModel> PickListSecondary { get; set; }
        public IEnumerable<PickListItemModel> PickListQualifier { get; set; }


        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        public CalculationModel Calculation { get; set; } 
        public bool IsLogBatchExists { get; set; }
        public DateTime? AValDate { get; set; }
        public DateTime? PrepDate { get; set; }
        public string Instrument { get; set; }
        /// <summary>
        /// Declared as a sequence here, while AnalysisWithResultsModel carries ContId as a
        /// List&lt;string&gt;.
        /// </summary>
        public IEnumerable<string> ContId { get; set; }
    }
}
