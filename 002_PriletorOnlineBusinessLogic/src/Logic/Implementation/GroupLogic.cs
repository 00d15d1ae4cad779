/*
 * Runs paged group searches by handing each request straight to the group repository, which does
 * the filtering and paging. The repository goes to the base class and is also kept here under its
 * own interface, so that its search methods can be reached.
 */
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class GroupLogic : BaseLogic<GroupRepoModel>, IGroupLogic
    {
        private readonly IGroupRepository groupRepository;

        public GroupLogic(IApplicationContext appContext, IGroupRepository repository)
            : base(appContext, repository)
        {
            this.groupRepository = repository;
        }

        /// <summary>
        /// Takes the filter separately from the paging request, where the other overload carries it
        /// inside.
        /// </summary>
        public async Task<PageResponse<GroupRepoModel>> Search(PageRequest request, GroupFilter search)
        {
            return await this.groupRepository.Search(request, search);
        }

        public async Task<PageResponse<GroupRepoModel>> Search(PageRequest<GroupFilter> request)
        {
            return await this.groupRepository.Search(request);
        }
    }
}
