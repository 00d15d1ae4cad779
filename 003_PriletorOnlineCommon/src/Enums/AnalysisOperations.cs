/*
 * Seven operations on analyses, numbered 0 to 6, each with a camel-case Title key such as
 * assignDueDate.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum AnalysisOperations
    {
        [Title("validate")]
        Validate = 0,
        [Title("invalidate")]
        Invalidate = 1,
        [Title("reorder")]
        Reorder = 2,
        [Title("scratch")]
        Scratch = 3,
        [Title("assignAnalyst")]
        AssignAnalyst = 4,
        [Title("assignInstrument")]
        AssignInstrument = 5,
        [Title("assignDueDate")]
        AssignDueDate = 6
    }
}
