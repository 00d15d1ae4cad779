/*
 * Declares two instrument lookups, overloaded on the page request's filter type; both return a
 * plain sequence rather than a PageResponse.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IInstrumentQueries
    {
        Task<IEnumerable<InstrumentModel>> GetAsync(PageRequest<InstrumentsFilter> request);

        /// <summary>
        /// This overload also takes string pairs for entities and a map from SettingsType to
        /// boolean settings.
        /// </summary>
        Task<IEnumerable<InstrumentModel>> GetAsync(
            PageRequest<PersonnelTrainingRulesInstrumentsFilter> request,
            IEnumerable<(string, string)> entities,
            IDictionary<SettingsType, bool> settings);
    }
}
