/*
 * Merges the sample permission flags, the analysis permission and analyst flags, due date options
 * and audit trail settings for one sample and analysis pair into one flat record. It carries every
 * field of SamplePermissionsModel and AnalysisPermissionsModel, plus a location code. It
 * implements four interfaces, so one instance can be passed wherever any of them is expected.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models
{
    public class SamplesAnalysesPermissionsModel : ISamplePermissionsModel, IAnalysisPermissionsModel, IDueDateOptionModel, IAuditTrailConfigurationModel
    {
        public string SampleId { get; set; }
        public string AnalysisCode { get; set; }
        public string LocationCode { get; set; }
        public bool RoleSampleEnter { get; set; }
        public bool RoleSampleRead { get; set; }
        public bool RoleSampleEdit { get; set; }
        public bool RoleAnalysisRead { get; set; }
        public bool RoleAnalysisEdit { get; set; }
        public bool RoleAnalysisEnter { get; set; }
        public bool SampleExists { get; set; }
        public bool SampleOwnershipActive { get; set; }
        public bool SampleOwnershipPessimistic { get; set; }
        public bool UserIsSuperOwner { get; set; }
        public bool UserIsSampleOwner { get; set; }
        public bool UserIsSampleReadOwner { get; set; }
        public bool UserIsSampleOptimisticOwner { get; set; }
        public string AnalysisName { get; set; }
        public bool AnalysisExists { get; set; }
        public bool AnalysisStatusIsZero { get; set; }
        public bool AnalysisOwnershipActive { get; set; }
        public bool AnalysisOwnershipPessimistic { get; set; }
        public bool UserIsAnalysisOwner { get; set; }
        public bool UserIsAnalysisReadOwner { get; set; }
        public bool UserIsAnalysisOptimisticOwner { get; set; }
        public bool AnalystByTestIsActive { get; set; }
        public bool AnalystByMethodIsActive { get; set; }
        public bool UserIsAnalystByTest { get; set; }
        public bool UserIsAnalystByMethod { get; set; }
        public bool UserIsAnalystByStatus { get; set; }
        public bool UserIsAnalystByMethodPessimistic { get; set; }
        /// <summary>
        /// RepAll, AddComps and AllowRawResultManualEntry have no counterpart in either narrower
        /// permission model.
        /// </summary>
        public bool RepAll { get; set; }
        public bool AddComps { get; set; }
        public bool AllowRawResultManualEntry { get; set; }
        public DueDateOption? DueDateOption { get; set; }
        /// <summary>
        /// Hold periods are nullable minute counts, so null stays distinct from zero.
        /// </summary>
        public int? ContractualHoldMinutes { get; set; }
        public int? RegulatoryHoldMinutes { get; set; }
        /// <summary>
        /// These four settings match the flags of AuditTrailFullObjectConfigurationModel, where
        /// RequiredGlobal must be on for any Required summary to be true.
        /// </summary>
        public bool RequiredGlobal { get; set; }
        public bool AllowCustomReason { get; set; }
        public bool AllowPreviousReason { get; set; }
        public bool SaveCustomReason { get; set; }
        /// <summary>
        /// Nullable per-object pairs for samples, analyses and labobjobject entries. Mapped into
        /// AuditTrailFullObjectConfigurationModel, a null would read as true there.
        /// </summary>
        public bool? RequiredSampleAuditTrail { get; set; }
        public bool? RequiredAuditTrailForNewSample { get; set; }
        public bool? RequiredAnalysisAuditTrail { get; set; }
        public bool? RequiredAuditTrailForNewAnalysis { get; set; }
        public bool? RequiredLabobjobjectAuditTrail { get; set; }
        public bool? RequiredAuditTrailForNewLabobjobject { get; set; }
    }
}
