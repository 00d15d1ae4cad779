/*
 * Raw names for an analysis's code, sample number, assigned analyst and assigned instrument; each
 * value is spelled exactly as its constant.
 */
namespace Priletor.Online.Common.Constants
{
    public static class AnalysisColumnNames
    {
        public const string ACODE               = "ACODE";
        public const string SAMPNO              = "SAMPNO";
        public const string ASSIGN_ANL          = "ASSIGN_ANL";
        public const string ASSIGN_INST         = "ASSIGN_INST";
    }
}
