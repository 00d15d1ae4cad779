/*
 * The same names as AnalysisQueryAliases, except the analysis code, which here is just code.
 */
namespace Priletor.Online.Common.Constants
{
    public static class AnalysisWebNames
    {
        public const string ACODE = "code";
        public const string SAMPNO = "analysis_sampno";
        public const string ASSIGN_ANL = "analysis_assign_anl";
        public const string ASSIGN_INST = "analysis_assign_inst";
    }
}
