/*
 * Holds the same four analysis keys with exactly the values AnalysisColumnNames uses; editing one
 * class does not change the other.
 */
namespace Priletor.Online.Common.Constants
{
    public static class AnalysisMobileNames
    {
        public const string ACODE               = "ACODE";
        public const string SAMPNO              = "SAMPNO";
        public const string ASSIGN_ANL          = "ASSIGN_ANL";
        public const string ASSIGN_INST         = "ASSIGN_INST";
    }
}
