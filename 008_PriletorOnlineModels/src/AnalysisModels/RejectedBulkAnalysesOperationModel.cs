/*
 * Reports one sample and analysis pair that a bulk operation did not apply, together with a
 * message.
 */
namespace Priletor.Online.Models.AnalysisModels
{
    public class RejectedBulkAnalysesOperationModel
    {
        /// <summary>
        /// Leaves all three properties null, for callers that set them afterwards.
        /// </summary>
        public RejectedBulkAnalysesOperationModel()
        {

        }

        public RejectedBulkAnalysesOperationModel(string sampleId,
                                                  string analysisId,
                                                  string message)
        {
            SampleId = sampleId;
            AnalysisId = analysisId;
            Message = message;
        }

        public string SampleId { get; set; }
        public string AnalysisId { get; set; }
        public string Message { get; set; }
    }
}
