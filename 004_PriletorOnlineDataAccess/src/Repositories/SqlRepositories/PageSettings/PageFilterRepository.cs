/*
 * Reads and stores each user's chosen filter fields for a page, which is found by a
 * case-insensitive name match, through an Entity Framework context obtained from the context
 * factory. One path lists every filter field a page offers. The others read, replace group by
 * group, or reset a user's saved filters to the page defaults. Labels come from the user's own
 * friendly field name, or else from the desktop alias whose field name matches. The field whose id
 * is sampleId always ends with no label. ResetFilter and GetUserFilterAsync work on the caller's
 * context, so rows saved by a reset are visible to the read that follows it.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    /// <summary>
    /// Each public method gets a fresh context from _contextFactory using the current connection
    /// info, so no context or entity state is kept between calls.
    /// </summary>
    public class PageFilterRepository : IPageFilterRepository
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IContextFactory _contextFactory;

        public PageFilterRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// Returns null rather than an empty list when no page matches. Otherwise it lists every
        /// field of the page that is not a user field and whose lowercased name is not in
        /// Constants.ExplorerColumnsExcluded, whether or not the user has saved it as a filter.
        /// </summary>
        public async Task<IEnumerable<PageFilterFieldModel>> GetAllFiltersAsync(int userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            var dbContext = _contextFactory.GetContextOnce(_applicationContext.ConnectionInfo);
            // Both sides are lowercased, so "Samples" and "samples" find the same page; if several
            // pages differ only by case, the first returned is used.
            var page = await dbContext.Pages.FirstOrDefaultAsync(x => x.Name.ToLower() == pageName.ToLower());

            if (page == null)
            {
                return null;
            }

            // The label is chosen inside the query: the FriendlyFieldName of the first UserFields
            // row belonging to userId, otherwise null, which marks the field for the alias
            // fallback below.
            var fields = await dbContext.PageFields
                                                .Where(x => x.PageId == page.Id && !x.Field.IsUserField && !Constants.ExplorerColumnsExcluded.Contains(x.Field.FieldName.ToLower()))
                                                .Select(x => new PageFilterFieldModel
                                                {
                                                    FieldId = x.Field.FieldName,
                                                    Type = x.Field.DisplayMode,
                                                    FieldName = x.Field.UserFields.Any(y => y.UserId == userId) ?
                                                    x.Field.UserFields.FirstOrDefault(y => y.UserId == userId).FriendlyFieldName : null
                                                })
                                                .ToListAsync();

            // Fields without a user label take the DisplayName of the first desktop alias whose
            // FieldName equals FieldId. This comparison runs in memory and is case-sensitive, so
            // FieldId "LOCATION" does not match alias "location"; with no match the label stays
            // null.
            foreach (var pageFilterField in fields.Where(x => x.FieldName == null))
            {
                pageFilterField.FieldName = desktopAliases.Any(y => y.FieldName == pageFilterField.FieldId) ?
                    desktopAliases.FirstOrDefault(y => y.FieldName == pageFilterField.FieldId).DisplayName :
                    null;
            }

            // Matched case-insensitively and applied after the alias step, so it overrides both a
            // user label and an alias label, but only for the first such field.
            var sampleIdFilter = fields.FirstOrDefault(x => x.FieldId.ToLower() == "sampleId".ToLower());

            if (sampleIdFilter != null)
            {
                sampleIdFilter.FieldName = null;
            }

            return fields;
        }

        /// <summary>
        /// Unlike GetAllFiltersAsync, a missing page throws ArgumentNullException naming pageName.
        /// A user with no saved rows for the page is first given the defaults, and those are saved,
        /// so a user who deselected every filter gets the defaults back on the next read.
        /// </summary>
        public async Task<IEnumerable<PageFilterFieldModel>> GetUserFiltersAsync(int userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            var dbContext = _contextFactory.GetContext(_applicationContext.ConnectionInfo);
            var page = await dbContext.Pages.Where(x => x.Name.ToLower() == pageName.ToLower()).FirstOrDefaultAsync();

            if (page == null)
            {
                throw new ArgumentNullException(nameof(pageName), "Specified page not found.");
            }

            var userFiltersExists = await dbContext.UserPageFilters.AnyAsync(x => x.UserId == userId && x.PageField.PageId == page.Id);

            if(!userFiltersExists)
            {
                await ResetFilter(userId, page.Id, dbContext);
            }

            return await GetUserFilterAsync(userId, page.Id, dbContext, desktopAliases);
        }

        /// <summary>
        /// Six request lists each drive one group of fields: a null list leaves that group
        /// untouched, while an empty list removes every saved filter in the group. For each group
        /// it deletes saved rows not named in the request and adds named fields not yet saved.
        /// Nothing is written until the single SaveChangesAsync at the end.
        /// </summary>
        public async Task UpdateUserFiltersAsync(int userId, string pageName, PageFilterModel model)
        {
            var dbContext = _contextFactory.GetContext(_applicationContext.ConnectionInfo);
            var page = await dbContext.Pages.FirstOrDefaultAsync(x => x.Name.ToLower() == pageName.ToLower());

            if (page == null)
            {
                throw new ArgumentNullException(nameof(pageName), "Specified page not found.");
            }

            // Loaded once into memory to map requested lowercased names to page field ids;
            // requested names that are not fields of this page are skipped without error.
            var pageFields = await dbContext.PageFields
                .Where(x => x.PageId == page.Id)
                .Select(x => new { x.Id, x.Field.FieldName })
                .ToListAsync();

            // Table names split the page's fields into groups: analysis fields come from these
            // tables, QA/QC batch fields from BATHEAD and collection group fields from the two CIM
            // tables, and all other tables form the sample group.
            var analysisFilterTables = new[] { "ANALYSIS", "RESULT" };
            var qaqcBatchFilterTable = "BATHEAD";
            var collectionGroupFilterTables = new[] { "CIM_CollectionGroups", "CIM_CollectionGroupSamples" };

            // Sample date filters are fields whose DisplayMode lowercases to "date" and whose
            // table is outside every other group, so this removal cannot touch analysis, batch or
            // collection group rows.
            if (model.SampleDateFilters != null)
            {
                var dateFilters = model.SampleDateFilters.Select(x => x.FieldId.ToLower()).ToArray();

                // The matching rows are loaded with ToList and only marked deleted here; they
                // leave the database at SaveChangesAsync.
                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.DisplayMode.ToLower() == "date" 
                    && !analysisFilterTables.Contains(x.PageField.Field.TableName) && x.PageField.Field.TableName != qaqcBatchFilterTable
                    && !collectionGroupFilterTables.Contains(x.PageField.Field.TableName) && !dateFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in dateFilters)
                {
                    // The lookup is by name over all fields of the page, so the group of the
                    // matched field is not checked when a row is added.
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    // The existence check queries the database by field name across the whole
                    // page, so a field already saved under any group is not added a second time.
                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        // Rows added by this method set CreatedOn in UTC and leave CreatedBy
                        // unset, unlike the default rows written by ResetFilter.
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // Sample field filters are the other half of the sample group: same table exclusions,
            // but DisplayMode is anything other than "date".
            if (model.SampleFieldFilters != null)
            {
                var fieldFilters = model.SampleFieldFilters.Select(x => x.FieldId.ToLower()).ToArray();

                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.DisplayMode.ToLower() != "date" 
                    && !analysisFilterTables.Contains(x.PageField.Field.TableName) && x.PageField.Field.TableName != qaqcBatchFilterTable
                    && !collectionGroupFilterTables.Contains(x.PageField.Field.TableName) && !fieldFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in fieldFilters)
                {
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // Analysis date filters are fields from ANALYSIS or RESULT whose DisplayMode ends with
            // "date", so a mode of "date" or "sampledate" counts here.
            if (model.AnalysisDateFilters != null)
            {
                var dateFilters = model.AnalysisDateFilters.Select(x => x.FieldId.ToLower()).ToArray();

                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.DisplayMode.EndsWith("date") 
                    && analysisFilterTables.Contains(x.PageField.Field.TableName) && !dateFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in dateFilters)
                {
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // The complement within the analysis tables: every mode that does not end with "date".
            if (model.AnalysisFieldFilters != null)
            {
                var fieldFilters = model.AnalysisFieldFilters.Select(x => x.FieldId.ToLower()).ToArray();

                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && !x.PageField.Field.DisplayMode.EndsWith("date")
                    && analysisFilterTables.Contains(x.PageField.Field.TableName) && !fieldFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in fieldFilters)
                {
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // BATHEAD fields form one group with no split by DisplayMode, so date and non-date
            // batch filters are replaced together.
            if (model.QaQcBatchFieldFilters != null)
            {
                var fieldFilters = model.QaQcBatchFieldFilters.Select(x => x.FieldId.ToLower()).ToArray();

                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.TableName == qaqcBatchFilterTable
                    && !fieldFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in fieldFilters)
                {
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // Collection group fields are likewise not split by DisplayMode.
            if (model.CollectionGroupFilters != null)
            {
                var fieldFilters = model.CollectionGroupFilters.Select(x => x.FieldId.ToLower()).ToArray();

                dbContext.UserPageFilters.RemoveRange(dbContext.UserPageFilters.Where(x => x.UserId == userId && x.PageField.PageId == page.Id && collectionGroupFilterTables.Contains(x.PageField.Field.TableName) 
                    && !fieldFilters.Contains(x.PageField.Field.FieldName.ToLower())).ToList());

                var itemsToAdd = new List<UserPageFilter>();

                foreach (var item in fieldFilters)
                {
                    var pageField = pageFields.FirstOrDefault(x => x.FieldName.ToLower() == item);

                    if (pageField != null && !dbContext.UserPageFilters.Any(x => x.UserId == userId && x.PageField.PageId == page.Id && x.PageField.Field.FieldName.ToLower() == item))
                    {
                        itemsToAdd.Add(new UserPageFilter { PageFieldId = pageField.Id, UserId = userId, CreatedOn = DateTime.UtcNow });
                    }
                }

                dbContext.UserPageFilters.AddRange(itemsToAdd);
            }

            // One save commits every group's removals and additions together, so a failure here
            // stores none of this call's changes.
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Throws like GetUserFiltersAsync when the page is missing, then discards every saved
        /// filter for the page, writes the defaults and returns them labelled.
        /// </summary>
        public async Task<IEnumerable<PageFilterFieldModel>> ResetUserFiltersAsync(int userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            var dbContext = _contextFactory.GetContext(_applicationContext.ConnectionInfo);
            var page = await dbContext.Pages.Where(x => x.Name.ToLower() == pageName.ToLower()).FirstOrDefaultAsync();

            if (page == null)
            {
                throw new ArgumentNullException(nameof(pageName), "Specified page not found.");
            }

            await ResetFilter(userId, page.Id, dbContext);

            return await GetUserFilterAsync(userId, page.Id, dbContext, desktopAliases);
        }

        /// <summary>
        /// Projects the user's saved rows for the page into models with the same labelling rules as
        /// GetAllFiltersAsync: the user's friendly name first, then the desktop alias, and finally
        /// a cleared sampleId label.
        /// </summary>
        private async Task<List<PageFilterFieldModel>> GetUserFilterAsync(int userId, int pageId, IPriletorDB dbContext, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            var items = await dbContext.UserPageFilters
                                            .Where(x => x.PageField.PageId == pageId && x.UserId == userId)
                                            .Select(x => new PageFilterFieldModel
                                            {
                                                FieldId = x.PageField.Field.FieldName,
                                                Type = x.PageField.Field.DisplayMode,
                                                FieldName = x.PageField.Field.UserFields.Any(y => y.UserId == userId) ?
                                                x.PageField.Field.UserFields.FirstOrDefault(y => y.UserId == userId).FriendlyFieldName : null
                                            })
                                            .ToListAsync();

            // Found before the alias step but cleared after it, so an alias cannot put a label
            // back on the sampleId field.
            var sampleIdFilter = items.FirstOrDefault(x => x.FieldId.ToLower() == "sampleId".ToLower());

            foreach (var pageFilterField in items.Where(x => x.FieldName == null))
            {
                pageFilterField.FieldName = desktopAliases.Any(y => y.FieldName == pageFilterField.FieldId) ?
                    desktopAliases.FirstOrDefault(y => y.FieldName == pageFilterField.FieldId).DisplayName :
                    null;
            }

            if(sampleIdFilter != null)
            {
                sampleIdFilter.FieldName = null;
            }

            return items;
        }

        /// <summary>
        /// Deletes and re-adds in the same save, so the user's saved set for the page becomes
        /// exactly the page fields flagged IsDefaultFilter. If the page has none, the user ends up
        /// with no rows, and GetUserFiltersAsync will reset again on its next call.
        /// </summary>
        private async Task ResetFilter(int userId, int pageId, IPriletorDB dbContext)
        {
            var pageFilters = await dbContext.UserPageFilters.Where(x => x.PageField.PageId == pageId && x.UserId == userId).ToArrayAsync();

            if (pageFilters.Any())
            {
                dbContext.UserPageFilters.RemoveRange(pageFilters);
            }

            // Default filters are found only through the IsDefaultFilter flag on page fields for
            // this page.
            var defaultFilters = await dbContext.PageFields.Where(x => x.IsDefaultFilter && x.PageId == pageId).ToListAsync();

            // CreatedOn uses local time here, and CreatedBy is the application context's UserId,
            // which can differ from the userId whose filters are being written.
            dbContext.UserPageFilters.AddRange(defaultFilters.Select(x => new UserPageFilter { PageFieldId = x.Id, UserId = userId, CreatedOn = DateTime.Now, CreatedBy = _applicationContext.UserId }));
            // Saves at once, unlike UpdateUserFiltersAsync, so GetUserFilterAsync, which runs next
            // on the same context, reads the new rows from the database.
            await dbContext.SaveChangesAsync();
        }
    }
}
