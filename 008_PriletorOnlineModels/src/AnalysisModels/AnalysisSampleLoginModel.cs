/*
 * Pairs an analysis code with its name.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisSampleLoginModel
    {
        public string AnalysisCode { get; set; }
        public string AnalysisName { get; set; }
    }
}
