using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Saves edited samples through the shared total-save contract.
    /// </summary>
    public interface ISampleEditLogic : ITotalSaveLogic<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel>
    {
    }
}
