/*
 * Holds one property change for the audit trail: which object and property, a data type tag, and
 * the old and new value in one of four typed column pairs. Each public constructor fills the pair
 * for its input type and sets the matching tag, leaving the other pairs null, so only one pair is
 * populated per instance.
 */
using System;

namespace CalroTec.Models
{
    public class AuditTrailBaseModel
    {
        /// <summary>
        /// Lets derived types such as the save model fill the properties themselves.
        /// </summary>
        protected AuditTrailBaseModel()
        {
        }

        public AuditTrailBaseModel(string objectType, string objectId, string propertyName, string oldValue, string newValue, bool longText = false)
        {
            ObjectType = objectType;
            ObjectId = objectId;
            PropertyName = propertyName;

            // longText routes the strings to the TEXT pair instead of the STRING pair, which
            // changes which fields the entry carries.
            if (longText)
                AddLongStringValues(oldValue, newValue);
            else
                AddStringValues(oldValue, newValue);
        }

        public AuditTrailBaseModel(string objectType, string objectId, string propertyName, DateTime? oldValue, DateTime? newValue)
        {
            ObjectType = objectType;
            ObjectId = objectId;
            PropertyName = propertyName;
            AddDateValues(oldValue, newValue);
        }

        public AuditTrailBaseModel(string objectType, string objectId, string propertyName, float? oldValue, float? newValue)
        {
            ObjectType = objectType;
            ObjectId = objectId;
            PropertyName = propertyName;
            AddNumberValues(oldValue, newValue);
        }

        public AuditTrailBaseModel(string objectType, string objectId, string propertyName, int? oldValue, int? newValue)
        {
            ObjectType = objectType;
            ObjectId = objectId;
            PropertyName = propertyName;
            AddNumberValues(oldValue, newValue);
        }

        public string ObjectType { get; protected set; }
        public string ObjectId { get; protected set; }
        public string PropertyName { get; protected set; }
        public string PropertyDataType { get; protected set; }
        public string OldValueText { get; protected set; }
        public string NewValueText { get; protected set; }
        public string OldLongText { get; protected set; }
        public string NewLongText { get; protected set; }
        public DateTime? OldValueDate { get; protected set; }
        public DateTime? NewValueDate { get; protected set; }
        public double? OldValueNumber { get; protected set; }
        public double? NewValueNumber { get; protected set; }
        /// <summary>
        /// The only public setter, so callers may attach extra text after construction; it is
        /// copied into the saved entry.
        /// </summary>
        public string AdditionalInformation { get; set; }

        private void AddStringValues(string oldValue, string newValue)
        {
            PropertyDataType = "STRING";
            OldValueText = oldValue;
            NewValueText = newValue;
        }

        private void AddLongStringValues(string oldValue, string newValue)
        {
            PropertyDataType = "TEXT";
            OldLongText = oldValue;
            NewLongText = newValue;
        }

        private void AddDateValues(DateTime? oldValue, DateTime? newValue)
        {
            PropertyDataType = "DATE";
            OldValueDate = oldValue;
            NewValueDate = newValue;
        }

        private void AddNumberValues(float? oldValue, float? newValue)
        {
            PropertyDataType = "FLOAT";
            // Converting through the string form keeps the value the float prints as: 0.1f becomes
            // 0.1 rather than the 0.100000001490116 a direct cast gives. Both steps use the
            // current culture, so they agree on the decimal separator.
            OldValueNumber = oldValue.HasValue ? (double?)Convert.ToDouble(oldValue.ToString()) : null;
            NewValueNumber = newValue.HasValue ? (double?)Convert.ToDouble(newValue.ToString()) : null;
        }

        private void AddNumberValues(int? oldValue, int? newValue)
        {
            PropertyDataType = "INT";
            // Ints go through the same string round trip; for example, 42 becomes 42.0, and null
            // stays null.
            OldValueNumber = oldValue.HasValue ? (double?)Convert.ToDouble(oldValue.ToString()) : null;
            NewValueNumber = newValue.HasValue ? (double?)Convert.ToDouble(newValue.ToString()) : null;
        }
    }
}
