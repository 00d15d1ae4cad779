/*
 * Declares paged location list search, a bounded query over a date range, and paged sync info
 * filtered by SyncFilter.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Location
{
    public interface ILocListLogic
    {
        Task<PageResponse<LocListModel>> Search(PageRequest<LocListFilter> request);
        /// <summary>
        /// Takes a from and to date, a completedSamplesOnly flag and an integer limit.
        /// </summary>
        Task<IEnumerable<LocListModel>> Top(DateTime from, DateTime to, bool completedSamplesOnly, int limit);
        Task<PageResponse<LocListSyncModel>> GetLocListSyncInfoAsync(PageRequest<SyncFilter> request);
    }
}
