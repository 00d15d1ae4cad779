/*
 * Builds the column layout for a named page and deletes or reads the columns tied to it. GetAsync
 * returns the user's saved layout when one exists for that page; otherwise it returns the page's
 * default fields, where the two WQ Manager pages take fixed positions from the two dictionaries
 * above the constructor. DeleteRange removes a user's saved layout for one page, and on the
 * Explorer page also all of that user's field aliases. GetPersistentColumns returns the sampleId
 * column, plus analysisCode on the analysis page, for the pages that keep them. Each method works
 * through a single context taken from GetContext.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
using Priletor.Online.DataAccess.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    /// <summary>
    /// Represents the class for user page field.
    /// </summary>
    public class UserPageFieldRepository : BaseRepository<UserPageField>, IUserPageFieldRepository
    {
        // Order sample/sample task fields in configure headers
        private readonly Dictionary<string, int> wqmanagerSampleFields = new Dictionary<string, int>
        {
            { "sampleId", 1 },
            { "locationCode", 2 },
            { "sample_customer", 3 },
            { "reqTime", 4 },
            { "collected", 5 },
            { "sampleDepartment", 6 },
            { "logBatch", 7 },
            { "modified", 8 }
        };

        // Order analysis/analysis task fields in configure headers
        private readonly Dictionary<string, int> wqmanagerAnalysisFields = new Dictionary<string, int>
        {
            { "sampleId", 1 },
            { "analysisCode", 2 },
            { "locationCode", 3 },
            { "analysis_assign_anl", 4 },
            { "analysis_assign_inst", 5 },
            { "duedate", 6 },
            { "analysisDueDate", 7 },
            { "overAllDueDate", 8 },
            { "collected", 9 },
            { "submitted", 10 },
            { "qaQcBatched", 11 },
            { "qaQcBatchId", 12 },
            { "analysis_amoddate", 13 },
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPageFieldRepository" /> class.
        /// </summary>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="applicationContext">The application context.</param>
        public UserPageFieldRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
            : base(contextFactory, applicationContext)
        {
        }

        /// <summary>
        /// Gets the asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="pageName">The page name.</param>
        /// <param name="desktopAliases">desktop alias fields</param>
        /// <returns>
        /// Priletor.Online.Models.UserPageFieldModel.
        /// </returns>
        public async Task<IEnumerable<UserPageFieldModel>> GetAsync(int? userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases)
        {
            // The base GetContext turns off lazy loading and proxy creation, so navigation
            // properties used below are filled only through the explicit Include calls.
            IPriletorDB dbContext = GetContext();

            string sampleIdName = "sampleId";
            string wqManagerSamplePageName = CustomizablePage.WqManagerSample.GetTitle();
            string wqManagerAnalysisPageName = CustomizablePage.WqManagerAnalysis.GetTitle();
            // Keys are the exact page titles, and the lookup on pageName below uses the
            // dictionary's default case-sensitive comparer, while the page itself is found
            // case-insensitively.
            Dictionary<string, Dictionary<string, int>> orderForWQM = new Dictionary<string, Dictionary<string, int>>()
            {
                { wqManagerSamplePageName, wqmanagerSampleFields },
                { wqManagerAnalysisPageName, wqmanagerAnalysisFields },
            };

            // An unknown page name yields null rather than an empty collection, so callers must
            // check for null.
            var page = await dbContext.Pages.FirstOrDefaultAsync(x => x.Name.ToLower() == pageName.ToLower());
            if (page == null)
            {
                return null;
            }

            if (userId.HasValue)
            {
                // A saved layout counts as present when the user has at least one UserPageField
                // row on this page; a null userId or no rows falls through to the defaults below.
                if (dbContext.UserPageFields.Any(ps => ps.UserId == userId && ps.PageField.PageId == page.Id))
                {
                    // Include loads Field and its UserFields so the projection can run in memory.
                    // Fields listed in Constants.ExplorerColumnsExcluded are dropped by lowercased
                    // name, and sampleId is dropped except on the two WQ Manager pages. Rows keep
                    // the user's stored OrderNumber order.
                    var updatedUserFields = await dbContext.UserPageFields
                                .Include(ps => ps.PageField.Field.UserFields)
                                .Where(ps => ps.PageField.PageId == page.Id
                                          && ps.UserId == userId
                                          && !Constants.ExplorerColumnsExcluded.Contains(ps.PageField.Field.FieldName.ToLower())
                                          && (pageName.Equals(wqManagerSamplePageName) || pageName.Equals(wqManagerAnalysisPageName) || ps.PageField.Field.FieldName != sampleIdName))
                                .OrderBy(ps => ps.OrderNumber)
                                .ToListAsync();

                    // FriendlyFieldName prefers the user's own UserField alias, then a desktop
                    // alias with the same FieldName, then the field's default name. For example,
                    // with no user alias and a desktop alias "Site" for locationCode, it becomes
                    // "Site" and IsDesktopFieldName is true. UserFieldName skips the user alias.
                    // The Select is not materialised, so desktopAliases is read when the caller
                    // enumerates.
                    return updatedUserFields.Select(x =>
                        new UserPageFieldModel
                        {
                            FriendlyFieldName = x.PageField.Field.UserFields.Any(y => y.UserId == userId)
                                ? x.PageField.Field.UserFields.FirstOrDefault(y => y.UserId == userId).FriendlyFieldName
                                : desktopAliases.Any(y => y.FieldName == x.PageField.Field.FieldName)
                                    ? desktopAliases.First(y => y.FieldName == x.PageField.Field.FieldName).DisplayName
                                    : x.PageField.Field.FriendlyFieldName,
                            OrderNumber = x.OrderNumber,
                            PageFieldId = x.PageFieldId,
                            DisplayMode = x.PageField.Field.DisplayMode,
                            DataType = x.PageField.Field.DataType,
                            FieldName = x.PageField.Field.FieldName,
                            IsUserField = x.PageField.Field.IsUserField,
                            UserFieldName = desktopAliases.Any(y => y.FieldName == x.PageField.Field.FieldName)
                                ? desktopAliases.First(y => y.FieldName == x.PageField.Field.FieldName).DisplayName
                                : x.PageField.Field.FriendlyFieldName,
                            IsDesktopFieldName = !x.PageField.Field.UserFields.Any(y => y.UserId == userId) &&
                                                 desktopAliases.Any(y => y.FieldName == x.PageField.Field.FieldName),
                        });
                }
            }

            // Default layout: only IsDefault fields, with the same exclusions, read in UpdatedOn
            // order. On the WQ Manager pages each field's OrderNumber comes from the fixed
            // dictionary, and the indexer throws KeyNotFoundException for a default field not
            // listed there. On other pages the position is index + 1, so three fields read in
            // UpdatedOn order get 1, 2 and 3. The final OrderBy applies the dictionary positions.
            return (await dbContext.PageFields
                .Include(ps => ps.Field)
                .Where(ps => ps.PageId == page.Id
                          && ps.IsDefault
                          && !Constants.ExplorerColumnsExcluded.Contains(ps.Field.FieldName.ToLower())
                          && (pageName.Equals(wqManagerSamplePageName) || pageName.Equals(wqManagerAnalysisPageName) || ps.Field.FieldName != sampleIdName))
                .OrderBy(ps => ps.UpdatedOn)
                .ToListAsync())
                .Select((x, index) => new UserPageFieldModel
                {
                    FriendlyFieldName = desktopAliases.Any(y => y.FieldName == x.Field.FieldName) ? desktopAliases.First(y => y.FieldName == x.Field.FieldName).DisplayName : x.Field.FriendlyFieldName,
                    OrderNumber = orderForWQM.ContainsKey(pageName) ? orderForWQM[pageName][x.Field.FieldName] : index + 1,
                    PageFieldId = x.Id,
                    DisplayMode = x.Field.DisplayMode,
                    DataType = x.Field.DataType,
                    FieldName = x.Field.FieldName,
                    IsUserField = x.Field.IsUserField,
                    UserFieldName = x.Field.FriendlyFieldName,
                }).OrderBy(u => u.OrderNumber).ToList();
        }

        /// <summary>
        /// Deletes the range asynchronous.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="page">The page.</param>
        /// <returns>
        /// Returns Task.
        /// </returns>
        public async Task DeleteRange(int? userId, CustomizablePage page)
        {
            // Uses the same shared context for the query, both removals and the save, so they
            // commit in one SaveChangesAsync call.
            IPriletorDB dbContext = GetContext();

            string pageName = page.GetTitle();
            // The page is matched through each row's PageField.Page by lowercased title, so the
            // enum title and the stored name may differ in case.
            var entities = await dbContext.UserPageFields.Include(x => x.PageField.Page)
                .Where(ps => ps.PageField.Page.Name.ToLower() == pageName.ToLower()
                && ps.UserId == userId).ToArrayAsync();

            // When the user has no saved rows for this page, nothing is removed, including the
            // Explorer aliases.
            if (entities.Any())
            {
                // On Explorer the user's UserField aliases are cleared too; the query filters only
                // by user, so aliases are removed regardless of page.
                if (page == CustomizablePage.Explorer)
                {
                    dbContext.UserFields.RemoveRange(await dbContext.UserFields.Where(x => x.UserId == userId).ToArrayAsync());
                }

                dbContext.UserPageFields.RemoveRange(entities);
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Gets the columns that always stay on the page.
        /// </summary>
        /// <param name="pageName">The page name.</param>
        /// <returns>The persistent page fields.</returns>
        public async Task<IEnumerable<PageField>> GetPersistentColumns(string pageName)
        {
            // Returns persistent columns in a fixed order: sampleId first, then analysisCode.
            IPriletorDB dbContext = GetContext();

            var resultPageFields = new List<PageField>();

            // sampleId is persistent on Explorer and both WQ Manager pages; any other page name
            // returns the empty list.
            if (new List<string>() {
                CustomizablePage.Explorer.GetTitle().ToLower(), CustomizablePage.WqManagerSample.GetTitle().ToLower(), CustomizablePage.WqManagerAnalysis.GetTitle().ToLower() }
                .Any(x => x.Equals(pageName.ToLower())))
            {
                // Both names are compared lowercased, so a stored field name "SampleID" also
                // matches.
                var sampleIdName = "sampleId".ToLower();
                var pageFieldsSampleId = await dbContext.PageFields.Include(ps => ps.Field)
                    .Where(x => x.Page.Name.ToLower() == pageName.ToLower() && x.Field.FieldName.ToLower() == sampleIdName)
                    .FirstOrDefaultAsync();

                // If a page that should have sampleId lacks it, an empty array is returned instead
                // of a partial result.
                if (pageFieldsSampleId == null)
                {
                    return new PageField[] { };
                }
                else
                {
                    resultPageFields.Add(pageFieldsSampleId);
                }
            }

            // Only the WQ Manager analysis page adds analysisCode after sampleId.
            if (new List<string>() { CustomizablePage.WqManagerAnalysis.GetTitle().ToLower() }
                .Any(x => x.Equals(pageName.ToLower())))
            {
                var aCodeName = "analysisCode".ToLower();
                var pageFieldAnalysisCode = await dbContext.PageFields.Include(ps => ps.Field)
                    .Where(x => x.Page.Name.ToLower() == pageName.ToLower() && x.Field.FieldName.ToLower() == aCodeName)
                    .FirstOrDefaultAsync();

                // A missing analysisCode also discards the sampleId already found: an analysis
                // page with sampleId but no analysisCode returns an empty array.
                if (pageFieldAnalysisCode == null)
                {
                    return new PageField[] { };
                }
                else
                {
                    resultPageFields.Add(pageFieldAnalysisCode);
                }
            }

            // At most two fields: none for other pages, one for Explorer or the sample page, two
            // for the analysis page.
            return resultPageFields;
        }
    }
}
