/*
 * Holds the view models for reading, editing and updating samples. SampleSyncModel nests analyses,
 * which nest results, and each level keeps its columns in a string-keyed dictionary beside typed
 * spec fields. The constructors start every collection empty rather than null. SyncModel closes
 * the generic TotalModel tree for sample edits and reads its errors through from the samples.
 * UpdateSampleStatusModel wraps six status properties in setters that raise ModelChanged only when
 * a value actually differs, so a listener can track pending changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Represent validation model for sample. It's used only to decide whether particular sample was changed or not
    /// </summary>
    public class SampleChangedModel
    {
        public string SampNo { get; set; }

        public bool IsChanged { get; set; }
    }

    /// <summary>
    /// Represent class that contains simple flags which point that savev sample meets some conditions
    /// </summary>
    public class SampleStatusVerificationModel
    {
        public bool ExistsPendingAnalyses { get; set; }

        public bool ExistsViolationResults { get; set; }

        public bool ExistsNotValidatedAnalyses { get; set; }
    }


    /// <summary>
    /// Represent view model of sample used in sample data synchroniztion
    /// </summary>
    public class SampleSyncModel
    {
        /// <summary>
        /// Starting with an empty dictionary and empty arrays lets callers add fields or enumerate
        /// analyses without null checks. A setter can still replace any of them with null
        /// afterwards.
        /// </summary>
        public SampleSyncModel()
        {
            SampleFields = new Dictionary<string, object>();
            UserFields = new SampleUserFieldModel[] {};
            SpecFields = new SpecFieldModel[] {};
            Analyses = new AnalysisSyncModel[] {};
        }

        /// <summary>
        /// Express sample's editable state. It depends on BatchNo and modification's state.
        /// </summary>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Nullable, while the created-on and order fields beside it are not. When nothing sets
        /// them they stay at DateTime.MinValue and 0, so check CollectionGroupId before trusting
        /// them.
        /// </summary>
        public long? CollectionGroupId { get; set; }

        public DateTime CollectionGroupSampleCreatedOn { get; set; }

        public int CollectionGroupSampleSampOrder { get; set; }

        public int? CollectionGroupOwnerId { get; set; }

        /// <summary>
        /// Collection of sample's fields
        /// </summary>
        public IDictionary<string, object> SampleFields { get; set; }

        /// <summary>
        /// Collection of sample's user defined fields (SampleLoginConfig)
        /// </summary>
        public IEnumerable<SampleUserFieldModel> UserFields { get; set; }

        /// <summary>
        /// Collection of saple's specialinfo fields
        /// </summary>
        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        public IEnumerable<AnalysisSyncModel> Analyses { get; set; }
    }

    public class AnalysisSyncModel
    {
        /// <summary>
        /// Starts collections empty rather than null, as SampleSyncModel does. The arrays have a
        /// fixed length, so adding items means assigning a new sequence.
        /// </summary>
        public AnalysisSyncModel()
        {
            AnalysisFields = new Dictionary<string, object>();
            SpecFields = new SpecFieldModel[] { };
            Results = new ResultSyncModel[] { };
        }

        /// <summary>
        /// Express sample's editable state. It depends on BatchNo and modification's state.
        /// </summary>
        public bool IsReadonly { get; set; }

        public IDictionary<string, object> AnalysisFields { get; set; }

        /// <summary>
        /// Collection of analysis ' specfields
        /// </summary>
        public IEnumerable<SpecFieldModel> SpecFields { get; set; }

        public IEnumerable<ResultSyncModel> Results { get; set; }
    }
 
    public class ResultSyncModel
    {
        public ResultSyncModel()
        {
            ResultFields = new Dictionary<string, object>();
        }

        /// <summary>
        /// The four limits and the target are plain text; nothing here parses them or checks their
        /// order against each other.
        /// </summary>
        public string LowerSpecification { get; set; }

        public string LowerWarning { get; set; }

        public string UpperSpecification { get; set; }

        public string UpperWarning { get; set; }

        public string Target { get; set; }

        public bool IsResult { get; set; }

        public IDictionary<string, object> ResultFields { get; set; }
    }

    /// <summary>
    /// Represent view model used in sample data edit
    /// </summary>
    public class SyncModel : TotalModel<SyncSampleModel, SyncAnalysisModel, SyncResultModel, SyncSpecModel>
    {
        /// <summary>
        /// Uses the same read-through as the login model: every sample's errors are flattened on
        /// each read, and Samples must be non-null.
        /// </summary>
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);
    }

    public class SyncSampleModel : TotalSampleModel<SyncAnalysisModel, SyncResultModel, SyncSpecModel>
    {
    }

    public class SyncAnalysisModel : TotalAnalysisModel<SyncResultModel, SyncSpecModel> { }

    public class SyncResultModel : TotalResultModel<SyncSpecModel> { }

    public class SyncSpecModel : TotalSpecModel { }

    public class SampleUserFieldModel
    {
        public string Id { get; set; }

        public object Value { get; set; }

        public int? DataLength { get; set; }

        public string Type { get; set; }

        public bool IsNullable { get; set; }

        public DisplayMode DisplayMode { get; set; }
    }

    /// <summary>
    /// Client model for sample dates validation.
    /// </summary>
    public class SampleDatesValidationModel
    {
        /// <summary>
        /// Only Modified is required; the collected, submitted and due dates may be null.
        /// </summary>
        public DateTime? Collected { get; set; }

        public DateTime? Submitted { get; set; }

        public DateTime Modified { get; set; }

        public DateTime? DueDate { get; set; }
    }

    /// <summary>
    /// Each of the six tracked setters compares the old and new value, stores the new one first,
    /// and only then invokes ModelChanged, so a handler reading the property sees the updated
    /// value. Setting an equal value raises nothing: CurrentState going from "A" to "A" is silent,
    /// while "A" to "B" fires once. String comparison is ordinal and case-sensitive, so "a" to "A"
    /// fires. For the nullable dates and number, null to null is silent and null to a value fires.
    /// SampNo raises no notification.
    /// </summary>
    public class UpdateSampleStatusModel
    {
        /// <summary>
        /// A public delegate field: += adds a listener, while plain assignment replaces every
        /// earlier one. When it is null there is no listener and the setters skip the call.
        /// </summary>
        public Action ModelChanged;

        private string currentState;

        public string SampNo { get; set; }

        public string CurrentState
        {
            get { return currentState; }

            set
            {
                if (currentState != value)
                {
                    currentState = value;
                    ModelChanged?.Invoke();
                }
            }
        }

        private string validator;

        public string Validator
        {
            get { return validator; }

            set
            {
                if (validator != value)
                {
                    validator = value;
                    ModelChanged?.Invoke();
                }
            }
        }

        private DateTime? validationDate;

        public DateTime? ValidationDate
        {
            get { return validationDate; }
            set
            {
                if (validationDate != value)
                {
                    validationDate = value;
                    ModelChanged?.Invoke();
                }
            }
        }

        private DateTime? reportDate;

        public DateTime? ReportDate
        {
            get { return reportDate; }

            set
            {
                if (reportDate != value)
                {
                    reportDate = value;
                    ModelChanged?.Invoke();
                }
            }
        }

        private DateTime? invoiceDate;

        public DateTime? InvoiceDate
        {
            get { return invoiceDate; }

            set
            {
                if (invoiceDate != value)
                {
                    invoiceDate = value;
                    ModelChanged?.Invoke();
                }
            }
        }

        private int? invoiceNumber;

        public int? InvoiceNumber
        {
            get { return invoiceNumber; }

            set
            {
                if (invoiceNumber != value)
                {
                    invoiceNumber = value;
                    ModelChanged?.Invoke();
                }
            }
        }
    }
}
