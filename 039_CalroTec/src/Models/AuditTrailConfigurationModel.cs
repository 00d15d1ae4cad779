/*
 * Holds audit-trail reason settings and derives two summary flags from them.
 */
namespace CalroTec.Models
{
    public class AuditTrailConfigurationModel
    {
        /// <summary>
        /// Unset Required and RequiredForNew count as true; with RequiredGlobal true and
        /// RequiredForNew false, a new entity gives false and an existing one true.
        /// </summary>
        public bool RequiredSummary =>
            (Required ?? true) && RequiredGlobal && ((RequiredForNew ?? true) || !IsNewEntity);

        public bool AllowReasonSummary => AllowCustomReason || AllowPreviousReason;
        public bool RequiredGlobal { get; set; }
        public bool AllowCustomReason { get; set; }
        public bool AllowPreviousReason { get; set; }
        public bool SaveCustomReason { get; set; }
        public bool? Required { get; set; }
        public bool? RequiredForNew { get; set; }
        public bool IsNewEntity { get; set; }
    }
}
