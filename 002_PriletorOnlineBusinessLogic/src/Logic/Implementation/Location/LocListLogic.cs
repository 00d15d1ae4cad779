/*
 * Serves location list data from two direct query services: sync info comes from the list queries,
 * while paged search and top entries come from the code queries. Both paged methods wrap raw query
 * rows in a PageResponse built from the incoming request, and take the overall count from the rows
 * themselves rather than from a separate count query.
 */
namespace Priletor.Online.BusinessLogic.Logic.Implementation.Location
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Abstract.Location;

    using Common.Paging;

    using DirectQuery.DirectQueries.Abstract;

    using DirectQuery.Filters;

    using Priletor.Online.DataAccess.SqlConverters.Location;

    using Priletor.Online.Models;

    using Task = System.Threading.Tasks.Task;

    public class LocListLogic : ILocListLogic
    {
        private readonly ILocationCodesQueries locationCodesQueries;

        private readonly ILocationListQueries _locationListQueries;

        public LocListLogic(ILocationCodesQueries locationCodesQueries, ILocationListQueries locationListQueries)
        {
            this.locationCodesQueries = locationCodesQueries;
            _locationListQueries = locationListQueries;
        }

        public async Task<PageResponse<LocListSyncModel>> GetLocListSyncInfoAsync(
            PageRequest<SyncFilter> request)
        {
            // The paging window, filter and IncludeTotal flag are forwarded unchanged. TotalCount
            // is read from the first row's Total, since every row carries the same total, and
            // becomes 0 when the page is empty.
            var result = await _locationListQueries.GetLocListSyncInfoAsync(request.Skip, request.Take, request.Filter, request.IncludeTotal);
            return new PageResponse<LocListSyncModel>(request)
            {
                TotalCount = result.FirstOrDefault()?.Total ?? 0,
                PageItems = result
            };
        }

        public async Task<PageResponse<LocListModel>> Search(PageRequest<LocListFilter> request)
        {
            var result = this.locationCodesQueries.GetPagingEngine(request.Skip, request.Take, request.SortField, request.SortOrder, request.Filter);

            // The total is read from the first row's Total, the same way as the sync path; the
            // rows are then mapped to models with ToModel.
            var totalRows = result.Select(lc => lc.Total).FirstOrDefault();

            return await Task.FromResult(new PageResponse<LocListModel>(request)
            {
                TotalCount = totalRows,
                PageItems = result.Select(i => i.ToModel())
            });
        }

        public async Task<IEnumerable<LocListModel>> Top(DateTime from, DateTime to, bool completedSamplesOnly, int limit)
        {
            // Pure pass-through: the date range, completed-samples flag and limit are interpreted
            // by the query.
            return await locationCodesQueries.Top(from, to, completedSamplesOnly, limit);
        }
    }
}
