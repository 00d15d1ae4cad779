/*
 * Check flags for one sample and analysis in bulk operations; it uses SampleIsLocked, the opposite
 * sense of SampleIsNotLocked in AnalysisValidateCheckModel.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class BulkAnalysesOperationCheckModel
    {
        public string SampleId { get; set; }
        public string AnalysisId { get; set; }
        public bool AnalysisValidatePriv { get; set; }
        public bool SampleIsLocked { get; set; }
        public bool AnalysisStatusIsPending { get; set; }
        public bool AnalysisValDateIsCorrect { get; set; }
        public bool AnalysisStatusIsScratched { get; set; }
    }
}
