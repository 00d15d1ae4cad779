using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Saves an analysis' details through the shared total-save contract.
    /// </summary>
    public interface IAnalysisDetailsSaveLogic : ITotalSaveLogic<AnalysisDetailsModel, AnalysisDetailsSampleModel, AnalysisDetailsAnalysisModel, AnalysisDetailsResultModel, AnalysisDetailsSpecModel>
    {
    }
}
