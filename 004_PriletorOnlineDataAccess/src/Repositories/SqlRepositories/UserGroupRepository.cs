/*
 * Reads a user's group memberships. GetByUserIdAsync opens a context from the factory with the
 * application's connection info. It runs one group-join query that links the user to groups
 * through user resource rows, then hands the user and the groups to UserGroupConverter. Every
 * other member throws NotSupportedException.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class UserGroupRepository : InitRepository, IUserGroupRepository
    {
        public UserGroupRepository(IApplicationContext appContext, IContextFactory contextFactory) 
            : base(appContext, contextFactory)
        {
        }

        public Task<UserGroupModel> Create(UserGroupModel model)
        {
            throw new System.NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new System.NotSupportedException();
        }

        public Task<IEnumerable<UserGroupModel>> GetAllAsync()
        {
            throw new System.NotSupportedException();
        }

        public Task<UserGroupModel> GetByIdAsync(int id)
        {
            throw new System.NotSupportedException();
        }

        public async Task<UserGroupModel> GetByUserIdAsync(int userId)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Groups are tied to resources when the group name equals the resource value, and
                // only resources of the user-group type count. Each user row then collects the
                // matches whose resource number equals its own, so a user with no memberships
                // still yields a row with an empty group list.
                var result = await dbContext.Userheads
                    .GroupJoin(dbContext.Ogroups
                            .Join(dbContext.Uresources, g => g.Groupname, res => res.Urvalue,
                                (g, res) => new { g, res })
                            .Where(x => x.res.Urtype == Constants.UserResourceType_UserGroup),
                        up => up.Unumber, ug => ug.res.Unumber,
                        (up, ug) => new { UserProfile = up, UserGroups = ug })
                    .Where(x => x.UserProfile.Unumber == userId)
                    .FirstOrDefaultAsync();

                // Null means no user row had the given number. Otherwise the groups are sorted by
                // description before conversion.
                return result == null ?
                    null :
                    UserGroupConverter.ToModel(result.UserProfile, result.UserGroups
                        .Select(x => x.g)
                        .OrderBy(g => g.Groupdescr));
            }
        }

        public Task Update(UserGroupModel model)
        {
            throw new System.NotSupportedException();
        }
    }
}
