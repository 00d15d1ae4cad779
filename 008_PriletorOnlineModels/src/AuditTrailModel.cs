/*
 * Models audit trail entries in three layers. The values model holds the changed object and item,
 * the audit type, old and new values stored as text, number, date or long text, and the reason,
 * user, time, Hsec and checksum with its version. The raw model adds a key counter, extra
 * information and cloning. The display model adds the parsed item name, single old and new value
 * strings, user details and a Total count.
 */
using System;

namespace Priletor.Online.Models
{
    public class AuditTrailModel:AuditTrailRawModel
    {
        public AliasItemNameModel ChangedItemParsed { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string UserName { get; set; }

        public string DefaultPhoto { get; set; }
        public string ImageLink { get; set; }
        public string UserCurrentState { get; set; }

        public int Total { get; set; }
    }

    public class AuditTrailValuesModel
    {
        public string ObjectType { get; set; }

        public string ObjectId { get; set; }

        public string ChangedItem { get; set; }

        public string PropertyDataType { get; set; }

        public String AuditType { get; set; }

        public string OldValueText { get; set; }

        public string NewValueText { get; set; }

        public double? OldValueNumber { get; set; }

        public double? NewValueNumber { get; set; }

        public DateTime? OldValueDate { get; set; }

        public DateTime? NewValueDate { get; set; }

        public string OldLongText { get; set; }

        public string NewLongText { get; set; }

        public string Reason { get; set; }

        public string UserId { get; set; }

        public DateTime? ChangeDateTime { get; set; }

        public long Hsec { get; set; }

        public string AuditChecksum { get; set; }

        public int CheckSumVersion { get; set; }
    }

    public class AuditTrailRawModel : AuditTrailValuesModel, ICloneable
    {
        public long KeyCounter { get; set; }

        public string AdditionalInformation { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy of the runtime type, so cloning an AuditTrailModel
        /// returns an AuditTrailModel that shares the same ChangedItemParsed instance.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
