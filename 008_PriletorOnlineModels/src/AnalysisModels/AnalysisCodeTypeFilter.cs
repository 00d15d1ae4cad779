/*
 * Filter options for looking up analyses: a single code or a set of selected codes, a nullable
 * type, a set of matrices, and three boolean switches.
 */
using Priletor.Online.Common.Enums;
using System.Collections.Generic;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisCodeTypeFilter
    {
        public string AnalysisCode { get; set; }
        public IEnumerable<string> SelectedAnalysisCodes { get; set; }
        /// <summary>
        /// Nullable, so a filter can leave the type unset rather than forcing one value.
        /// </summary>
        public AnalysisType? AnalysisType { get; set; }
        public bool IncludeGroupAnalyses { get; set; }
        public bool DisableAcodeLimiting { get; set; }
        public bool DisableStateFiltering { get; set; }
        public IEnumerable<string> Matrices { get; set; }
    }
}
