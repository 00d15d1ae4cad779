/*
 * Converts loosely typed objects to nullable values by parsing their ToString text; null input
 * yields null, and unparsable text yields null in every method except the culture-aware date
 * overload.
 */
using System;

namespace JalvoNix.Converters
{
    public static class ValueConverter
    {
        public static double? ConvertToNullableDouble(object obj)
        {
            double value = 0;
            return obj != null && double.TryParse(obj.ToString(), out value) ? value : (double?)null;
        }

        public static int? ConvertToNullableInt32(object obj)
        {
            int value = 0;
            return obj != null && int.TryParse(obj.ToString(), out value) ? value : (int?)null;
        }

        public static DateTime? ConvertToNullableDateTime(object obj)
        {
            DateTime value;
            return obj != null && DateTime.TryParse(obj.ToString(), out value) ? value : (DateTime?)null;
        }

        public static DateTime? ConvertToNullableDateTime(object obj, System.Globalization.CultureInfo cultureInfo)
        {
            if (obj == null)
            {
                return null;
            }

            string dateString = obj.ToString();
            // This overload uses Parse, so only null or empty text gives null, while other text
            // that is not a date in cultureInfo throws FormatException.
            return !string.IsNullOrEmpty(dateString) ? DateTime.Parse(dateString, cultureInfo) : (DateTime?)null;
        }

        public static bool? ConvertToNullableBoolean(object obj)
        {
            bool value = false;
            // bool.TryParse accepts only "true" or "false" in any case, with surrounding
            // whitespace, so "1" or "yes" yields null.
            return obj != null && bool.TryParse(obj.ToString(), out value) ? value : (bool?)null;
        }
    }
}
