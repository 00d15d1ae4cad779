using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of a sample edit.
    /// </summary>
    public interface IEnrichSampleEditManager : IEnrichTotalSampleManager<EditModel, EditSampleModel, EditAnalysisModel, EditResultModel, EditSpecModel>
    {
    }
}
