/*
 * Turns flat analysis-calculation rows into one CalculationModel per distinct group of sample,
 * analysis, recalculation flag, function, key test, non-numeric option and MDL setting. For each
 * group it builds built-in input variables, looks up each input's order status across the whole
 * input list, and derives a calculation state from them. When the group has an Excel calculation,
 * it also gathers matching Excel parameters as Excel inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess;
using Priletor.Online.Models.CalculationModels;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class CalculationConverter
    {
        /// <summary>
        /// A null input yields an empty sequence rather than null.
        /// </summary>
        public static IEnumerable<CalculationModel> ToCalculationModel(this IEnumerable<AnalysisCalculationModel> model)
        {
            if (model == null)
                return Enumerable.Empty<CalculationModel>();

            var result = new List<CalculationModel>();
            foreach (var analysis in model.GroupBy(x => new
            {
                x.SampleId,
                x.SampleAnalysisCode,
                x.SampleAnalysisStatus,
                x.ReCalc,
                x.AnalysisCode,
                x.CalcFunction,
                x.KeyTest,
                x.NonNumOption,
                x.CalcMdl
            }))
            {
                // The sample's own analysis code wins, and the general analysis code is the
                // fallback when it is null.
                var code = analysis.Key.SampleAnalysisCode ?? analysis.Key.AnalysisCode;
                // Trimming means a function of only spaces counts as no built-in calculation. An
                // Excel calculation needs a group row with a calculation code and parameter type
                // 1.
                var calculation = new CalculationModel
                {
                    AnalysisCode = code,
                    AnalysisType = code?.ToAnalysisType().GetTitle(),
                    ReCalc = analysis.Key.ReCalc,
                    CalcFunction = analysis.Key.CalcFunction?.Trim(),
                    HasBuiltInCalculation = !string.IsNullOrEmpty(analysis.Key.CalcFunction?.Trim()),
                    HasExcelCalculation = analysis.Any(x => !string.IsNullOrEmpty(x.XlCalcCode) && x.XlParamType == 1),
                    NumericKey = analysis.Key.NonNumOption,
                    CalcMdl = analysis.Key.CalcMdl,
                };

                // Analyte groups are computed once per calculation and reused as the component
                // list for every input variable below.
                var components = analysis.GroupBy(x => new { x.Analyte });
                var builtInVariables = new List<CalculationVariableModel>();
                // Each distinct input code and index pair becomes one variable, and rows without
                // an input code are skipped. Any such variable marks the calculation as built-in
                // even when the function text is empty.
                foreach (var variable in analysis.GroupBy(x => new { x.InVar, x.InVarIndex }).Where(x => !string.IsNullOrEmpty(x.Key.InVar)))
                {
                    calculation.HasBuiltInCalculation = true;

                    // Index 2 gives the name X2, or X2 (key) when the key test's text equals that
                    // index.
                    var builtInVariable = new CalculationVariableModel
                    {
                        Name = "X" + variable.Key.InVarIndex
                               + (analysis.Key.KeyTest?.ToString() == variable.Key.InVarIndex ? " (key)" : ""),
                        Analysis = new CalculationAnalysisModel {AnalysisCode = variable.Key.InVar, AnalysisType = variable.Key.InVar?.ToAnalysisType().GetTitle()} 
                    };

                    // Status comes from the first row anywhere in the input, not just this group,
                    // whose sample analysis code matches. Status 0 is Pending and any other value
                    // is Complete.
                    var orderedAnalysis = model.FirstOrDefault(x => x.SampleAnalysisCode == variable.Key.InVar);
                    if (orderedAnalysis?.SampleAnalysisStatus != null)
                    {
                        if (orderedAnalysis.SampleAnalysisStatus == 0)
                            builtInVariable.Status = "Pending";
                        else
                            builtInVariable.Status = "Complete";
                    }
                    else
                    {
                        // Only this case clears Exists, which feeds the calculation state below.
                        builtInVariable.Exists = false;
                        builtInVariable.Status = "Not ordered";
                    }

                    var builtInComponents = new List<CalculationComponentModel>();
                    foreach (var component in components.Where(x => !string.IsNullOrEmpty(x.Key.Analyte)))
                    {
                        var builtInComponent = new CalculationComponentModel {Name = component.Key.Analyte};
                        // For input codes not starting with '$', any row of that analysis supplies
                        // the result, so every component gets the same row. Codes starting with
                        // '$' must also match the analyte.
                        var compAnalysis = model.FirstOrDefault(x =>
                            x.SampleAnalysisCode == variable.Key.InVar && (variable.Key.InVar?.First() != '$' || x.Analyte == component.Key.Analyte));
                        builtInComponent.Result = compAnalysis?.Result;
                        builtInComponent.IsResult = compAnalysis != null && compAnalysis.IsResult;
                        builtInComponents.Add(builtInComponent);
                    }
                    builtInVariable.Components = builtInComponents;

                    builtInVariables.Add(builtInVariable);
                }

                calculation.BuiltInInput = new BuiltInInputModel
                {
                    Variables = builtInVariables,
                };

                // For example, X1 ordered and X2 not ordered gives Defined - disabled, and all
                // inputs present gives Defined - enabled.
                if (string.IsNullOrWhiteSpace(calculation.CalcFunction) || !calculation.BuiltInInput.Variables.Any(x => x.Exists))
                {
                    calculation.CalculationState = "Not defined";
                }
                else
                {
                    calculation.CalculationState = calculation.BuiltInInput.Variables.Any(x => !x.Exists) ? "Defined - disabled" : "Defined - enabled";
                }

                if (calculation.HasExcelCalculation)
                {
                    // Components are parameter-type 0 rows, and extra variables are
                    // extra-parameter-type 0 rows, whose calculation code is one of this group's
                    // type-1 codes. An extra variable is dropped when its analysis code already
                    // appears among the components.
                    var excelComponents = model.Where(x => x.XlParamType == 0 && analysis.Where(y => y.XlParamType == 1).Select(y => y.XlCalcCode).Contains(x.XlCalcCode)).ToList();
                    var excelVariables = model.Where(x => x.ExtraXlParamType == 0 && analysis.Where(y => y.XlParamType == 1).Select(y => y.XlCalcCode).Contains(x.XlCalcCode))
                        .Where(x => excelComponents.All(y => y.XlAcode != x.ExtraXlACode)).ToList();

                    // Each field joins one value per distinct code, description, workbook and
                    // sheet tuple, so the four strings line up position by position.
                    calculation.XlCalcCode = string.Join(",", excelComponents.Union(excelVariables).GroupBy(x => new {x.XlCalcCode, x.XlCalcDesc, x.XlWbName, x.XlWsName}).Select(x => x.Key.XlCalcCode));
                    calculation.XlCalcDesc = string.Join(",", excelComponents.Union(excelVariables).GroupBy(x => new {x.XlCalcCode, x.XlCalcDesc, x.XlWbName, x.XlWsName}).Select(x => x.Key.XlCalcDesc));
                    calculation.XlWbName = string.Join(",", excelComponents.Union(excelVariables).GroupBy(x => new {x.XlCalcCode, x.XlCalcDesc, x.XlWbName, x.XlWsName}).Select(x => x.Key.XlWbName));
                    calculation.XlWsName = string.Join(",", excelComponents.Union(excelVariables).GroupBy(x => new {x.XlCalcCode, x.XlCalcDesc, x.XlWbName, x.XlWsName}).Select(x => x.Key.XlWsName));

                    var excelResult = new List<CalculationVariableModel>();
                    foreach (var excelVariable in excelComponents.GroupBy(x => new { x.XlAcode }))
                    {
                        var builtInVariable = new CalculationVariableModel
                        {
                            Name = excelVariable.Key.XlAcode,
                            Analysis = new CalculationAnalysisModel { AnalysisCode = excelVariable.Key.XlAcode, AnalysisType = excelVariable.Key.XlAcode?.ToAnalysisType().GetTitle() }
                        };

                        var orderedAnalysis = model.FirstOrDefault(x => x.SampleAnalysisCode == excelVariable.Key.XlAcode);
                        if (orderedAnalysis?.SampleAnalysisStatus != null)
                        {
                            if (orderedAnalysis.SampleAnalysisStatus == 0)
                                builtInVariable.Status = "Pending";
                            else
                                builtInVariable.Status = "Complete";
                        }
                        else
                        {
                            builtInVariable.Status = "Not ordered";
                        }

                        excelResult.Add(builtInVariable);
                    }

                    // Extra variables are always reported as not ordered and not existing, without
                    // looking up any sample row.
                    foreach (var excelVariable in excelVariables.GroupBy(x => new { ACode = x.ExtraXlACode }))
                    {
                        var builtInVariable = new CalculationVariableModel
                        {
                            Name = excelVariable.Key.ACode,
                            Analysis = new CalculationAnalysisModel { AnalysisCode = excelVariable.Key.ACode, AnalysisType = excelVariable.Key.ACode?.ToAnalysisType().GetTitle()}
                        };

                        builtInVariable.Status = "Not ordered";
                        builtInVariable.Exists = false;

                        excelResult.Add(builtInVariable);
                    }

                    // When the group has no Excel calculation, ExcelInput is never assigned.
                    calculation.ExcelInput = new ExcelInputModel {Variables = excelResult.OrderBy(x => x.Name).ToArray()};
                }

                result.Add(calculation);
            }

            return result;
        }
    }
}
