/*
 * Contract for validating samples, reusing the result-entry analysis, result and specification
 * types under ITotalSaveLogic.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic
{
    public interface IValidateSamplesLogic : ITotalSaveLogic<ValidateSamplesSaveModel, ValidateSamplesSampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
        /// <summary>
        /// The only member here that takes a CancellationToken, so callers can cancel loading the
        /// samples.
        /// </summary>
        Task<IEnumerable<ValidateSamplesModel>> GetSamplesAsync(IEnumerable<string> sampleIds, CancellationToken cancellationToken);
    }
}
