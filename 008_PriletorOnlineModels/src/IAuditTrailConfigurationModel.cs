/*
 * Holds four global audit trail flags, plus a pair of flags for each entity kind.
 */
namespace Priletor.Online.Models
{
    public interface IAuditTrailConfigurationModel
    {
        bool RequiredGlobal { get; set; }
        bool AllowCustomReason { get; set; }
        bool AllowPreviousReason { get; set; }
        bool SaveCustomReason { get; set; }
        /// <summary>
        /// These six are nullable, so an unset value stays distinct from false.
        /// </summary>
        bool? RequiredSampleAuditTrail { get; set; }
        bool? RequiredAuditTrailForNewSample { get; set; }
        bool? RequiredAnalysisAuditTrail { get; set; }
        bool? RequiredAuditTrailForNewAnalysis { get; set; }
        bool? RequiredLabobjobjectAuditTrail { get; set; }
        bool? RequiredAuditTrailForNewLabobjobject { get; set; }
    }
}
