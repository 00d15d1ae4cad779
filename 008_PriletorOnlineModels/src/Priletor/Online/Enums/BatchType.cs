/*
 * Two batch kinds, each tagged with a lower camel-case Title.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum BatchType
    {
        [Title("logBatch")]
        LogBatch,

        [Title("qaqcBatch")]
        QaqcBatch
    }
}
