using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for location lists, used by due date options, owner lookups, sync and the location
    /// picker.
    /// </summary>
    public interface ILocationListQueries
    {
        /// <summary>
        /// Gets due date options locations data
        /// </summary>
        /// <param name="locationCodes">Location codes</param>
        /// <returns>Locations data</returns>
        Task<IEnumerable<DueDateOptionModel>> GetDueDateOptionsByLocationCodes(IEnumerable<string> locationCodes);

        /// <summary>
        /// Gets location codes by owners
        /// </summary>
        /// <param name="owners">Owners</param>
        /// <returns>Location codes</returns>
        Task<IEnumerable<string>> GetLocationCodesByOwners(IEnumerable<string> owners);

        /// <summary>
        /// Gets sync locations data, containing modification date and code fields
        /// </summary>
        /// <param name="skip">Records to skip.</param>
        /// <param name="take">Records to take.</param>
        /// <param name="filter">Sync filter.</param>
        /// <param name="includeTotal">If need to include records number.</param>
        /// <returns>Sync data for Locations</returns>
        Task<IEnumerable<LocListSyncModel>> GetLocListSyncInfoAsync(int skip, int take, SyncFilter filter = null, bool includeTotal = false);

        /// <summary>
        /// Returns rows as column-name dictionaries for the requested columns. The ownership and
        /// code limiting is applied unless ignoreOwnershipsAndCodeLimiting is true. mapDirection
        /// defaults to FieldMapType.WebName.
        /// </summary>
        Task<IEnumerable<IDictionary<string, object>>> GetAvailableLocationsList(
            IEnumerable<LocationFields> columns,
            PageRequest<LocationsFilter> request,
            bool ignoreOwnershipsAndCodeLimiting = false,
            FieldMapType mapDirection = FieldMapType.WebName);
    }
}
