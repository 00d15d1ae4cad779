/*
 * Two plain data classes for analyses: a base record holding sample id, analysis code, name, type
 * and price, and a subclass adding two further code strings.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.AnalysisModels
{
    public class AnalysisBaseModel
    {
        public string SampleId { get; set; }
        public string AnalysisCode { get; set; }
        public string AnalysisName { get; set; }
        public AnalysisType AnalysisType { get; set; }
        public double AnalysisAprice { get; set; }
    }

    public class AnalysisCalcFlagModel: AnalysisBaseModel
    {
        public string BuiltInAcode { get; set; }  
        public string XlAcode { get; set; }
    }
}
