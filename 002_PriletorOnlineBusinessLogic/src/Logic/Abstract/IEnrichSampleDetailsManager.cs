using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    /// <summary>
    /// Enriches the samples of a sample details save.
    /// </summary>
    public interface IEnrichSampleDetailsManager : IEnrichTotalSampleManager<SampleDetailsModel, SampleDetailsSampleModel, SampleDetailsAnalysisModel, SampleDetailsResultModel, SampleDetailsSpecModel>
    {
    }
}
