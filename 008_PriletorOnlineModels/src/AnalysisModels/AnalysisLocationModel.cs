/*
 * Pairs a location code with an analysis code, both plain strings.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisLocationModel
    {
        public string LocationCode { get; set; }
        public string AnalysisCode { get; set; }
    }
}
