using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of an analysis details save.
    /// </summary>
    public interface IEnrichAnalysisDetailsManager : IEnrichTotalSampleManager<AnalysisDetailsModel, AnalysisDetailsSampleModel, AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
    }
}
