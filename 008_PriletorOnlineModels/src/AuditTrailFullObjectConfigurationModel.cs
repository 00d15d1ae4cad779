/*
 * Turns audit trail settings into summary flags, where an unset per-object choice counts as true.
 */
namespace Priletor.Online.Models
{
    public class AuditTrailFullObjectConfigurationModel
    {
        /// <summary>
        /// True only when Required is true or null and RequiredGlobal is on; for example, Required
        /// null with RequiredGlobal false gives false.
        /// </summary>
        public bool RequiredSummary => (Required ?? true) && RequiredGlobal;

        public bool RequiredForNewSummary => RequiredForNew ?? true;

        public bool ReasonRequiredSummary => AllowCustomReason || AllowPreviousReason;

        public bool RequiredGlobal { get; set; }
        public bool AllowCustomReason { get; set; }
        public bool AllowPreviousReason { get; set; }
        public bool SaveCustomReason { get; set; }
        public bool? Required { get; set; }
        public bool? RequiredForNew { get; set; }
    }
}
