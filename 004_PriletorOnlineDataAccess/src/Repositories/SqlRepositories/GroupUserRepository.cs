/*
 * Builds the member list of a named group by matching user resource records to groups. Only
 * GetByGroupNameAsync reads data; every other member throws NotSupportedException. It opens its
 * own context from the factory and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class GroupUserRepository : InitRepository, IGroupUserRepository
    {
        public GroupUserRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory)
        {
        }

        public Task<GroupUserModel> Create(GroupUserModel model)
        {
            throw new NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<GroupUserModel>> GetAllAsync()
        {
            throw new NotSupportedException();
        }

        public async Task<GroupUserModel> GetByGroupNameAsync(string name)
        {
            using (IPriletorDB dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Pairs each user head with its resources on Unumber and keeps only resources of
                // the user-group type, whose Urvalue holds a group name. This query is only
                // composed here and runs as part of the group join below.
                var userResources = dbContext.Userheads.Join(dbContext.Uresources,
                        up => up.Unumber,
                        res => res.Unumber,
                        (up, res) => new { UserProfile = up, UserExtension = up.UserExtension, UserResource = res })
                    .Where(x => x.UserResource.Urtype == Constants.UserResourceType_UserGroup);

                // The group join keeps a group even when no resource names it. An existing group
                // with no members therefore gets an empty user list, while an unknown name gets
                // null.
                var entity = await dbContext.Ogroups
                    .GroupJoin(userResources, g => g.Groupname, ur => ur.UserResource.Urvalue, (g, ur) => new { Group = g, UserResources = ur })
                    .Where(x => x.Group.Groupname == name)
                    .FirstOrDefaultAsync();

                // Users are ordered by full name, then initials. Firstname Ann, an empty Lastname
                // and Initials AB give the key "Ann - AB", because the trim removes the trailing
                // space.
                return entity is null ?
                    null :
                    GroupUserConverter.ToModel(entity.Group,
                        entity.UserResources.Select(x => x.UserProfile).OrderBy(u => $"{u.Firstname} {u.Lastname}".Trim() + " - " + u.Initials));
            }
        }

        public Task<GroupUserModel> GetByIdAsync(int id)
        {
            throw new NotSupportedException();
        }

        public Task Update(GroupUserModel model)
        {
            throw new NotSupportedException();
        }
    }
}
