/*
 * Declares two overloads that load analysts as AnalystQueryModel collections from a paged,
 * filtered request.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using Priletor.Online.Common.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IAnalystQueries
    {
        Task<IEnumerable<AnalystQueryModel>> GetAsync(PageRequest<AnalystFilter> request);

        /// <summary>
        /// This overload also takes sample/analysis id pairs and a map of settings types to flags,
        /// alongside a personnel-training-rules filter.
        /// </summary>
        Task<IEnumerable<AnalystQueryModel>> GetAsync(
            PageRequest<PersonnelTrainingRulesAnalystFilter> request, 
            IEnumerable<(string sampleId, string analysisId)> entities,
            IDictionary<SettingsType, bool> settings);
    }
}
