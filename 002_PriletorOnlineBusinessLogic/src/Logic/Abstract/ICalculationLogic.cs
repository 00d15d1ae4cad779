/*
 * Contract for running calculations on result keys and reading calculation definitions by sample,
 * by analysis, or by analysis codes.
 */
using Priletor.Online.Models.CalculationModels;
using Priletor.Online.Models.ResultModels;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ICalculationLogic
    {
        /// <summary>
        /// Synchronous, unlike the other members. It returns a sequence of strings for the given
        /// result keys.
        /// </summary>
        IEnumerable<string> Calculate(IEnumerable<ResultKeyModel> resultKeyModels);

        Task<IEnumerable<CalculationModel>> GetCalculationsBySampleAsync(string sampleId);

        Task<CalculationModel> GetCalculationsBySampleAndAnalysisAsync(string sampleId, string analysisCode);

        Task<IEnumerable<CalculationModel>> GetCalculationsByAnalysisCodesAsync(string[] analysisCodes);
    }
}
