/*
 * Carries one analysis calculation as flat properties: the analysis and its calculation function,
 * input variable, sample, analyte and result, and the Xl* settings of a linked workbook
 * calculation. Nullable ints and bools keep an unset value apart from false or zero, and ReCalc
 * starts false.
 */
namespace Priletor.Online.Models.CalculationModels
{
    public class AnalysisCalculationModel
    {
        public bool ReCalc { get; set; } = false;

        public string AnalysisCode { get; set; }

        public string InVar { get; set; }

        public string InVarIndex { get; set; }

        public string CalcFunction { get; set; }

        public int? KeyTest { get; set; }

        public int? NonNumOption { get; set; }

        public bool? CalcMdl { get; set; }

        public string SampleId { get; set; }

        public string SampleAnalysisCode { get; set; }

        public int? SampleAnalysisStatus { get; set; }

        public string Analyte { get; set; }

        public string Result { get; set; }

        public bool IsResult { get; set; }

        public string XlCalcCode { get; set; }

        public string XlCalcDesc { get; set; }

        public string XlWbName { get; set; }

        public string XlWsName { get; set; }

        public string XlAcode { get; set; }

        public int? XlParamType { get; set; }

        /// <summary>
        /// The explicit null initializers equal the defaults, so both stay unset unless assigned.
        /// </summary>
        public string ExtraXlACode { get; set; } = null;

        public int? ExtraXlParamType { get; set; } = null;
    }
}
