using Dapper;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for replicate results of a sample, analysis and analyte. GetReplicateAddQuery
    /// returns SQL for batching, while SaveReplicateDataAsync writes directly.
    /// </summary>
    public interface IReplicateQueries
    {
        /// <summary>
        /// Gets replicate results for given sample, analysis and analyte
        /// </summary>
        /// <param name="sampleId">Sample Id</param>
        /// <param name="analysisCode">Analysis code</param>
        /// <param name="analyte">Analyte</param>
        /// <returns>Task of collection of Replicate Models </returns>
        Task<IEnumerable<ReplicateDataModel>> GetReplicateDataAsync(string sampleId, string analysisCode, string analyte = null);

        /// <summary>
        /// Saves replicate model to DB
        /// </summary>
        /// <param name="model">Replicate data model</param>
        /// <returns>Task</returns>
        Task SaveReplicateDataAsync(ReplicateDataModel model);

        /// <summary>
        /// Returns loccode for new replicate
        /// </summary>
        /// <param name="sampleId">Sample Id</param>
        /// <param name="analysisCode">Analysis code</param>
        /// <param name="analyte">Analyte</param>
        /// <returns>Task with returned string value</returns>
        Task<string> GetLocationCodeForNewReplicate(string sampleId, string analysisCode, string analyte);

        /// <summary>
        /// Gets default mdl for given sample, analysis and analyte
        /// </summary>
        /// <param name="sampleId">Sample Id</param>
        /// <param name="analysisCode">Analysis Code</param>
        /// <param name="analyte">Analysis analyte</param>
        /// <returns>Task with default mdl</returns>
        Task<string> GetDefaultMdl(string sampleId, string analysisCode, string analyte);

        /// <summary>
        /// Checks that replicate calculation is configured
        /// </summary>
        /// <param name="sampleId">Sample Id</param>
        /// <param name="analysisCode">Analysis code</param>
        /// <param name="analyte">Analyte</param>
        /// <returns>Task with bool result value</returns>
        Task<bool> IsReplicateConfigExists(string sampleId, string analysisCode, string analyte);
    
        /// <summary>
        /// Gets the insert query
        /// </summary>
        /// <param name="dynamicParameters">Dynamic parameters</param>
        /// <param name="model">Data model</param>
        /// <returns>Query</returns>
        string GetReplicateAddQuery(DynamicParameters dynamicParameters, ReplicateDataModel model);
    }
}
