/*
 * Builds dashboard queries for the current user and projects them into DashboardModel objects,
 * using a context obtained from the base repository. GetOutOfBox reads the dashboard owned by the
 * out-of-box user id. GetPagingEngine first narrows dashboards by ownership and sharing through
 * ApplyFilter, then orders them either by the user's most recent views or by name, and wraps the
 * projection in a PagingEngine. ResetDefault clears the default flag on the current user's
 * dashboards.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data.Entity;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Utils;

using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    /// <summary>
    /// DB dashboard repository.
    /// </summary>
    public class DashboardRepository : BaseRepository<Dashboard>, IDashboardRepository
    {
        /// <summary>
        /// Read for the current user id when computing IsPrivate in GetPagingEngine and when
        /// selecting dashboards in ResetDefault.
        /// </summary>
        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardRepository"/> class.
        /// </summary>
        /// <param name="contextFactory">Context factory.</param>
        /// <param name="applicationContext">Application context.</param>
        public DashboardRepository(IContextFactory contextFactory, IApplicationContext applicationContext) : base(contextFactory, applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        /// <summary>
        /// Returns out of box dashboard.
        /// </summary>
        public async Task<DashboardModel> GetOutOfBox()
        {
            // The flags are fixed because only out-of-box dashboards can match; the result is null
            // when none exists, and with several matches and no ordering, which one is returned is
            // not determined.
            return await GetContext(false)
                .Dashboards.Where(d => d.UserId == Constants.OutOfBoxDashboardUserId)
                .Select(d => new DashboardModel
                {
                    Id = d.Id,
                    Name = d.Name,
                    UserId = d.UserId,
                    IsDefault = d.IsDefault,
                    IsShared = d.IsShared,
                    IsPrivate = false,
                    IsOutOfBox = true
                })
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Gets paging engine.
        /// </summary>
        /// <param name="userId">User Id.</param>
        /// <param name="take">Turn off client side paging.</param>
        public IPagingEngine<DashboardModel> GetPagingEngine(int? userId, int take = 0, DashboardFilter filter = null)
        {
            var ctx = GetContext();
            var query = ctx.Dashboards.AsQueryable();
            // Visibility and name filtering run before any ordering, so the last-viewed branch
            // below only sees dashboards the filter already allows.
            query = ApplyFilter(query, userId, filter);

            if (filter != null && filter.ShowLastViewed)
            {
                var objectType = EntityType.Dashboard.GetTitle();
                // Collapses the user's dashboard view records to one row per object, keeping the
                // latest time; views of dashboard 5 at 10:00 and 12:00 become one row with 12:00.
                var lastViewed = ctx.LastViewedObjects.Where(lv => lv.ObjectType == objectType && lv.UserId == userId)
                    .GroupBy(lv => new
                    {
                        lv.ObjectId,
                        lv.ObjectType,
                        lv.UserId
                    })
                    .Select(g => new
                    {
                        g.Key.ObjectId,
                        g.Key.ObjectType,
                        g.Key.UserId,
                        ViewedOn = g.Max(x => x.ViewedOn)
                    });

                // Count runs a database query right away; when the user has viewed no dashboards,
                // only out-of-box dashboards remain and no ordering is applied in this branch.
                if (lastViewed.Count() == 0)
                {
                    query = query.Where(x => x.UserId == Constants.OutOfBoxDashboardUserId);
                }
                else
                {
                    // Because lastViewed holds at most one row per ObjectId, FirstOrDefault picks
                    // that row. Dashboards never viewed get a null ViewedOn and are dropped, and
                    // the rest are sorted newest view first, with ties broken by name.
                    query = query.GroupJoin(lastViewed, d => d.Id, lv => lv.ObjectId, (d, lv) => new
                    {
                        d,
                        lv
                    })
                    .Select(x => new
                    {
                        d = x.d,
                        ViewedOn = x.lv.FirstOrDefault().ViewedOn
                    })
                    .Where(x => x.ViewedOn != null)
                    .OrderByDescending(x => x.ViewedOn)
                    .ThenBy(x => x.d.Name)
                    .Select(x => x.d);
                }
            }
            else
            {
                // Without the last-viewed option, results are listed alphabetically.
                query = query.OrderBy(x => x.Name);
            }

            // IsPrivate compares with applicationContext.UserId, not the userId argument, so the
            // two can disagree when a different user id is passed. Paging always starts at offset
            // 0, and take defaults to 0.
            return new PagingEngine<DashboardModel>(query.Select(d => new DashboardModel
            {
                Id = d.Id,
                Name = d.Name,
                UserId = d.UserId,
                IsDefault = d.IsDefault,
                IsShared = d.IsShared,
                IsPrivate = d.UserId == applicationContext.UserId,
                IsOutOfBox = d.UserId == Constants.OutOfBoxDashboardUserId
            }), skip: 0, take: take);
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <returns>The filter.</returns>
        /// <param name="query">Query.</param>
        /// <param name="userId">User identifier.</param>
        /// <param name="filter">Filter.</param>
        private IQueryable<Dashboard> ApplyFilter(IQueryable<Dashboard> query, int? userId, DashboardFilter filter)
        {
            // With no filter, the else branch applies the default visibility: the user's own
            // dashboards, shared ones and out-of-box ones.
            if (filter != null)
            {
                // IsPrivate takes precedence; when it has a value, IsSharedByMe is ignored.
                if (filter.IsPrivate.HasValue)
                {
                    if (filter.IsPrivate == true)
                    {
                        query = query.Where(d => d.UserId == userId);
                    }
                    else if (filter.IsPrivate == false)
                    {
                        // A false IsPrivate means dashboards other users shared, plus out-of-box
                        // ones.
                        query = query.Where(d => d.IsShared && d.UserId != userId || d.UserId == Constants.OutOfBoxDashboardUserId);
                    }
                }
                else if(filter.IsSharedByMe.HasValue)
                {
                    if (filter.IsSharedByMe.Value)
                    {
                        // Only the user's own dashboards that are marked as shared.
                        query = query.Where(d => d.IsShared && d.UserId == userId);
                    }
                    else
                    {
                        // A false IsSharedByMe gives the same result as the default visibility.
                        query = query.Where(d => d.UserId == userId || d.IsShared || d.UserId == Constants.OutOfBoxDashboardUserId);
                    }
                }
                else
                {
                    query = query.Where(d => d.UserId == userId || d.IsShared || d.UserId == Constants.OutOfBoxDashboardUserId);
                }
                if (!string.IsNullOrEmpty(filter.Name))
                {
                    // Lowercasing both sides makes this a case-insensitive substring match,
                    // combined with the visibility condition chosen above.
                    query = query.Where(d => d.Name.ToLower().Contains(filter.Name.ToLower()));
                }
            }
            else
            {
                query = query.Where(d => d.UserId == userId || d.IsShared || d.UserId == Constants.OutOfBoxDashboardUserId);
            }

            return query;
        }

        public async Task ResetDefault()
        {
            // Selects by applicationContext.UserId, so only the current user's default dashboards
            // are affected.
            var defaultDashboards = await GetContext(false).Dashboards.Where(x => x.UserId == applicationContext.UserId && x.IsDefault).ToListAsync();
            foreach (var dashboard in defaultDashboards)
            {
                // Only the loaded entities are changed; this method makes no save call.
                dashboard.IsDefault = false;
            } 
        }
    }
}
