using System.Collections.Generic;
using System.Linq;
using CalroTec.Models;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Save payload shared by login, edit, result entry, details and sync: the samples with their
    /// analyses, results and specifications, plus the audit trail reason for the whole save.
    /// </summary>
    public class TotalModel<TSmp, TAnl, TRes, TSpec>
        where TSmp : TotalSampleModel<TAnl, TRes, TSpec>
        where TAnl : TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        public IEnumerable<TSmp> Samples { get; set; }

        /// <summary>
        /// When true, one invalid sample stops the whole save.
        /// </summary>
        public bool? AllOrNothing { get; set; }

        public AuditTrailReasonModel Reason { get; set; }

        /// <summary>
        /// Lets the save overwrite a sample that another user changed since it was loaded.
        /// </summary>
        public bool? ForceUpdate { get; set; }

        /// <summary>
        /// Each save model overrides the getter to gather the errors of its samples.
        /// </summary>
        public virtual IEnumerable<EntityValidationModel> Errors { get; set; }
    }

    /// <summary>
    /// One sample of a save. The client sends the changed fields and IsNew; the enrich manager
    /// fills the stored copy (Origin), access rights, specifications and lookups before
    /// validation.
    /// </summary>
    public class TotalSampleModel<TAnl, TRes, TSpec>
    {
        public string SampleId { get; set; }

        public bool IsNew { get; set; }

        public string LocationCode { get; set; }

        public long? CollectionGroupId { get; set; }

        public string LogBatchGroupId { get; set; }

        public string NotCollectedReason { get; set; }

        public IDictionary<string, object> SampleFields { get; set; } = new Dictionary<string, object>();

        public IDictionary<string, object> UserFields { get; set; }

        public IDictionary<string, string> SpecialFields { get; set; }

        public IEnumerable<TAnl> Analyses { get; set; } = new List<TAnl>();

        public List<EntityValidationModel> Errors { get; set; } = new List<EntityValidationModel>();

        /// <summary>
        /// A sample passes verification while no error is attached to it; only such samples are
        /// written and handed to the workflow.
        /// </summary>
        public bool PassedVerification => !Errors.Any();

        public bool IsCalculated { get; set; }

        public bool SkipCheckRoles { get; set; }

        public SampleSyncModel Origin { get; set; }

        public IEnumerable<SamplesAnalysesPermissionsModel> AccessRightsAndPermissions { get; set; }

        public IAuditTrailConfigurationModel AuditTrailConfigurationModel { get; set; }

        public DueDateOptionModel DueDateOptionModel { get; set; }

        public IEnumerable<CollectionGroupModel> PublicCollectionGroups { get; set; }

        public IEnumerable<CollectionGroupModel> OwnCollectionGroups { get; set; }

        public IEnumerable<FieldModel> UserFieldDescriptions { get; set; }

        public DesktopAliasesModel DesktopAliases { get; set; }

        public IEnumerable<TSpec> Specifications { get; set; } = new List<TSpec>();

        /// <summary>
        /// Sample-type specifications written for the new analytes when SaveSampleSpecs is on.
        /// </summary>
        public List<TotalSpecModel> DefaultSpecifications { get; set; } = new List<TotalSpecModel>();
    }

    public class TotalAnalysisModel<TRes, TSpec>
        where TRes : TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public AnalysisType AnalysisType => AnalysisCode.ToAnalysisType();

        public IDictionary<string, object> AnalysisFields { get; set; } = new Dictionary<string, object>();

        public IDictionary<string, string> SpecialFields { get; set; }

        public List<TRes> Results { get; set; } = new List<TRes>();

        public IEnumerable<string> DeletedResults { get; set; } = new List<string>();

        public IEnumerable<TSpec> Specifications { get; set; } = new List<TSpec>();

        public bool IsNewSample { get; set; }

        /// <summary>
        /// The stored copy of the analysis; an analysis without one is not in the database yet.
        /// </summary>
        public AnalysisSyncModel Origin { get; set; }

        public bool IsNew => Origin == null;

        public SamplesAnalysesPermissionsModel AccessRightsAndPermissions { get; set; }

        public EntityAccessRightsModel AccessRights { get; set; }

        /// <summary>
        /// The checks are run only for the values that need them, so they hold until one fails.
        /// </summary>
        public bool IsMethodRefCorrect { get; set; } = true;

        public bool IsAnalystCorrect { get; set; } = true;

        public bool IsInstrumentCorrect { get; set; } = true;
    }

    public class TotalResultModel<TSpec>
        where TSpec : TotalSpecModel
    {
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public IDictionary<string, object> ResultFields { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The stored copy of the result; a result without one is inserted.
        /// </summary>
        public ResultSyncModel Origin { get; set; }

        public TSpec Specification { get; set; }

        public bool AutomaticallyAddedFromDefault { get; set; }

        public bool IsMethodRefCorrect { get; set; } = true;

        public SpecifiedPickListModel ResultPickList { get; set; }

        public SpecifiedPickListModel SecondaryResultPickList { get; set; }

        public SpecifiedPickListModel QualifierPickList { get; set; }
    }

    /// <summary>
    /// Specification limits of one analyte of a sample, with the analysis list defaults that new
    /// results take.
    /// </summary>
    public class TotalSpecModel : ResultSpecificationModel
    {
        public TotalSpecModel()
        {
        }

        public TotalSpecModel(ResultSpecificationModel specification)
        {
            LowerSpecification = specification.LowerSpecification;
            LowerWarning = specification.LowerWarning;
            Target = specification.Target;
            UpperWarning = specification.UpperWarning;
            UpperSpecification = specification.UpperSpecification;
        }

        /// <summary>
        /// True for the keys asked for, false for the other analytes of the same analysis.
        /// </summary>
        public bool FromUser { get; set; }

        /// <summary>
        /// True when the analyte is defined for the analysis.
        /// </summary>
        public bool FromSpec { get; set; }

        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public string ResultPart { get; set; }

        public int ReplNum { get; set; }

        public string LocationCode { get; set; }

        public string SIForm { get; set; }

        public string Mdl { get; set; }

        public string Pql { get; set; }

        public string Unit { get; set; }

        public string Method { get; set; }
    }
}
