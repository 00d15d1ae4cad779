/*
 * Reads user groups from the database and converts each entity to a GroupRepoModel through
 * GroupConverter. Every read opens its own context from ContextFactory with the application's
 * connection info and disposes it before returning. Create, Delete, GetByIdAsync and Update throw
 * NotSupportedException, so only reads are available. Search builds one query in a fixed order:
 * name and role filters, a total count, sorting, then paging. It then loads the roles of each
 * group on the page with a separate query.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.Filters;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories
{
    public class GroupRepository : InitRepository, IGroupRepository
    {
        public GroupRepository(IApplicationContext appContext, IContextFactory contextFactory) : base(appContext, contextFactory)
        {
        }

        public Task<GroupRepoModel> Create(GroupRepoModel model)
        {
            throw new NotSupportedException();
        }

        public Task Delete(int id)
        {
            throw new NotSupportedException();
        }

        public async Task<IEnumerable<GroupRepoModel>> GetAllAsync()
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // ToListAsync loads every row while the context is still open. The Select that
                // follows is deferred and runs over that in-memory list whenever the caller
                // enumerates it.
                var groups = await dbContext.Ogroups.ToListAsync();
                return groups.Select(g => GroupConverter.ToModel(g));
            }
        }

        public Task<GroupRepoModel> GetByIdAsync(int id)
        {
            throw new NotSupportedException();
        }

        public async Task<GroupRepoModel> GetByNameAsync(string name)
        {
            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                // FirstOrDefaultAsync yields null when no group has that name, and that null is
                // passed straight to GroupConverter.ToModel.
                return GroupConverter.ToModel(await dbContext.Ogroups.FirstOrDefaultAsync(g => g.Groupname == name));
            }
        }

        public async Task<PageResponse<GroupRepoModel>> Search(PageRequest<GroupFilter> request)
        {
            // Delegates to the overload below, passing the request together with its own filter.
            return await Search(request, request.Filter);
        }

        public async Task<PageResponse<GroupRepoModel>> Search(PageRequest request, GroupFilter filter)
        {
            List<GroupRepoModel> groupModels = new List<GroupRepoModel>();
            PageResponse<GroupRepoModel> response = new PageResponse<GroupRepoModel>(request);

            using (var dbContext = ContextFactory.GetContext(ApplicationContext.ConnectionInfo))
            {
                var groups = dbContext.Ogroups.AsQueryable();

                // Filter
                if (filter != null)
                {
                    // Filter Name
                    if (!string.IsNullOrEmpty(filter.Name))
                    {
                        // Both sides are lowercased, so this is a case-insensitive substring
                        // match; for example, filter "adm" matches "Admins".
                        groups = groups.Where(g => g.Groupname.ToLower().Contains(filter.Name.ToLower()));
                    }

                    // Filter Included Roles
                    if (filter != null)
                    {
                        int[] includedRoleIds = filter.CheckedRoles?.Select(r => r.Id).ToArray();
                        if (includedRoleIds != null && includedRoleIds.Any())
                        {
                            // A group is kept only if it has every checked role. With checked ids
                            // {1,2}, a group holding roles {1,2,3} passes, while one holding only
                            // {1} is dropped.
                            groups = groups.Where(g =>
                                includedRoleIds.All(id => g.GroupRoles.Any(gr => gr.RoleId == id)));
                        }

                        // Filter Excluded Roles
                        int[] excludedRoleIds = filter.UncheckedRoles?.Select(r => r.Id).ToArray();
                        if (excludedRoleIds != null && excludedRoleIds.Any())
                        {
                            // A group is dropped if it holds any of the unchecked roles, whatever
                            // else it holds.
                            groups = groups.Where(g =>
                                !g.GroupRoles.Any(gr => excludedRoleIds.Contains(gr.RoleId)));
                        }

                    }

                }

                // Set Totals
                response.TotalCount = await groups.CountAsync();

                // Sort
                if (request != null)
                {
                    // TotalCount was taken after filtering but before paging, so it counts matches
                    // across all pages. When no sort field is given, the query sorts by name
                    // ascending, which gives Skip a defined order.
                    if (string.IsNullOrEmpty(request.SortField))
                    {
                        groups = groups.OrderBy(g => g.Groupname);
                    }
                    else if (string.Compare(request.SortField, GroupSortFields.Name.GetTitle(), true,
                        CultureInfo.InvariantCulture) == 0)
                    {
                        // A sort field equal to the Name title, compared case-insensitively, sorts
                        // by group name. Any SortOrder other than Asc sorts descending.
                        groups = request.SortOrder == SortOrder.Asc
                            ? groups.OrderBy(g => g.Groupname)
                            : groups.OrderByDescending(g => g.Groupname);
                    }
                    else
                    {
                        // Any other sort field is treated as a role name. Each group is keyed by
                        // whether it holds a role with that name, so ascending order puts groups
                        // without the role first. Groups with the same key have no further
                        // ordering.
                        var sortedGroups = groups.Select(g => new { g = g, SortValue = g.GroupRoles.FirstOrDefault(gr => gr.Role.Name == request.SortField) != null });
                        sortedGroups = request.SortOrder == SortOrder.Asc
                            ? sortedGroups.OrderBy(x => x.SortValue)
                            : sortedGroups.OrderByDescending(x => x.SortValue);
                        groups = sortedGroups.Select(x => x.g);
                    }

                }

                // Skip & Take
                if (request != null)
                {
                    // Paging comes last, so it cuts the filtered and sorted sequence; for example,
                    // Skip 20 with Take 10 returns the third page of ten.
                    groups = groups.Skip(request.Skip).Take(request.Take);
                }

                // Load Items
                var groupsList = await groups.ToListAsync();

                foreach (var group in groupsList)
                {
                    // Runs one query per group inside the open context, finding GroupRoles rows
                    // whose group name matches case-insensitively rather than going through the
                    // GroupRoles navigation used by the filters.
                    var roles = dbContext.GroupRoles.Where(g => g.GroupName.ToLower() == group.Groupname.ToLower()).Select(g => g.Role).ToList();
                    groupModels.Add(GroupConverter.ToModelWithRoles(group,roles));
                }

                // PageItems holds only the current page, while TotalCount covers every match.
                response.PageItems = groupModels;
            }
            return response;
        }

        public Task Update(GroupRepoModel model)
        {
            throw new NotSupportedException();
        }
    }
}
