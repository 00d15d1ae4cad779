/*
 * Carries paging values (Limit, Offset), text criteria on object, item, values, reason and user,
 * optional modification date bounds and a SkipSilent flag for an audit trail query.
 */
using System;

namespace Priletor.Online.Models
{
    public class AuditTrailParams
    {
        public int Limit { get; set; }

        public int Offset { get; set; }

        public string ObjectType { get; set; }

        public string ObjectId { get; set; }

        public string ChangedItem { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }

        public DateTime? DateModifiedFrom { get; set; }

        public DateTime? DateModifiedTo { get; set; }

        public string Reason { get; set; }

        public string UserName { get; set; }

        public bool SkipSilent { get; set; }
    }
}
