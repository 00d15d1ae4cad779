using Priletor.Online.Models;
using Priletor.Online.Models.ResultEntry;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of a result entry save.
    /// </summary>
    public interface IEnrichResultEntryManager : IEnrichTotalSampleManager<ResultEntryUpdateModel, ResultEntrySampleModel, ResultEntryAnalysisModel, ResultEntryResultModel, ResultEntrySpecificationModel>
    {
    }
}
