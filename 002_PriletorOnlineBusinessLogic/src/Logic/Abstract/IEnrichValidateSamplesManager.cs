using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of a validate samples save.
    /// </summary>
    public interface IEnrichValidateSamplesManager : IEnrichTotalSampleManager<ValidateSamplesSaveModel, ValidateSamplesSampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
    }
}
