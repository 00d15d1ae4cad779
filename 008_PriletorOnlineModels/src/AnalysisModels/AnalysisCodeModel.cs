/*
 * Pairs an analysis code with an integer total, both plain settable properties.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisCodeModel
    {
        public string AnalysisCode { get; set; }
        public int Total { get; set; }
    }
}
