/*
 * Lists two field names, each tagged with a Title of the same text.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum AnalysisCodeTypeFields
    {
        [Title("AnalysisCode")]
        AnalysisCode,

        [Title("AnalysisType")]
        AnalysisType
    }
}
