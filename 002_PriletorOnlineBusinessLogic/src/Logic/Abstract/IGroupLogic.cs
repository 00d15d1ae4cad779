/*
 * Declares paged group search, taking the filter either beside a plain page request or inside a
 * typed one.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
	public interface IGroupLogic
	{
		Task<PageResponse<GroupRepoModel>> Search(PageRequest request, GroupFilter search);
		Task<PageResponse<GroupRepoModel>> Search(PageRequest<GroupFilter> request);
	}
}
