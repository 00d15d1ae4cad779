/*
 * Declares reading and saving replicate data for a sample, analysis code and analyte, and setting
 * a replicate output result. It also declares adding replicate saves to a caller-supplied QBulk.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Interfaces;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IReplicateLogic
    {
        Task<ReplicateDataModel> GetReplicateDataAsync(string sampleId, string analysisCode, string analyte);
        /// <summary>
        /// Returns a response model; forceUpdate has no default.
        /// </summary>
        Task<ReplicatesSaveResponseModel> SaveReplicateDataAsync(ReplicateDataModel model, AuditTrailReasonModel reason, bool forceUpdate);
        Task SetReplicateOutputResultAsync(string sampleId, string analysisCode, string analyte, string result, AuditTrailReasonModel reason = null);
        void AddReplicatesSaveScript(QBulk qBulk, IAnalysisModel analysis, string locationCode);
    }
}
