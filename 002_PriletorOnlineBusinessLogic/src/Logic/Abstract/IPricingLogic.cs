/*
 * Declares price calculation for a sequence of total samples that is generic over analysis, result
 * and spec types. It also declares a lookup of one added analysis's price as a double.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IPricingLogic
    {
        Task CalculateSamplesPricesAsync<TAnl, TRes, TSpec>(IEnumerable<TotalSampleModel<TAnl, TRes, TSpec>> samples)
            where TAnl : TotalAnalysisModel<TRes, TSpec>
            where TRes : TotalResultModel<TSpec>
            where TSpec : TotalSpecModel;

        Task<double> GetAddedAnalysisPrice(string sampleId, string analysisCode);
    }
}
