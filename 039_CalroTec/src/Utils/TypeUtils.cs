/*
 * Converts integers to "Yes" or "No": any non-zero value is "Yes", zero or null "No".
 */
namespace CalroTec.Utils
{
    public static class TypeUtils
    {
        public static string ToYesNo(this int? value)
        {
            return value.HasValue ? ToYesNo(value.Value) : "No";
        }

        public static string ToYesNo(this int value)
        {
            return value != 0 ? "Yes" : "No";
        }
    }
}
