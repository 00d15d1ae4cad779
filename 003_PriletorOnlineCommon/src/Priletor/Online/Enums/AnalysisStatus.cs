/*
 * Six analysis states, each with a Title string. The explicit values skip 3, 6 and 7, so casting
 * those numbers yields no named member.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Enums
{
    public enum AnalysisStatus
    {
        [Title("Analysis pending")]
        AnalysisPending = 0,
        [Title("Manually entered")]
        ManuallyEntered = 1,
        [Title("Uploaded from file")]
        UploadedFromFile = 2,
        [Title("Calculated")]
        Calculated = 4,
        [Title("Pre-Defined")]
        Predefined = 5,
        [Title("Scratched")]
        Scratched = 8
    }
}
