/*
 * Report kinds whose titles hold the file extensions rpt and btw.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum ReportTypeExtensions
    {
        [Title("rpt")]
        CrystalReport = 0,
        [Title("btw")]
        BarTenderLabel = 1
    }
}
