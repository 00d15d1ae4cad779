using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Saves a sample's details through the shared total-save contract.
    /// </summary>
    public interface ISampleDetailsSaveLogic : ITotalSaveLogic<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>
    {
    }
}
