/*
 * Logical connectors, each carrying its SQL keyword AND or OR as a Title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DirectQueryLib.Enums
{
    public enum QJumper
    {
        [Title("AND")]
        And,

        [Title("OR")]
        Or
    }
}
