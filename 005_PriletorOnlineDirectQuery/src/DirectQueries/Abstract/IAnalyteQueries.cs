using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalyteModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Queries over analytes, their specifications and sync data.
    /// </summary>
    public interface IAnalyteQueries
    {
        /// <summary>
        /// Loads analytes as page
        /// </summary>
        /// <param name="skip">Items to skip</param>
        /// <param name="take">Items to take</param>
        /// <param name="filter">Filter</param>
        Task<IEnumerable<AnalyteQueryModel>> Search(int skip, int take, AnalyteFilter filter = null);

        /// <summary>
        /// Loads analyte specifications
        /// </summary>
        /// <param name="aCode">A code</param>
        /// <returns>Analyte specification</returns>
        Task<IEnumerable<AnalyteSpecificationModel>> GetSpecificationAsync(string aCode);

        /// <summary>
        /// Loads analyte specifications
        /// </summary>
        /// <param name="aCode">A code</param>
        /// <returns>Analyte specifications</returns>
        Task<IEnumerable<AnalyteSpecificationModel>> GetSpecificationAsync(IEnumerable<string> aCode);

        /// <summary>
        /// Load Multicomponent specification
        /// </summary>
        /// <param name="aCode">Filter code</param>
        /// <returns>Multicomponent specification</returns>
        Task<IEnumerable<AnalyteSpecificationModel>> GetMultiComponentSpecificationAsync(IEnumerable<string> aCode);

        /// <summary>
        /// Loads Analyte sync info
        /// </summary>
        /// <param name="skip">Items to skip</param>
        /// <param name="take">Items to take</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeTotal">Boolean value to set total count</param>
        /// <returns>Analyte sync info</returns>
        Task<IEnumerable<AnalyteSyncModel>> GetAnalyteSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false);

        /// <summary>
        /// Load component names id from Result table
        /// </summary>
        /// <param name="sampNo">Sample ID (SampNo)</param>
        /// <param name="aCode">Analysis code</param>
        /// <returns>Collection of analysis component names</returns>
        Task<IEnumerable<string>> GetComponentNames(string sampNo, string aCode);
    }
}
