/*
 * Reads and updates user profiles stored as Userhead rows, pairing each with its optional
 * UserExtension row and turning both into UserProfileModel through UserProfileConverter. Most
 * methods open a context from ContextFactory with the application's connection info and convert
 * results inside the using block, before the context is disposed. Search builds one query from
 * ApplyFilter and then ApplySorting, counts the matches, pages them and loads roles per user.
 * GetByNameAsync also writes, inserting a missing extension row through EnsureUserExtensionExists.
 * Create and Delete throw NotSupportedException.
 */
using Priletor.Online.Common;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class UserProfileRepository : InitRepository, IUserProfileRepository
    {
        public UserProfileRepository(IApplicationContext appContext, IContextFactory contextFactory)
            : base(appContext, contextFactory) { }

        /// <summary>
        /// Both tables are loaded in full and matched in memory on UserExtension.Id ==
        /// Userhead.Unumber; a profile with no extension row passes null to the converter.
        /// </summary>
        public async Task<IEnumerable<UserProfileModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var userExtensions = await dbContext.UserExtensions.ToListAsync();
                return (await dbContext.Userheads.ToListAsync()).Select(up => UserProfileConverter.ToModel(up, userExtensions.FirstOrDefault(x => x.Id == up.Unumber))).ToList();
            }
        }

        /// <summary>
        /// Unlike the other reads, this one uses the caller's connection info; an empty ids array
        /// gives an empty list, and duplicate ids add no duplicate profiles.
        /// </summary>
        public async Task<IEnumerable<UserProfileModel>> GetByIdsAsync(ConnectionInfo connectionInfo, int[] ids)
        {
            using (var dbContext = ContextFactory.GetContext(connectionInfo))
            {
                var userExtensions = await dbContext.UserExtensions.Where(x => ids.Contains(x.Id)).ToListAsync();
                return (await dbContext.Userheads.Where(x => ids.Contains(x.Unumber)).ToListAsync()).Select(up => UserProfileConverter.ToModel(up, userExtensions.FirstOrDefault(x => x.Id == up.Unumber))).ToList();
            }
        }

        /// <summary>
        /// Two round trips: null comes back when no Userhead has this number, while a missing
        /// extension still yields a model built with a null extension.
        /// </summary>
        public async Task<UserProfileModel> GetByIdAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var userProfile = await dbContext.Userheads.FirstOrDefaultAsync(up => up.Unumber == id);
                if (userProfile == null)
                    return null;
                var userExtension = await dbContext.UserExtensions.FirstOrDefaultAsync(u => u.Id == userProfile.Unumber);
                return UserProfileConverter.ToModel(userProfile, userExtension);
            }
        }

        /// <summary>
        /// The entity found by key is tracked, so SaveChangesAsync writes the converter's changes
        /// together with the stamp fields set below.
        /// </summary>
        public async Task Update(UserProfileModel model)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var entity = await dbContext.Userheads.FindAsync(model.Id);
                if (entity != null)
                {
                    UserProfileConverter.PopulateEntity(model, entity);
                    // Moddate is what GetSyncInfoAsync compares against, so an update here makes
                    // the row show up in the next sync query.
                    entity.Moddate = System.DateTime.UtcNow;
                    entity.HSec = (int)ApplicationContext.Hsec;
                    await dbContext.SaveChangesAsync();
                }
                else
                    throw new ObjectNotFoundException($"No USERHEAD was found with the id: {model.Id}");
            }
        }

        public Task<UserProfileModel> Create(UserProfileModel model) => throw new System.NotSupportedException();

        public async Task<UserProfileModel> GetByNameAsync(string userName)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // Both sides are lowercased so the initials match without regard to case; if
                // several rows match, the query has no ordering that decides which one is
                // returned.
                var userProfile = await dbContext.Userheads.FirstOrDefaultAsync(u => u.Initials.ToLower() == userName.ToLower());
                if (userProfile == null)
                    return null;
                // Unlike GetByIdAsync, a missing extension is created and saved here, so the
                // returned model carries an extension.
                var userExtension = await EnsureUserExtensionExists(dbContext, userProfile.Unumber);
                return UserProfileConverter.ToModel(userProfile, userExtension);
            }
        }

        public Task Delete(int id) => throw new System.NotSupportedException();

        /// <summary>
        /// The count is taken after filtering but before paging: with 45 matches and Skip 20, Take
        /// 10, TotalCount is 45 and PageItems holds 10 profiles.
        /// </summary>
        public async Task<PageResponse<UserProfileModel>> Search(PageRequest<UserProfileFilter, UserProfileSortFields> request, string roleNameSort = null)
        {
            var pageItems = new List<UserProfileModel>();
            var result = new PageResponse<UserProfileModel>(request);

            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var query = dbContext.Userheads.AsQueryable();
                query = ApplyFilter(query, request.Filter);
                result.TotalCount = await query.CountAsync();
                query = ApplySorting(query, request, roleNameSort);

                if (request != null)
                {
                    query = query.Skip(request.Skip).Take(request.Take);
                }

                // Include brings each user's UserExtension back in the same query as the page of
                // users.
                var users = await query.Include(up => up.UserExtension).ToListAsync();
                var skipRoles = request.Filter?.SkipRoles == true;

                foreach (var user in users)
                {
                    // A separate roles query is built for each user on the page and handed to the
                    // converter while the context is still open; SkipRoles swaps it for an empty
                    // sequence.
                    var roles = skipRoles ? Enumerable.Empty<Role>().AsQueryable() : dbContext.Roles.Where(r => r.UserRoles.Any(ur => ur.UserId == user.Unumber));
                    pageItems.Add(UserProfileConverter.ToModelWithRoles(user, roles));
                }
                result.PageItems = pageItems;
            }
            return result;
        }

        /// <summary>
        /// A sort field takes precedence over roleNameSort, and with neither the users are ordered
        /// by Unumber, which keeps Skip/Take on an ordered query.
        /// </summary>
        private IQueryable<Userhead> ApplySorting(IQueryable<Userhead> query, PageRequest<UserProfileFilter, UserProfileSortFields> request, string roleNameSort = null)
        {
            var sortOrder = request.SortOrder;
            if (request.SortField.HasValue)
            {
                var sortField = request.SortField.Value;
                // For Ann Lee with initials AL the base value is "Ann Lee"; Trim removes the stray
                // space when a first or last name is empty, and any sort field other than the two
                // below sorts by this value.
                var sorted = query.Select(up => new { up, SortValue = (up.Firstname + " " + up.Lastname).Trim() });
                // FullName turns the value into "Ann Lee - AL", and Initials replaces it with
                // "AL".
                if (sortField == UserProfileSortFields.FullName)
                    sorted = sorted.Select(x => new { x.up, SortValue = x.SortValue + " - " + x.up.Initials });
                else if (sortField == UserProfileSortFields.Initials)
                    sorted = sorted.Select(x => new { x.up, SortValue = x.up.Initials });
                sorted = sortOrder == SortOrder.Asc ? sorted.OrderBy(x => x.SortValue) : sorted.OrderByDescending(x => x.SortValue);
                query = sorted.Select(x => x.up);
            }
            else if (!string.IsNullOrEmpty(roleNameSort))
            {
                // The sort key is whether the user holds the named role, so ascending order lists
                // users without that role first.
                var sorted = query.Select(up => new { up, SortValue = up.UserRoles.FirstOrDefault(ur => ur.Role.Name == roleNameSort) != null });
                sorted = sortOrder == SortOrder.Asc ? sorted.OrderBy(x => x.SortValue) : sorted.OrderByDescending(x => x.SortValue);
                query = sorted.Select(x => x.up);
            }
            else
            {
                query = query.OrderBy(x => x.Unumber);
            }
            return query;
        }

        /// <summary>
        /// Every filter that is set narrows the query further, so all conditions must hold at once.
        /// </summary>
        private IQueryable<Userhead> ApplyFilter(IQueryable<Userhead> query, UserProfileFilter filter)
        {
            if (filter == null)
                return query;
            if (!string.IsNullOrEmpty(filter.Name))
            {
                // Matches a lowercased substring of "first last", so "ann l" finds Ann Lee.
                query = query.Where(up => (up.Firstname.ToLower() + " " + up.Lastname.ToLower()).Contains(filter.Name.ToLower()));
            }
            if (!string.IsNullOrEmpty(filter.Initials))
            {
                query = query.Where(up => up.Initials.ToLower().Contains(filter.Initials.ToLower()));
            }
            if (!string.IsNullOrEmpty(filter.FullName))
            {
                // The searched text has the same "first last - initials" shape as the FullName
                // sort value, so "lee - al" finds Ann Lee with initials AL.
                query = query.Where(up => ((up.Firstname.ToLower() + " " + up.Lastname.ToLower()).Trim() + " - " + up.Initials.ToLower()).Contains(filter.FullName.ToLower()));
            }

            // apply included roles
            var includedRoleIds = filter.CheckedRoles?.Select(r => r.Id).ToArray();
            if (includedRoleIds != null && includedRoleIds.Any())
            {
                // A user must hold every checked role, not just one of them.
                query = query.Where(up => includedRoleIds.All(id => up.UserRoles.Any(ur => ur.RoleId == id)));
            }

            // apply excluded roles
            var excludedRoleIds = filter.UncheckedRoles?.Select(r => r.Id).ToArray();
            if (excludedRoleIds != null && excludedRoleIds.Any())
            {
                // A user holding any unchecked role is dropped.
                query = query.Where(up => !up.UserRoles.Any(ur => excludedRoleIds.Contains(ur.RoleId)));
            }
            return query;
        }

        /// <summary>
        /// Roles come from two paths: direct UserRoles and groups the user belongs to through
        /// Uresources rows of the user-group type.
        /// </summary>
        public async Task<UserProfileModel> GetByIdWithRolesAsync(int id)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var userRoles = dbContext.Roles.Where(r => r.UserRoles.Any(ur => ur.UserId == id));
                var groupRoles = (from r in dbContext.Roles
                                  join gr in dbContext.GroupRoles on r.Id equals gr.RoleId
                                  join g in dbContext.Ogroups on gr.GroupName equals g.Groupname
                                  join ur in dbContext.Uresources on g.Groupname equals ur.Urvalue
                                  join up in dbContext.Userheads on ur.Unumber equals up.Unumber
                                  where ur.Urtype == Constants.UserResourceType_UserGroup && up.Unumber == id
                                  select r);
                // Distinct keeps a role reachable both directly and through a group only once;
                // roles are read even when the user turns out not to exist.
                var roles = userRoles.Concat(groupRoles).Distinct().ToList();
                var userProfile = (await dbContext.Userheads.Where(up => up.Unumber == id).Take(1).ToListAsync()).FirstOrDefault();
                return userProfile != null ? UserProfileConverter.ToModelWithRoles(userProfile, roles) : null;
            }
        }

        /// <summary>
        /// With no date every profile is returned, otherwise only rows whose Moddate is strictly
        /// later; extensions are not loaded, so each model gets a null extension.
        /// </summary>
        public async Task<IEnumerable<UserProfileModel>> GetSyncInfoAsync(System.DateTime? modified)
        {
            var context = ContextFactory.GetContextOnce(ApplicationContext.ConnectionInfo);
            if (modified != null)
                return (await context.Userheads.Where(u => u.Moddate > modified).ToListAsync()).Select(u => UserProfileConverter.ToModel(u, null));
            return (await context.Userheads.ToListAsync()).Select(u => UserProfileConverter.ToModel(u, null));
        }

        /// <summary>
        /// A missing row is created with Id and CreatedBy both set to the user's number and saved
        /// at once, so the returned entity is already stored.
        /// </summary>
        private async Task<UserExtension> EnsureUserExtensionExists(IPriletorDB dbContext, int userId)
        {
            var userExtension = await dbContext.UserExtensions.FirstOrDefaultAsync(u => u.Id == userId);
            if (userExtension == null)
            {
                var newUp = dbContext.UserExtensions.Create();
                var newUpModel = new UserExtensionModel()
                {
                    CreatedBy = userId,
                    CreatedOn = System.DateTime.UtcNow,
                    Id = userId
                };
                UserExtensionConverter.PopulateNewEntity(newUpModel, newUp);
                userExtension = dbContext.UserExtensions.Add(newUp);
                await dbContext.SaveChangesAsync();
            }
            return userExtension;
        }

        /// <summary>
        /// Direct roles are checked first; the group table is queried only when the user has none.
        /// </summary>
        public async Task<bool> UserHasRolesOrGroups(int userId)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                bool hasRoles = await dbContext.UserRoles.AnyAsync(x => x.UserId == userId);
                if (!hasRoles)
                    hasRoles = await dbContext.UserGroups.AnyAsync(x => x.UserId == userId);
                return hasRoles;
            }
        }
    }
}
