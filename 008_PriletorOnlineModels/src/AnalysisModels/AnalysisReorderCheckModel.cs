/*
 * Wraps one boolean flag telling whether an analysis status is not zero.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisReorderCheckModel
    {
        public bool AnalysisStatusIsNotZero { get; set; }
    }
}
