/*
 * Looks up group-user records by group name, passing the call to the same repository that the base
 * class is given.
 */
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class GroupUserLogic : BaseLogic<GroupUserModel>, IGroupUserLogic
    {
        /// <summary>
        /// The repository held by this instance.
        /// </summary>
        private IGroupUserRepository groupUserRepository;

        public GroupUserLogic(IApplicationContext appContext, IGroupUserRepository repository) : base(appContext, repository)
        {
            groupUserRepository = repository;
        }

        /// <summary>
        /// Awaited and returned as is; the name is not checked here.
        /// </summary>
        public async Task<GroupUserModel> GetByGroupNameAsync(string name)
        {
            return await groupUserRepository.GetByGroupNameAsync(name);
        }
    }
}
