/*
 * Declares dashboard lookup, the out-of-box default, per-user paged search, and create, update,
 * delete and copy operations.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IDashboardLogic
	{
		Task<DashboardModel> GetByIdAsync(int id);

		Task<DashboardModel> GetOutOfBox();

		Task<PageResponse<DashboardModel>> Search(int userId, PageRequest<DashboardFilter> request);

		Task<DashboardModel> Create(DashboardModel model);

		Task Update(DashboardModel model);

		Task Delete(int id);

		/// <summary>
		/// Takes the source dashboard id and the name for the copy, and returns the new dashboard.
		/// </summary>
		Task<DashboardModel> Copy(int id, string name);
	}
}
