/*
 * View kinds numbered 0 to 3, written in hex, each with a camel-case Title key such as qaqcBatch.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum CustomViewType
    {
        [Title("sample")]Sample = 0x0,
        [Title("logBatch")]LogBatch = 0x1,
        [Title("qaqcBatch")]QaqcBatch = 0x2,
        [Title("collectionGroup")]CollectionGroup = 0x3
    }
}
