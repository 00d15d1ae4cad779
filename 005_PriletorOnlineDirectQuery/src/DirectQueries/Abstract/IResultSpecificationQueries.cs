/*
 * Declares asynchronous lookups of result and analysis specifications. They range from one
 * analyte's specification up to batches keyed by sample or by result keys. Every member returns a
 * Task, and the interface holds no shared state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models;
using Priletor.Online.Models.ResultModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IResultSpecificationQueries
    {
        Task<ResultSpecificationModel> GetResultSpecificationAsync(string locationCode, string analysisCode,
            string analyte);

        /// <summary>
        /// This overload adds a leading sample id. All four parameters are strings, so arguments
        /// given in a swapped order still compile.
        /// </summary>
        Task<ResultSpecificationModel> GetResultSpecificationAsync(string sampleId, string locationCode,
            string analysisCode,
            string analyte);

        Task<Dictionary<string, List<Dictionary<string, object>>>> GetAnalysesSpecificationsFullAsync(
            IEnumerable<string> sampleIds,
            IEnumerable<AnalysisBaseModel> analyses);

        Task<IEnumerable<Dictionary<string, object>>> GetAnalysesSpecificationsSingleAsync(string sampleId,
            string location,
            IEnumerable<AnalysisBaseModel> analyses);

        Task<AnalysisModel> GetMulticomponentAnalysisDataAsync(string sampleId, string analysisCode);

        /// <summary>
        /// TSpec must derive from TotalSpecModel, so each caller chooses which specification model
        /// the rows are read into.
        /// </summary>
        Task<IEnumerable<TSpec>> GetSpecificationsAsync<TSpec>(
            IEnumerable<ResultKeyModel> resultsKeys) where TSpec : TotalSpecModel;
    }
}
