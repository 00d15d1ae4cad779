/*
 * Report kinds with lower-case Title keys; only Custody and Results carry a second Title name,
 * CRYSTAL_CUSTODY and CRYSTAL_RESULTS.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.Enums
{
    public enum CrystalReportTypes
    {
        [Title("receipt")]Receipt = 0,
        [Title("worksheet")]Worksheet = 1,
        [Title("routesheet")] Routesheet = 2,
        [Title("custody", "CRYSTAL_CUSTODY")] Custody = 3,
        [Title("results", "CRYSTAL_RESULTS")]Results = 4
    }
}
