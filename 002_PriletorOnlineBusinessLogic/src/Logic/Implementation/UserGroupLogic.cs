/*
 * Looks up a user's group by user id by forwarding to IUserGroupRepository. All other behaviour
 * comes from BaseLogic, which receives the same repository.
 */
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.Models;
using System;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class UserGroupLogic : BaseLogic<UserGroupModel>, IUserGroupLogic
    {
        /// <summary>
        /// A typed copy of the base repository, kept so GetByUserIdAsync is reachable.
        /// </summary>
        private readonly IUserGroupRepository userGroupRepository;

        public UserGroupLogic(IApplicationContext appContext, IUserGroupRepository repository)
            : base(appContext, repository)
        {
            userGroupRepository = repository;
        }

        public async Task<UserGroupModel> GetByUserIdAsync(int userId)
        {            
            return await userGroupRepository.GetByUserIdAsync(userId);
        }
    }
}
