/*
 * Extends a property change with the audit type, reason, checksum and checksum version, user
 * initials and hSec, which is the shape handed to the save query. The constructor copies each base
 * property explicitly, since the base offers no copy constructor and its setters are protected.
 */
using CalroTec.Utils.Enums;

namespace CalroTec.Models
{
    public class AuditTrailSaveModel : AuditTrailBaseModel
    {
        protected AuditTrailSaveModel()
        {
        }
        public AuditTrailSaveModel(AuditTrailBaseModel model, AuditTrailType auditType, string reason, int checkSumVersion, string auditChecksum, string userInitials, long hSec)
        {
            ObjectType = model.ObjectType;
            ObjectId = model.ObjectId;
            AuditType = auditType;
            PropertyName = model.PropertyName;
            PropertyDataType = model.PropertyDataType;
            OldValueText = model.OldValueText;
            NewValueText = model.NewValueText;
            OldLongText = model.OldLongText;
            NewLongText = model.NewLongText;
            OldValueDate = model.OldValueDate;
            NewValueDate = model.NewValueDate;
            OldValueNumber = model.OldValueNumber;
            NewValueNumber = model.NewValueNumber;
            Reason = reason;
            AdditionalInformation = model.AdditionalInformation;
            CheckSumVersion = checkSumVersion;
            AuditChecksum = auditChecksum;
            UserInitials = userInitials;
            Hsec = hSec;
        }

        public AuditTrailType AuditType { get; protected set; }
        public string Reason { get; protected set; }
        public int CheckSumVersion { get; protected set; }
        public string AuditChecksum { get; protected set; }
        public string UserInitials { get; protected set; }
        /// <summary>
        /// Nullable, although the public constructor always sets it.
        /// </summary>
        public long? Hsec { get; protected set; }
        /// <summary>
        /// The F format yields the enum member's name, such as Silent or Attended, rather than its
        /// number.
        /// </summary>
        public string AuditTypeString => AuditType.ToString("F");
    }
}
