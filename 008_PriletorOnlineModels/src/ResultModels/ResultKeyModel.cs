using Priletor.Online.Common.Resources;

namespace Priletor.Online.Models.ResultModels
{
    /// <summary>
    /// Результат ключ включает поле ReplicateNum чей тчисто предназначен для синхронизации с мобильным телефоном
    /// когда выставлено это поле, синхронизация проводится по ключу
    /// </summary>
    public class ResultKeyModel
    {
        /// <summary>
        /// Key of a single result. The parameterless constructor defaults to replicate 0 and part
        /// "MEAN_AVG".
        /// </summary>
        public string SampleId { get; set; }

        public string AnalysisCode { get; set; }

        public string Analyte { get; set; }

        public int ReplNum { get; set; }

        public string ResultPart { get; set; }

        public ResultKeyModel()
        {
            ReplNum = 0;
            ResultPart = ResultValueParts.MEAN_AVG;
        }

        /// <summary>
        /// This constructor does not set ReplNum or ResultPart, leaving ResultPart null rather than
        /// "MEAN_AVG".
        /// </summary>
        public ResultKeyModel(string sampleId, string analysisCode, string analyte)
        {
            SampleId = sampleId;
            AnalysisCode = analysisCode;
            Analyte = analyte;
        }
    }
}
