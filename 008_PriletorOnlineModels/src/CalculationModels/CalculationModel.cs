/*
 * Describes a calculation as a tree. CalculationModel carries the analysis, the calculation flags
 * and the Xl* workbook settings, and holds an Excel input and a built-in input, each a list of
 * CalculationVariableModel. Each variable names an analysis through CalculationAnalysisModel and
 * lists CalculationComponentModel entries with a result. The constructors start each collection as
 * an empty array, so a freshly built tree can be enumerated without null checks.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.CalculationModels
{
    public class CalculationModel
    {
        public string AnalysisCode { get; set; }

        public string AnalysisType { get; set; }

        public bool HasBuiltInCalculation { get; set; }

        public bool HasExcelCalculation { get; set; }

        public string CalcFunction { get; set; }

        public string CalculationState { get; set; }

        public bool ReCalc { get; set; }

        public bool? CalcMdl { get; set; }

        public int? NumericKey { get; set; }

        public string XlCalcCode { get; set; }

        public string XlCalcDesc { get; set; }

        public string XlWbName { get; set; }

        public string XlWsName { get; set; }

        /// <summary>
        /// ExcelInput and BuiltInInput have no initializer, so they stay null until set, unlike the
        /// collections inside them.
        /// </summary>
        public ExcelInputModel ExcelInput { get; set; }

        public BuiltInInputModel BuiltInInput { get; set; }
    }

    public class ExcelInputModel
    {
        public ExcelInputModel()
        {
            Variables = new CalculationVariableModel[0];
        }

        public IEnumerable<CalculationVariableModel> Variables { get; set; }
    }

    public class BuiltInInputModel
    {
        public BuiltInInputModel()
        {
            Variables = new CalculationVariableModel[0];
        }

        public IEnumerable<CalculationVariableModel> Variables { get; set; }
    }

    public class CalculationVariableModel
    {
        public CalculationVariableModel()
        {
            Components = new CalculationComponentModel[0];
            // A new variable reports Exists as true unless a caller sets it to false.
            Exists = true;
        }

        public string Name { get; set; }

        public string Status { get; set; }

        public bool Exists { get; set; }

        public CalculationAnalysisModel Analysis { get; set; }

        public IEnumerable<CalculationComponentModel> Components { get; set; }
    }

    public class CalculationAnalysisModel
    {
        public string AnalysisCode { get; set; }

        public string AnalysisType { get; set; }
    }

    public class CalculationComponentModel
    {
        public string Name { get; set; }

        public string Result { get; set; }

        public bool IsResult { get; set; }
    }
}
