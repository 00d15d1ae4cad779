/*
 * Names a result to remove by sample, analysis, analyte and replicate; ReplicateNumber starts as
 * "0".
 */
namespace Priletor.Online.Models.ResultModels
{
    public class ResultRemoveModel
    {
        public ResultRemoveModel()
        {
            ReplicateNumber = "0";
        }

        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public string ReplicateNumber { get; set; }
    }
}
