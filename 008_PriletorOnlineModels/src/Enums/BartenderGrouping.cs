/*
 * Four grouping choices, each tagged with a Title that reads "1 per" followed by the grouping.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Models.Enums
{
    public enum BartenderGrouping
    {
        [Title("1 per Sample")]
        PerSample,

        [Title("1 per Department")]
        PerDepartment,

        [Title("1 per ACODE")]
        PerAnalysis,

        [Title("1 per BottleType")]
        PerBottleType
    }
}
