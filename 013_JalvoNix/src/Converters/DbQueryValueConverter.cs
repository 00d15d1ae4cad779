/*
 * Turns nullable dates, doubles and ints into SQL literal text, writing the keyword NULL for a
 * missing value and handing date formatting to a database-specific helper.
 */
using System;
using System.Globalization;

namespace JalvoNix.Converters
{
    public static class DbQueryValueConverter
    {
        public static string Convert(DateTime? date, string databaseType)
        {
            if (date == null)
            {
                return "NULL";
            }
            else
            {
                return CommonFunctions.QueryDateTime(date.Value, databaseType);
            }
        }

        public static string Convert(double? value)
        {
            // The invariant culture keeps a period as the decimal separator, so 2.5 is written as
            // 2.5 even under a comma-decimal culture.
            return value == null ? "NULL" : value.Value.ToString(CultureInfo.InvariantCulture);
        }

        public static string Convert(int? value)
        {
            return value == null ? "NULL" : value.Value.ToString();
        }
    }
}
