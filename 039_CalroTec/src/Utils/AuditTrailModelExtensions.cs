/*
 * Extension methods that compare an audit record's old and new values and test whether its old
 * side holds nothing.
 */
using CalroTec.Models;

namespace CalroTec.Utils
{
    public static class AuditTrailModelExtensions
    {
        public static bool HasChanges(this AuditTrailBaseModel model)
        {
            // Null and empty text compare equal and case is ignored, so "abc" to "ABC" is no
            // change; dates and numbers use nullable equality.
            return !string.Equals(model.OldLongText ?? "", model.NewLongText ?? "", System.StringComparison.InvariantCultureIgnoreCase)
                   || !string.Equals(model.OldValueText ?? "", model.NewValueText ?? "", System.StringComparison.InvariantCultureIgnoreCase)
                   || model.OldValueDate != model.NewValueDate
                   || model.OldValueNumber != model.NewValueNumber;
        }

        public static bool IsOldEmpty(this AuditTrailBaseModel model)
        {
            // A non-null old date or number, even number 0, makes the old side non-empty.
            return string.IsNullOrEmpty(model.OldLongText) && string.IsNullOrEmpty(model.OldValueText) &&
                   model.OldValueDate == null && model.OldValueNumber == null;
        }
    }
}
