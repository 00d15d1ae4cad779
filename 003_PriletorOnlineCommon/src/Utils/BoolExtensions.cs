/*
 * Converts between booleans and text: Yes/No labels in both directions, plus loose parsing of any
 * object whose string form is True.
 */
using System;

namespace Priletor.Online.Common.Utils
{
	public static class BoolExtensions
	{
		public static readonly string Yes = "Yes";
		public static readonly string No = "No";

	    private const string TRUE = "True";

		public static string ToYesNo(this bool value)
		{
			return value ? Yes : No;
		}

		public static bool FromYesNo(this string value)
		{
			// A null value, or any text other than Yes under a current-culture case-insensitive
			// comparison, gives false.
			return value?.Equals(Yes, StringComparison.CurrentCultureIgnoreCase) ?? false;
		}

		public static bool SafeCastToBoolFromObj(this object value)
	    {
	        if (value == null)
	        {
	            return false;
	        }

	        // Any non-null value whose ToString is not True, ignoring case, gives false; 1 is an
	        // example. The nullable variant differs only in returning null for null.
	        return value.ToString().Equals(TRUE, StringComparison.OrdinalIgnoreCase);
	    }

        public static bool? SafeCastToNullableBoolFromObj(this object value)
        {
            if (value == null)
            {
                return null;
            }

            return value.ToString().Equals(TRUE, StringComparison.OrdinalIgnoreCase);
        }
    }
}
