/*
 * Sortable audit trail columns, each tagged with two Title strings; only ChangeDateTime has a
 * first string, Modified, that differs from its second.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum AuditTrailSortFields
    {
        [Title("ChangedItem", "ChangedItem")]
        ChangedItem,

        [Title("OldValue", "OldValue")]
        OldValue,

        [Title("NewValue", "NewValue")]
        NewValue,

        [Title("Modified", "ChangeDateTime")]
        ChangeDateTime,

        [Title("Reason", "Reason")]
        Reason,

        [Title("ChangedBy", "ChangedBy")]
        ChangedBy
    }
}
