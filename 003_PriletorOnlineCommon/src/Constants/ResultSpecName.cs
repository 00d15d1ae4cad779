/*
 * Short codes for a result's lower and upper specification limits, its lower and upper warning
 * limits, and its target.
 */
namespace Priletor.Online.Common.Constants
{
    public static class ResultSpecName
    {
        public const string LowerSpecification = "LSPEC";
        public const string UpperSpecification = "USPEC";
        public const string LowerWarning = "LWARN";
        public const string UpperWarning = "UWARN";
        public const string Target = "TARGET";
    }
}
