/*
 * Maps sample status codes to display text in two fixed tables, one keyed by numeric codes and one
 * by letter codes, and offers lookups in both directions. Unknown keys or texts give an empty
 * string rather than an exception. The codes match the PSSTATUS and SSTATUS values that
 * WfaTemplateResetExecutor writes to STATEMASTER.
 */
using System.Collections.Generic;
using System.Linq;

namespace LWStateManagement
{
    public static class StatusHelper
    {
        #region Fields

        /// <summary>
        /// Keys are doubles, so lookups need exact values such as 1.5; a computed value that
        /// differs in the last bit finds nothing.
        /// </summary>
        private static Dictionary<double, string> _psStatuses = new Dictionary<double, string>
            {
                { -1, string.Empty },
                { 0, "Not Ready" },
                { 1, "Ready to Collect" },
                { 1.3, "Printed" },
                { 1.5, "Collected" },
                { 1.7, "Not Collected" },
                { 1.8, "In Transit" },
                { 2, "Waiting Analysis" },
                { 3, "Waiting Validation" },
                { 4, "Laboratory OK" },
                { 5, "Laboratory Reject" },
                { 5.5, "Invoice Queue" },
                { 6, "Production OK" },
                { 7, "Production reject" },
                { 99, "Completed" }
            };

        private static Dictionary<string, string> _sStatuses = new Dictionary<string, string>
            {
                { string.Empty, string.Empty },
                { "I", "Incomplete (Analyses pending)" },
                { "C", "Analysis Complete/Validation Queue" },
                { "V", "Validated/Report Queue" },
                { "R", "Reported/Invoice Queue" },
                { "B", "Inactive" }
            };
        #endregion

        #region Methods

        /// <summary>
        /// Get psstatus options
        /// </summary>
        public static List<string> GetPsstatuses()
        {
            return _psStatuses.Values.ToList();
        }

        /// <summary>
        /// Get Key with value for PsStatus.
        /// </summary>
        public static string GetPsstatusKey(string value)
        {
            // Every text in the table is distinct, so the reverse lookup has one answer; matching
            // is case-sensitive, so "Production Reject" is not found. Double.ToString uses the
            // current culture, so the key 1.5 may come back as "1,5".
            if (!_psStatuses.ContainsValue(value)) return string.Empty;

            return _psStatuses.First(s => s.Value == value).Key.ToString();
        }

        /// <summary>
        /// Get value with key for PsStatus.
        /// </summary>
        public static string GetPstatusValue(double key)
        {
            if (!_psStatuses.ContainsKey(key)) return string.Empty;

            return _psStatuses[key];
        }

        /// <summary>
        /// Get sstatus options
        /// </summary>
        public static List<string> GetSstatuses()
        {
            return _sStatuses.Values.ToList();
        }

        /// <summary>
        /// Get Key with value for SStatus.
        /// </summary>
        public static string GetSstatusKey(string value)
        {
            if (!_sStatuses.ContainsValue(value)) return string.Empty;

            return _sStatuses.First(s => s.Value == value).Key;
        }

        /// <summary>
        /// Get value with key for SStatus.
        /// </summary>
        public static string GetSstatusValue(string key)
        {
            // A null key throws ArgumentNullException from ContainsKey rather than returning an
            // empty string.
            if (!_sStatuses.ContainsKey(key)) return string.Empty;

            return _sStatuses[key];
        }

        #endregion
    }
}
