/*
 * Kinds of analysis with underscored Title names; None is -1, outside the 0 to 4 range used by the
 * others.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AnalysisType
    {
        [Title("Groups")]
        Groups = 0,
        [Title("Multi_Component")]
        MultiComponent = 1,
        [Title("Bottle_Container")]
        BottleContainer = 2,
        [Title("Narrative")]
        Narrative = 3,
        [Title("Single_Analysis")]
        SingleAnalysis = 4,
        [Title("None")]
        None = -1
    }
}
