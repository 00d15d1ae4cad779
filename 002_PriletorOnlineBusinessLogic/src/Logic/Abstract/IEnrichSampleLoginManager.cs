using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of a sample login.
    /// </summary>
    public interface IEnrichSampleLoginManager : IEnrichTotalSampleManager<LoginModel, LoginSampleModel, LoginAnalysisModel, LoginResultModel, LoginSpecModel>
    {
    }
}
