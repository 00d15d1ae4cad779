/*
 * Aliases for the four analysis keys; only the code alias, analysisCode, differs from
 * AnalysisWebNames.
 */
namespace Priletor.Online.Common.Constants
{
    public static class AnalysisQueryAliases
    {
        public const string ACODE = "analysisCode";
        public const string SAMPNO = "analysis_sampno";
        public const string ASSIGN_ANL = "analysis_assign_anl";
        public const string ASSIGN_INST = "analysis_assign_inst";
    }
}
