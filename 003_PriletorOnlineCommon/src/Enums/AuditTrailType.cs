/*
 * Kinds of audit trail entry, numbered 0 to 11 in declaration order. Every Title equals its member
 * name, so renaming a member without also changing its Title makes the two differ.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AuditTrailType
    {
        [Title("Attended")]
        Attended,
        [Title("Interactive")]
        Interactive,
        [Title("Silent")]
        Silent,
        [Title("AuditTrail")]
        AuditTrail,
        [Title("Added")]
        Added,
        [Title("Changed")]
        Changed,
        [Title("Modified")]
        Modified,
        [Title("Deleted")]
        Deleted,
        [Title("Create")]
        Create,
        [Title("ActualAction")]
        ActualAction,
        [Title("SilentAction")]
        SilentAction,
        [Title("EntityEdited")]
        EntityEdited
    }
}
