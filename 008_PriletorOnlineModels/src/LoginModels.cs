/*
 * Shapes the payload for logging in new samples. LoginModel specializes the generic TotalModel
 * tree, so each sample carries login analyses, and those carry login results and specs. It adds
 * the collection group, template name and batch to create. LoginLogBatchCreateModel extends the
 * batch-creation model with files to save and can be seeded from a plain batch model. Validation
 * errors are not stored on LoginModel itself but read through from its samples. The result and
 * spec classes add nothing and exist to close the generic type parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.CollectionGroups;
using Priletor.Online.Models.Interfaces;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.SettingModels;

namespace Priletor.Online.Models
{
    /// <summary>
    /// Class for grouping Batches and Samples to use on Login method in Model Controller.
    /// </summary>
    public class LoginModel : TotalModel<LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
        public CollectionGroupCreateModel CollectionGroup { get; set; }

        public string TemplateName { get; set; }

        public LoginLogBatchCreateModel LogBatchToCreateModel { get; set; }

        /// <summary>
        /// Flattens every sample's Errors into one lazy sequence that is recomputed on each read.
        /// Samples must be non-null when this is enumerated, and a sample with no errors adds
        /// nothing.
        /// </summary>
        public override IEnumerable<EntityValidationModel> Errors => Samples.SelectMany(s => s.Errors);

        public bool PromptsReduced { get; set; }
    }

    public class LoginLogBatchCreateModel : BatchesModels.LogBatchCreateModel
    {
        /// <summary>
        /// Files held for saving at batch level, separate from the per-sample and per-analysis
        /// FilesToSave lists further down.
        /// </summary>
        public List<FileDataModel> FilesToSave { get; set; }

        /// <summary>
        /// Needed because declaring the copying constructor below removes the implicit
        /// parameterless one; every property stays at its default.
        /// </summary>
        public LoginLogBatchCreateModel()
        {
        }

        /// <summary>
        /// Seeds the batch fields from basicModel by plain assignment of the eleven properties
        /// listed below. A null basicModel returns early and yields the same empty object as the
        /// parameterless constructor. FilesToSave is never taken from basicModel, and a property
        /// later added to the base type is not carried over unless it is added to this list.
        /// </summary>
        public LoginLogBatchCreateModel(BatchesModels.LogBatchCreateModel basicModel)
        {
            if (basicModel == null)
            {
                return;
            }

            AttachmentsDiff = basicModel.AttachmentsDiff;
            CommentsChanged = basicModel.CommentsChanged;
            CurrentState = basicModel.CurrentState;
            GroupId = basicModel.GroupId;
            GrpType = basicModel.GrpType;
            MailList = basicModel.MailList;
            ModDate = basicModel.ModDate;
            Name = basicModel.Name;
            Parameters = basicModel.Parameters;
            SpecFields = basicModel.SpecFields;
            SpecialInfoBlocsAdded = basicModel.SpecialInfoBlocsAdded;
        }
    }

    /// <summary>
    /// Represent a view model in samples test table for login sample
    /// </summary>
    public class LoginSampleModel : TotalSampleModel<LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
        public string NewSampleId { get; set; }

        public IEnumerable<SpecFieldModel> SpecialFields { get; set; }

        public List<FileDataModel> FilesToSave { get; set; }

        public IEnumerable<MailModel> MaillistRef { get; set; }

        public IEnumerable<EditAttachmentModel> AttachmentsAdded { get; set; }

        public string Department { get; set; }

        public string InitialStatus { get; set; }

        public SampleLoginConfigTemplateModel Template { get; set; }

        public IEnumerable<SpecifiedPickListModel> TemplatePickLists { get; set; }

        public PsSheduleCreateOptionsModel PsSheduleCreateOptions { get; set; }

        public IEnumerable<Dictionary<string, object>> NamedMailList { get; set; }

        public bool SkipDefaultAnalyses { get; set; }
    }

    /// <summary>
    /// Represent single analysis view model in test table for login sample
    /// </summary>
    public class LoginAnalysisModel : TotalAnalysisModel<LoginResultModel, LoginSpecModel>, IAnalysisModel, IAnalysis
    {
        public IEnumerable<SpecFieldModel> SpecialFields { get; set; }

        public int ReplicatesNumber { get; set; }

        public string ReplicatesCalculationMethod { get; set; }

        public Priletor.Online.Enums.ReplicateSelection MethodAppliedOnReplicates { get; set; }

        public IEnumerable<EditAttachmentModel> AttachmentsAdded { get; set; }

        public List<FileDataModel> FilesToSave { get; set; }

        public bool Invoicable { get; set; }

        public bool Reportable { get; set; }

        public AuditTrailFullObjectConfigurationModel AuditTrailConfigurationForReplicate { get; set; }

        public IEnumerable<AnalyteSpecificationModel> AnalyteSpecifications { get; set; }
    }

    /// <summary>
    /// Represent a single sample's result view model in test table for login sample
    /// </summary>
    public class LoginResultModel : TotalResultModel<LoginSpecModel>
    {
    }

    /// <summary>
    /// Represent a single sample's specification view model in test table for login sample
    /// </summary>
    public class LoginSpecModel : TotalSpecModel
    {
    }
}
