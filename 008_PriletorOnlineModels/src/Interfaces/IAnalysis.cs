/*
 * Minimal analysis contract made of an AnalysisCode and its sequence of analyte specifications.
 */
using System.Collections.Generic;
using Priletor.Online.Models.AnalyteModels;

namespace Priletor.Online.Models.Interfaces
{
    public interface IAnalysis
    {
        string AnalysisCode { get; set; }
        IEnumerable<AnalyteSpecificationModel> AnalyteSpecifications { get; set; }
    }
}
