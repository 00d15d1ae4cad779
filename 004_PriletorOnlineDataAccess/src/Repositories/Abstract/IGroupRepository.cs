/*
 * Group models with name lookup and paged search; the filter may be passed beside the page request
 * or carried inside a typed request.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.Paging;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IGroupRepository : IBaseRepository<GroupRepoModel>
    {
        Task<GroupRepoModel> GetByNameAsync(string name);

        Task<PageResponse<GroupRepoModel>> Search(PageRequest request, GroupFilter filter);
        Task<PageResponse<GroupRepoModel>> Search(PageRequest<GroupFilter> request);
    }
}
