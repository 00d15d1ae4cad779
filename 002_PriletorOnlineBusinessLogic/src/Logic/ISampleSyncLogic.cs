using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic
{
    /// <summary>
    /// Saves the samples a field device syncs through the shared total-save contract.
    /// </summary>
    public interface ISampleSyncLogic : ITotalSaveLogic<SyncModel, SyncSampleModel, SyncAnalysisModel, SyncResultModel, SyncSpecModel>
    {
    }
}
