using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.SampleModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for QAQC batches. Batch ids are plain strings, and the add and remove scripts are
    /// queued on a QBulk for the given sample.
    /// </summary>
    public interface IQaqcBatchQueries
    {
        /// <summary>
        /// Uses the same PageRequest of BatchFilter and BatchModel as ILogBatchQueries.Search.
        /// </summary>
        Task<IEnumerable<BatchModel>> Search(PageRequest<BatchFilter> request);

        /// <summary>
        /// Gets a list of StringResult for a given sample number where ACTIVE == Y and a sample QAQC_BATCH == A
        /// </summary>
        /// <param name="sampleId">The sample number</param>
        /// <param name="excludeInvalid">Excludes the INVALID column</param>
        /// <returns>A list of StringResult</returns>
        Task<IEnumerable<string>> GetSampleBatches(string sampleId, bool excludeInvalid = false);

        /// <summary>
        /// Applies server side command to remove passed batches from the sample
        /// </summary>
        /// <param name="qBulk">A QBulk object</param>
        /// <param name="sampleId">The sample to apply the command to</param>
        /// <param name="qaqcBatches">The list of batches to remove</param>
        void ApplyRemoveSampleBatchesScript(QBulk qBulk, string sampleId, IEnumerable<string> qaqcBatches);

        /// <summary>
        /// Applies server side command to add passed batches to the sample
        /// </summary>
        /// <param name="qBulk">A QBulk object</param>
        /// <param name="sampleId">The sample to apply the command to</param>
        /// <param name="qaqcBatches">The list of batches to add</param>
        void ApplyAddSampleBatchesScript(QBulk qBulk, string sampleId, IEnumerable<string> qaqcBatches);
    }
}
