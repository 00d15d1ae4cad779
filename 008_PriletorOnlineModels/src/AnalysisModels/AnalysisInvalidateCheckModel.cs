/*
 * Wraps one boolean flag telling whether an analysis validation date is correct.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisInvalidateCheckModel
    {
        public bool AnalysisValDateIsCorrect { get; set; }
    }
}
