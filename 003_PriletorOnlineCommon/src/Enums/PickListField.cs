/*
 * Three pick-list fields. The titles are camel-case except SecondaryResult, which keeps its
 * capital S.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum PickListField
    {
        [Title("result")]
        Result,
        [Title("SecondaryResult")]
        SecondaryResult,
        [Title("qualifier")]
        Qualifier
    }
}
