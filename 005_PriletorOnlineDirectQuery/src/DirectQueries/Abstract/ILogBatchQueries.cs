using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.Filters;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for log batches. It covers search, create, update and move of samples, plus batch
    /// numbering from system configuration.
    /// </summary>
    public interface ILogBatchQueries 
    {
        /// <summary>
        /// Paged search using the shared BatchFilter and BatchModel types, also used by
        /// IQaqcBatchQueries.Search.
        /// </summary>
        Task<IEnumerable<BatchModel>> Search(PageRequest<BatchFilter> request);

        /// <summary>
        /// Gets log batch by id
        /// </summary>
        /// <param name="id">Batch id</param>
        /// <returns>LogBatch</returns>
        Task<LogBatchModel> GetAsync(string id);

        /// <summary>
        /// Update LogBatch
        /// </summary>
        /// <param name="updateModel">LogBatch to Update</param>
        /// <returns>Task</returns>
        Task UpdateAsync(LogBatchUpdateModel updateModel);

        /// <summary>
        /// Creates LogBatch
        /// </summary>
        /// <param name="createModel">LogBatch to create</param>
        /// <returns>Task</returns>
        Task<LogBatchModel> CreateAsync(LogBatchBaseModel createModel);

        /// <summary>
        /// Moves to LogBatch
        /// </summary>
        /// <param name="updateModel">Move model</param>
        /// <returns>Task</returns>
        Task MoveToLogBatchAsync(LogBatchMoveToModel updateModel);
        /// <summary>
        /// Gets list of LogBatch log batch types
        /// </summary>
        Task<IEnumerable<string>> GetLogBatchTypes();

        /// <summary>
        /// Gets Log Batch last config number and number format
        /// </summary>
        Task<List<LogBatchSysCgfModel>> GetLastLogBatchNumberAndFormat();
    
        /// <summary>
        ///  Update Next number in number format for log batch
        /// </summary>
        Task UpdateLogBatchNumberAsync(string logBatchNumber);

        /// <summary>
        /// Gets log batch 
        /// </summary>
        /// <param name="logBatchType">Type of log batch</param>
        /// <param name="isDefaultGrp">If current log batch type set as default</param>
        /// <returns> log batch configuration </returns>
        Task<string> GetLogBatchConfiguration(string logBatchType, bool isDefaultGrp = false);

        /// <summary>
        /// Get log batch samples
        /// </summary>
        /// <param name="request">Log batch</param>
        /// <returns>Task</returns>
        Task<IEnumerable<SampleCoreModel>> GetLogBatchSamples(PageRequest<SampleCoreFilterModel> request);

        /// <summary>
        /// forms update script
        /// </summary>
        /// <param name="id">Updated log batch id</param>
        /// <param name="qBulk">Query bulk</param>
        void ApplyUpdateScrypt(string id, QBulk qBulk);

        
        /// <summary>
        /// Updates mod date for log batch
        /// </summary>
        /// <param name="id">Log batch id</param>
        Task UpdateLogBatchModDate(string id);
    }
}
