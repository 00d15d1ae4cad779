/*
 * Binds the generic analysis total model to the sample details result and spec types. It adds
 * special fields, replicate settings, attachments and files to save, invoicing and reporting
 * flags, the replicate audit trail configuration and the analyte specifications.
 */
using System.Collections.Generic;
using Priletor.Online.DataAccess.Entities.Helpers;
using Priletor.Online.Enums;
using Priletor.Online.Models.AnalyteModels;
using Priletor.Online.Models.Interfaces;

namespace Priletor.Online.Models
{
    public class SampleDetailsAnalysisModel :
        TotalAnalysisModel<SampleDetailsResultModel, SampleDetailsSpecModel>, IAnalysisModel, IAnalysis
    {
        public IEnumerable<SpecFieldModel> SpecialFields { get; set; }

        /// <summary>
        /// The count and calculation method sit beside MethodAppliedOnReplicates, which uses the
        /// same ReplicateSelection type as ReplicateOutputModel.
        /// </summary>
        public int ReplicatesNumber { get; set; }

        public string ReplicatesCalculationMethod { get; set; }

        public ReplicateSelection MethodAppliedOnReplicates { get; set; }

        public IEnumerable<EditAttachmentModel> AttachmentsAdded { get; set; }

        public List<FileDataModel> FilesToSave { get; set; }

        public bool Invoicable { get; set; }

        public bool Reportable { get; set; }

        public AuditTrailFullObjectConfigurationModel AuditTrailConfigurationForReplicate { get; set; }

        public IEnumerable<AnalyteSpecificationModel> AnalyteSpecifications { get; set; }
    }

}
