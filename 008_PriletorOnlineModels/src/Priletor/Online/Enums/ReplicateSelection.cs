/*
 * Three replicate selection modes whose member names and Titles are the same upper-case text.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum ReplicateSelection
    {
        [Title("MDL_RANGE")]
        MDL_RANGE,

        [Title("ALL_REPLICATES")]
        ALL_REPLICATES,

        [Title("SELECTED")]
        SELECTED,
    }
}
