/*
 * Full editable analysis contract built on IAnalysis, so implementers must also supply
 * AnalysisCode and AnalyteSpecifications; it adds replicate settings, attachments, flags,
 * free-form fields and access data.
 */
using System.Collections.Generic;
using Priletor.Online.Enums;

namespace Priletor.Online.Models.Interfaces
{
    public interface IAnalysisModel : IAnalysis
    {
        IEnumerable<SpecFieldModel> SpecialFields { get; set; }
        int ReplicatesNumber { get; set; }
        string ReplicatesCalculationMethod { get; set; }
        ReplicateSelection MethodAppliedOnReplicates { get; set; }
        IEnumerable<EditAttachmentModel> AttachmentsAdded { get; set; }
        /// <summary>
        /// This is a List rather than an IEnumerable, so callers can add files to it in place.
        /// </summary>
        List<FileDataModel> FilesToSave { get; set; }
        bool Invoicable { get; set; }
        bool Reportable { get; set; }
        bool IsAnalystCorrect { get; set; }
        bool IsInstrumentCorrect { get; set; }
        bool IsMethodRefCorrect { get; set; }
        string Analyte { get; set; }
        IDictionary<string, object> AnalysisFields { get; set; }
        IEnumerable<string> DeletedResults { get; set; }
        AnalysisSyncModel Origin { get; set; }
        EntityAccessRightsModel AccessRights { get; set; }
        SamplesAnalysesPermissionsModel AccessRightsAndPermissions { get; set; }

        bool IsNewSample { get; set; }
        string SampleId { get; set; }
        /// <summary>
        /// Get-only, and spelled with its full namespace, so it names the Common.Enums type
        /// whatever the using directives bring in.
        /// </summary>
        Priletor.Online.Common.Enums.AnalysisType AnalysisType { get; }
    }
}
