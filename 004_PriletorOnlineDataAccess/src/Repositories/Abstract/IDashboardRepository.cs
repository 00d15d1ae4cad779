/*
 * Dashboard entity store plus an out-of-box DashboardModel, a paging engine over an optional user
 * id, take and filter, and a reset to default.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IDashboardRepository : IBaseRep<Entities.Dashboard>
    {
        Task<DashboardModel> GetOutOfBox();
        IPagingEngine<DashboardModel> GetPagingEngine(int? userId, int take = 0, DashboardFilter filter = null);

        Task ResetDefault();
    }
}
