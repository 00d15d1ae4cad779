using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.ContainerModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Query contract for container headers, both for sync by modification date and for a single
    /// sample.
    /// </summary>
    public interface IContainerQueries
    {
        /// <summary>
        /// Gets container headers for sync
        /// </summary>
        /// <param name="modDate">Modification date</param>
        /// <returns>Container headers</returns>
        Task<IEnumerable<ContainerHeaderModel>> GetContainerHeaderSyncInfoAsync(DateTime? modDate);

        /// <summary>
        /// Gets container data for sample
        /// </summary>
        /// <param name="sampleId">Sample ID</param>
        /// <returns>Container headers</returns>
        Task<IEnumerable<ContainerHeaderModel>> GetContainerHeadersForSample(string sampleId);
    }
}
