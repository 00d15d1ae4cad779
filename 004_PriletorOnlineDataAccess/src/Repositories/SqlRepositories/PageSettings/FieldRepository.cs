/*
 * Reads field definitions for page settings from the database and shapes them into FieldModel
 * objects for column options and per-user titles. Each inherited create, read, delete, save and
 * context method is overridden only to throw NotSupportedException when no application context was
 * supplied, then defers to BaseRepository. The page methods look up a page by case-insensitive
 * name, load its visible PageField rows with their fields' UserFields, and project them in memory.
 * The title chosen is the current user's alias first, then a desktop alias, then the field's own
 * friendly name. User-field queries either go through GetContext or take a context from the
 * factory for a given connection.
 */
namespace Priletor.Online.DataAccess.Repositories.SqlRepositories.PageSettings
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Common.Enums;
    using Common.Utils;
    using Entities;
    using Priletor.Online.Common.DBConnection;
    using Priletor.Online.DataAccess.Repositories.Abstract;
    using Priletor.Online.DataAccess.Repositories.Abstract.PageSettings;
    using Priletor.Online.DataAccess.Utils;
    using Models.PageModels;

    /// <summary>
    /// A class, providing various methods to work with <see cref="Field"/>s.
    /// </summary>
    public class FieldRepository : BaseRepository<Field>, IFieldRepository
    {
        #region Constants

        /// <summary>
        /// A <see cref="SuserFields"/> table's name.
        /// </summary>
        private const string SUSERFIELDS_TABLE_NAME = "SUSERFLDS";

        #endregion
        #region Fields

        /// <summary>
        /// an <see cref="Common.Utils.IApplicationContext"/> instance.
        /// </summary>
        private readonly IApplicationContext applicationContext;

        /// <summary>
        /// Used to initialize <see cref="PriletorDB"/> instances.
        /// </summary>
        private readonly IContextFactory contextFactory;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldRepository"/> class.
        /// </summary>
        /// <param name="contextFactory">A factory class to create contexts.</param>
        /// <param name="applicationContext">A <see cref="IApplicationContext"/> instance.</param>
        public FieldRepository(IContextFactory contextFactory, IApplicationContext applicationContext)
        : base(contextFactory, applicationContext)
        {
            // The factory is kept as well as passed to the base, so the user-field methods can
            // open a context for an explicit connection instead of going through GetContext.
            this.contextFactory = contextFactory;
            // The application context may be null; the overrides below check it, and it supplies
            // the current UserId used to pick per-user titles.
            this.applicationContext = applicationContext;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public override Field Create()
        {
            // Each override in this region repeats this guard, so a repository built without an
            // application context can't create, read, delete or save entities through the base
            // class.
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.Create();
        }

        /// <inheritdoc />
        public override Task DeleteAsync(int id, bool save = true, bool throwNotFound = false)
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.DeleteAsync(id, save, throwNotFound);
        }

        /// <inheritdoc />
        public override IEnumerable<Field> Get(bool lazy = false, params EntityType[] includes)
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.Get(lazy, includes);
        }

        /// <inheritdoc />
        public override Task<IEnumerable<Field>> GetAsync(bool lazy = false, params EntityType[] includes)
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.GetAsync(lazy, includes);
        }/// <inheritdoc />

        public override Task<Field> GetAsync(int id, bool lazy = false, params EntityType[] includes)
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.GetAsync(id, lazy, includes);
        }
        /// <inheritdoc />
        public override Task SaveAsync()
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            return base.SaveAsync();
        }

        /// <inheritdoc />
        protected override IPriletorDB GetContext(bool enableLazyLoading = false)
        {
            if (this.applicationContext == null)
            {
                throw new NotSupportedException();
            }

            // Because GetContext is guarded too, GetUserFieldNames and both page-option methods
            // also throw NotSupportedException when the application context is null.
            return base.GetContext(enableLazyLoading);
        }

        /// <inheritdoc />
        public IEnumerable<string> GetUserFieldNames()
        {
            // Returns only the column names of user fields stored in the SUSERFLDS table; ToList
            // runs the query at once, so the caller gets a materialized list rather than a
            // deferred query.
            return this.GetContext().Fields
                                    .Where(psf => psf.IsUserField && psf.TableName == SUSERFIELDS_TABLE_NAME)
                                    .Select(psf => psf.ColumnName).ToList();
        }

        /// <inheritdoc />
        public async Task<IEnumerable<Field>> GetUserFieldsAsync(ConnectionInfo connectionInfo)
        {
            // Takes its context from the factory for the given connection rather than from
            // GetContext, so it skips the application-context guard; it returns every field
            // flagged IsUserField, not only those of the SUSERFLDS table.
            return await this.contextFactory.GetContextOnce(connectionInfo)
                                            .Fields.Where(f => f.IsUserField)
                                            .ToListAsync();
        }

        /// <inheritdoc />
        [Obsolete("Use method GetColumnOptionsAsync(pageName, desktopAliases)")]
        public async Task<IEnumerable<FieldModel>> GetAsync(string pageName, IEnumerable<Models.AliasItemNameModel> desktopAliases, IEnumerable<string> excludedColumnNames)
        {
            // Unlike GetColumnOptionsAsync, this variant also applies page-specific column
            // exclusions inside the query.
            IPriletorDB dbContext = this.GetContext();
            // These titles are compared to pageName with case-sensitive Equals, while the page
            // lookup below ignores case.
            var wqManagerAnalysis = CustomizablePage.WqManagerAnalysis.GetTitle();
            var wqManagerSample = CustomizablePage.WqManagerSample.GetTitle();

            var page = await dbContext.Pages
                                      .FirstOrDefaultAsync(x => x.Name.ToLower() == pageName.ToLower());

            // An unknown page yields null, not an empty list, so callers must check the result
            // before enumerating it.
            if (page == null)
            {
                return null;
            }

            // For example, a sampleId field survives only on the two WQ manager pages; an ANALYSIS
            // field survives on the analysis page, or on the sample page only when it is
            // analysesCompleted. A RESULT field survives on every page except one named explorer
            // in any case, and BATHEAD or CIM_CollectionGroups fields never do. Hidden fields,
            // names found in ExplorerColumnsExcluded after lowercasing, and exact matches in
            // excludedColumnNames are dropped too.
            var pageFields = await dbContext.PageFields
                                            .Include(x => x.Field.UserFields)
                                            .Where(x => x.PageId == page.Id
                                                     && !x.HideInOptions
                                                     && !Constants.ExplorerColumnsExcluded.Contains(x.Field.FieldName.ToLower())
                                                     && (x.Field.FieldName != "sampleId" || pageName.Equals(wqManagerAnalysis) || // sampleId only for samples, analysis name for analysis
                                                                                            pageName.Equals(wqManagerSample)) &&
                                                        (x.Field.TableName != "ANALYSIS" || (pageName.Equals(wqManagerSample) && x.Field.FieldName == "analysesCompleted") || pageName.Equals(wqManagerAnalysis)) &&
                                                        (x.Field.TableName != "RESULT" || pageName.ToLower() != "explorer") &&
                                                        (x.Field.TableName != "BATHEAD") &&
                                                        (x.Field.TableName != "CIM_CollectionGroups") &&
                                                        !excludedColumnNames.Any(n => n.Equals(x.Field.FieldName)))
                                            .ToListAsync();

            // The projection runs in memory over the loaded list and is deferred, so it is
            // re-evaluated, with desktopAliases searched again, on each enumeration. Title prefers
            // the current user's own alias, then a desktop alias matched by FieldName, then the
            // field's FriendlyFieldName. For a field with desktop alias Sample No and no user
            // alias, Title is Sample No and IsDesktopFieldName is true.
            return pageFields.Select(x => new FieldModel
                {
                    Id = x.Id,
                    DataType = x.Field.DataType,
                    DataLength = x.Field.DataLength,
                    DisplayMode = x.Field.DisplayMode,
                    FieldName = x.Field.FieldName,
                    ColumnId = x.Field.ColumnId ?? default,
                    IsNullable = x.Field.IsNullable ?? default,
                    ColumnName = x.Field.ColumnName,
                    TableName = x.Field.TableName,
                    IsUserField = x.Field.IsUserField,
                    PageName = x.Page.Name,

                    FriendlyFieldName = desktopAliases.Any((y) => y.FieldName == x.Field.FieldName) ? desktopAliases
                           .First((y) => y.FieldName == x.Field.FieldName).DisplayName : x.Field.FriendlyFieldName,

                    Title = x.Field.UserFields.Any(y => y.UserId == this.applicationContext.UserId) ?
                       x.Field.UserFields.FirstOrDefault(y => y.UserId == this.applicationContext.UserId).FriendlyFieldName : desktopAliases.Any(y => y.FieldName == x.Field.FieldName) ?
                       desktopAliases.First(y => y.FieldName == x.Field.FieldName).DisplayName : x.Field.FriendlyFieldName,

                    IsDesktopFieldName = !x.Field.UserFields.Any(y => y.UserId == this.applicationContext.UserId) && desktopAliases.Any(y => y.FieldName == x.Field.FieldName),
                });
            }

            /// <inheritdoc />
            public async Task<IEnumerable<FieldModel>> GetColumnOptionsAsync(string pageName, IEnumerable<Models.AliasItemNameModel> desktopAliases)
            {
                IPriletorDB dbContext = this.GetContext();

                var page = await dbContext.Pages
                                          .FirstOrDefaultAsync(x => x.Name.ToLower() == pageName.ToLower());

                // As in GetAsync, a missing page returns null.
                if (page == null)
                {
                    return null;
                }

                // Only HideInOptions filters rows here, so every other field on the page is
                // offered. Including UserFields loads the per-user aliases together with the
                // fields so the projection can read them.
                var pageFields = await dbContext.PageFields
                                                .Include(x => x.Field.UserFields)
                                                .Where(x => x.PageId == page.Id && !x.HideInOptions)
                                                .ToListAsync();

                // Same title rules as GetAsync. With a user alias My Sample and a desktop alias
                // Sample No, Title is My Sample, FriendlyFieldName is Sample No and
                // IsDesktopFieldName is false.
                return pageFields.Select(x => new FieldModel
                {
                    Id = x.Id,
                    DataType = x.Field.DataType,
                    DataLength = x.Field.DataLength,
                    DisplayMode = x.Field.DisplayMode,
                    FieldName = x.Field.FieldName,
                    ColumnId = x.Field.ColumnId ?? default,
                    IsNullable = x.Field.IsNullable ?? default,
                    ColumnName = x.Field.ColumnName,
                    TableName = x.Field.TableName,
                    IsUserField = x.Field.IsUserField,
                    PageName = x.Page.Name,

                    FriendlyFieldName = desktopAliases.Any((y) => y.FieldName == x.Field.FieldName) ? desktopAliases
                           .First((y) => y.FieldName == x.Field.FieldName).DisplayName : x.Field.FriendlyFieldName,

                    Title = x.Field.UserFields.Any(y => y.UserId == this.applicationContext.UserId) ?
                       x.Field.UserFields.FirstOrDefault(y => y.UserId == this.applicationContext.UserId).FriendlyFieldName : desktopAliases.Any(y => y.FieldName == x.Field.FieldName) ?
                       desktopAliases.First(y => y.FieldName == x.Field.FieldName).DisplayName : x.Field.FriendlyFieldName,

                    IsDesktopFieldName = !x.Field.UserFields.Any(y => y.UserId == this.applicationContext.UserId) && desktopAliases.Any(y => y.FieldName == x.Field.FieldName),
                });
            }

            /// <inheritdoc />
            public async Task<IEnumerable<FieldModel>> GetUserFieldsAsync()
            {
                // Both queries share one context, so they go to the database as one GroupJoin.
                var dbContext = this.contextFactory.GetContextOnce(this.applicationContext.ConnectionInfo);
                // Both sources stay unexecuted queries until the GroupJoin is awaited.
                var fields = dbContext.Fields;
                // Filtering by the current user means each field's group holds only that user's
                // aliases.
                var userFields = dbContext.UserFields
                                                    .Where(uf => uf.UserId == this.applicationContext.UserId);

                // GroupJoin keeps fields that have no matching user row, pairing them with an
                // empty group, so every field appears once in the result.
                var fieldsWithUserFields = await fields.GroupJoin(userFields,
                                                                  f => f.Id,
                                                                  uf => uf.FieldId,
                                                                  (f, uf) => new { Field = f, UserFields = uf })
                                                       .ToListAsync();

                // Title takes the first alias in the group when one exists, else the field's
                // FriendlyFieldName; PageName and IsDesktopFieldName are not set here, since no
                // page or desktop alias is involved.
                return fieldsWithUserFields.Select(g => new FieldModel
                {
                    Id = g.Field.Id,
                    TableName = g.Field.TableName,
                    ColumnName = g.Field.ColumnName,
                    ColumnId = g.Field.ColumnId ?? default,
                    FieldName = g.Field.FieldName,
                    DataType = g.Field.DataType,
                    DataLength = g.Field.DataLength,
                    IsNullable = g.Field.IsNullable ?? default,
                    DisplayMode = g.Field.DisplayMode,
                    IsUserField = g.Field.IsUserField,
                    FriendlyFieldName = g.Field.FriendlyFieldName,
                    Title = g.UserFields.FirstOrDefault() != null ? g.UserFields.FirstOrDefault().FriendlyFieldName : g.Field.FriendlyFieldName,
                });
            }
            #endregion
        }
}
