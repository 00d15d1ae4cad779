/*
 * Doubles single quotes in text so it can sit inside SQL string literals, and reverses that,
 * turning null or empty input into an empty string.
 */
using System;

namespace ElroVel  
{
    class DataFunctions
    {
        /// <summary>
        /// Example: a'b becomes a''b, and null becomes "".
        /// </summary>
        public static string FixSingleQuotes4SQL(string string2Fix)
        {
            string theFixedString = "";
            if (!String.IsNullOrEmpty(string2Fix))
            {
                theFixedString = string2Fix.Replace("'", "''");
            }
            return theFixedString;
        }
        public static string RemoveSingleQuotesReplace4SQL(string string2RemoveQuotes)
        {
            string theRestoredString = string.Empty;
            if (!String.IsNullOrEmpty(string2RemoveQuotes))
            {
                theRestoredString = string2RemoveQuotes.Replace("''", "'");
            }
            return theRestoredString;
        }
    }
}
