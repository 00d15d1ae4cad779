/*
 * Seven sample operations, each titled with its member name in camel case. Their values run 0 to 6
 * in the order written.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum SampleOperations
    {
        [Title("reorder")]
        Reorder,
        [Title("receive")]
        Receive,
        [Title("delete")]
        Delete,
        [Title("changeDepartment")]
        ChangeDepartment,
        [Title("validate")]
        Validate,
        [Title("printResults")]
        PrintResults,
        [Title("setSampleState")]
        SetSampleState
    }
}
