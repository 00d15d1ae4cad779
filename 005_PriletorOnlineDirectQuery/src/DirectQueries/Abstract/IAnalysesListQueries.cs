using Priletor.Online.Common.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysesListModels;
using Priletor.Online.Models.AnalysisModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Queries over analysis-list keys, sub-keys and their per-field data.
    /// </summary>
    public interface IAnalysesListQueries
    {
        /// <summary>
        /// Load only analysis keys without sub-keys
        /// </summary>
        /// <param name="skip">Number of keys to skip</param>
        /// <param name="take">Number if keys to get</param>
        /// <param name="filter">Model filter for keys using</param>
        /// <returns>Collection of analysis keys with alternate names</returns>
        Task<IEnumerable<AnalysesListKeyModel>> GetKeysPageAsync(int skip, int take, AnalysesListKeyFilterModel filter);

        /// <summary>
        /// Load sub-keys for each analysis key
        /// </summary>
        /// <param name="analysesCodes">Analysis codes (ACode)</param>
        /// <returns>Collection of analysis keys with sub-keys</returns>
        Task<IEnumerable<AnalysesListKeyWithSubKeysModel>> GetSubKeysAsync(IEnumerable<string> analysesCodes);

        /// <summary>
        /// Loads the personnel training rules defined for the given analysis codes.
        /// </summary>
        Task<IEnumerable<AnalysisPersonnelTrainingRulesModel>> GetAnalysesPersonnelTrainingRules(IEnumerable<string> aCodes);

        /// <summary>
        /// Loads data as dictionary only for requested fields
        /// </summary>
        /// <param name="analysesCodes">Analysis codes (ACode)</param>
        /// <returns>Collection of analyses per required fields in Dictionary format</returns>
        Task<IEnumerable<IDictionary<string, object>>> GetAnalysisListDataByCodesAsync(IEnumerable<string> analysesCodes, IEnumerable<AnlListField> fields);
    }
}
