namespace LWRoundOff
{
    /// <summary>
    /// Helpers for putting text inside single-quoted SQL literals and DataTable filters.
    /// </summary>
    internal static class RoundingEngineHelper
    {
        /// <summary>
        /// Doubles each single quote, so O'Brien becomes O''Brien. Null gives "".
        /// </summary>
        public static string FixSingleQuotesForSQL(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : value.Replace("'", "''");
        }
    }
}
