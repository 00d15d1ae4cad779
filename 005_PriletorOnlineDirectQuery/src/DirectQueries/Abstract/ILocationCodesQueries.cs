using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Location code contract. UpdateAndClean takes explicit credentials and runs synchronously.
    /// </summary>
    public interface ILocationCodesQueries
    {
        /// <summary>
        /// Updates current data set and deletes last
        /// </summary>
        /// <param name="connectionInfo">Credentials</param>
        /// <param name="updateDate">Update date</param>
        /// <param name="lastUpdateDate">Last update date from LocalStorage</param>
        void UpdateAndClean(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);

        /// <summary>
        /// Synchronous and paged. sortField is a plain string here, not an enum.
        /// </summary>
        IEnumerable<LocationCodeModel> GetPagingEngine(int skip, int take, string sortField, SortOrder sortOrder, LocListFilter filter);
    
        /// <summary>
        /// Returns at most limit rows for the from to to range; completedSamplesOnly narrows it to
        /// completed samples.
        /// </summary>
        Task<IEnumerable<LocListModel>> Top(DateTime from, DateTime to, bool completedSamplesOnly, int limit);
    }
}
