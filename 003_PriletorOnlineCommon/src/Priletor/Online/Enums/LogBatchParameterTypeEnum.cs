/*
 * Four parameter kinds numbered 0 to 3, each with an upper-case Title; Text (0) is the default.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum LogBatchParameterTypeEnum
    {
        [Title("TEXT")]
        Text = 0,
        [Title("NUMBER")]
        Number = 1,
        [Title("DATE")]
        Date = 2,
        [Title("PICKLIST")]
        PickList = 3
    }
}
