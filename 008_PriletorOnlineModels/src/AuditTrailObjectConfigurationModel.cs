/*
 * Says whether a custom or a previous reason is allowed, and lists the previous reasons.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models
{
    public class AuditTrailObjectConfigurationModel
    {
        public bool AllowCustomReason { get; set; }
        public bool AllowPreviousReason { get; set; }
        public IEnumerable<AuditTrailReasonModel> PreviousReasons { get; set; }
    }
}
