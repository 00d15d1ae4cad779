/*
 * Fills an AuditTrailRawModel with an old/new value pair and the changed property name. Each Add
 * method writes one typed slot (short text, long text, date or number) and records the matching
 * ResultDataType title. It returns the same instance, so calls can be chained. HasChanges and
 * IsOldEmpty inspect all four slot pairs together, so they work no matter which Add method filled
 * the model.
 */
using System;
using Priletor.Online.Common.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Extensions
{
    public static class AuditTrailRawModelExtensions
    {
        public static AuditTrailRawModel AddStringValues(this AuditTrailRawModel basicAuditTrail, string oldValue, string newValue, string propertyName)
        {
            // A null model is passed straight through as null instead of throwing, so a chain that
            // starts on a missing entry ends in null.
            if (basicAuditTrail is null)
            {
                return null;
            }
            basicAuditTrail.PropertyDataType = ResultDataType.String.GetTitle();
            basicAuditTrail.OldValueText = oldValue;
            basicAuditTrail.NewValueText = newValue;
            basicAuditTrail.ChangedItem = propertyName;
            return basicAuditTrail;
        }

        public static AuditTrailRawModel AddLongStringValues(this AuditTrailRawModel basicAuditTrail, string oldValue, string newValue, string propertyName)
        {
            if (basicAuditTrail is null)
            {
                return null;
            }
            basicAuditTrail.PropertyDataType = ResultDataType.Text.GetTitle();
            basicAuditTrail.OldLongText = oldValue;
            basicAuditTrail.NewLongText = newValue;
            basicAuditTrail.ChangedItem = propertyName;
            return basicAuditTrail;
        }

        public static AuditTrailRawModel AddDateValues(this AuditTrailRawModel basicAuditTrail, DateTime? oldValue, DateTime? newValue, string propertyName)
        {
            if (basicAuditTrail is null)
            {
                return null;
            }
            basicAuditTrail.PropertyDataType = ResultDataType.Date.GetTitle();
            basicAuditTrail.OldValueDate = oldValue;
            basicAuditTrail.NewValueDate = newValue;
            basicAuditTrail.ChangedItem = propertyName;
            return basicAuditTrail;
        }

        /// <summary>
        /// isInt only chooses between the Int and Float type titles; the values are stored as
        /// double in both cases.
        /// </summary>
        public static AuditTrailRawModel AddNumberValues(this AuditTrailRawModel basicAuditTrail, float? oldValue, float? newValue, string propertyName, bool isInt = true)
        {
            if (basicAuditTrail is null)
            {
                return null;
            }
            basicAuditTrail.PropertyDataType = isInt ? ResultDataType.Int.GetTitle() : ResultDataType.Float.GetTitle();
            // The float is converted through its string form before becoming a double, so the
            // stored number keeps the float's printed digits. For example, 0.1f is stored as 0.1,
            // whereas a direct cast would give 0.100000001490116.
            basicAuditTrail.OldValueNumber = oldValue.HasValue ? Convert.ToDouble(oldValue.ToString()) : (double?)null;
            basicAuditTrail.NewValueNumber = newValue.HasValue ? Convert.ToDouble(newValue.ToString()) : (double?)null;
            basicAuditTrail.ChangedItem = propertyName;
            return basicAuditTrail;
        }

        /// <summary>
        /// The model must not be null. Texts are compared case-insensitively with null treated as
        /// empty, so "abc" against "ABC", or null against "", counts as unchanged. Dates and
        /// numbers must be exactly equal: two nulls are equal, but null against a value is a
        /// change.
        /// </summary>
        public static bool HasChanges(this AuditTrailRawModel model)
        {
            return !(
                string.Equals(model.OldLongText ?? "", model.NewLongText ?? "", StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(model.OldValueText ?? "", model.NewValueText ?? "", StringComparison.InvariantCultureIgnoreCase) &&
                model.OldValueDate == model.NewValueDate &&
                model.OldValueNumber == model.NewValueNumber
            );
        }

        /// <summary>
        /// Returns true only when every old slot is null or empty, that is, when nothing was
        /// recorded on the old side in any of the four typed slots.
        /// </summary>
        public static bool IsOldEmpty(this AuditTrailRawModel model)
        {
            return string.IsNullOrEmpty(model.OldLongText) && string.IsNullOrEmpty(model.OldValueText) && !model.OldValueDate.HasValue && !model.OldValueNumber.HasValue;
        }
    }
}
