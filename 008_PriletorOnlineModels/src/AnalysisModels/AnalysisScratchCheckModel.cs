/*
 * Wraps one boolean flag telling whether an analysis status is not eight.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisScratchCheckModel
    {
        public bool AnalysisStatusIsNotEight { get; set; }
    }
}
