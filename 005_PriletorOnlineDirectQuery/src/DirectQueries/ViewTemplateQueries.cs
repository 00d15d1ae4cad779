/*
 * Reads view templates and writes the statements that maintain them and the six child tables tied
 * to a template by ViewTemplateId. Each read method opens its own connection from the factory,
 * builds SQL with QBuilder in the configured provider's dialect and maps rows with Dapper. The
 * Generate methods execute nothing. They return statement text and register their values in the
 * DynamicParameters held by the QBulk passed in, so the statements must run with that same
 * parameter set. GenerateCleanViewTemplateScript empties the child tables for one template id, and
 * GenerateUpdateNestedObjectsScript writes rows back into those same tables.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.PageModels;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// The class keeps no state between calls beyond the injected factory and application context.
    /// Their ConnectionInfo and UserId are read fresh on every call, and each read method disposes
    /// its connection before returning.
    /// </summary>
    public class ViewTemplateQueries : IViewTemplateQueries
    {
        /// <summary>
        /// Table names used by the builder-based methods. GenerateCleanViewTemplateScript and
        /// GenerateDeleteViewTemplateScript spell the same child table names inline, so a rename
        /// has to touch both places.
        /// </summary>
        private const string TABLE_CIM_PAGES = "CIM_Pages";
        private const string TABLE_CIM_FIELDS = "CIM_Fields";
        private const string TABLE_CIM_USER_FIELDS = "CIM_UserFields";
        private const string TABLE_CIM_PAGE_FIELDS = "CIM_PageFields";
        private const string TABLE_CIM_VIEW_TEMPLATES = "CIM_ViewTemplates";
        private const string TABLE_CIM_VIEW_TEMPLATE_PAGE_FIELDS = "CIM_ViewTemplatePageFields";
        private const string TABLE_CIM_VIEW_TEMPLATE_ACCESS_RIGHTS = "CIM_ViewTemplateAccessRights";
        private const string TABLE_CIM_VIEW_TEMPLATE_ANALYSES_CODES = "CIM_ViewTemplateAnalysesCodes";
        private const string TABLE_CIM_VIEW_TEMPLATE_ANALYSES_DEPARTMENTS = "CIM_ViewTemplateADept";
        private const string TABLE_CIM_VIEW_TEMPLATE_LOC_CODES = "CIM_ViewTemplateLocCodes";
        private const string TABLE_CIM_VIEW_TEMPLATE_LOC_OWNERS = "CIM_ViewTemplateLocOwners";
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public ViewTemplateQueries(IConnectionFactory connectionFactory,
            IApplicationContext applicationContext)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Passed to every QBuilder so the generated SQL matches the configured provider.
        /// GetSampleOwners reads ConnectionInfo.IsOracle directly instead of using this property.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

        /// <summary>
        /// Returns Name, Id and IsDefault for every view template, ordered by Name ascending. No
        /// filter is applied, so an empty table gives an empty sequence.
        /// </summary>
        public async Task<IEnumerable<ViewTemplateHeaderModel>> GetAsync()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var qParameters = new DynamicParameters();
                var query = new QBuilder(qParameters, IsOracle);
                var qViewTemplates = query.AddSource(TABLE_CIM_VIEW_TEMPLATES, "vt");
                // Name is selected first and also drives the sort. Select order affects only
                // column order, because Dapper maps columns to properties by name.
                qViewTemplates.GetField("Name").Select().Sort("ASC");

                qViewTemplates.GetField("Id").Select();
                qViewTemplates.GetField("IsDefault").Select();

                var sql = query.ToString();
                return await connection.QueryAsync<ViewTemplateHeaderModel>(sql, qParameters);
            }
        }

        /// <summary>
        /// Loads the full rows of the eleven template pages, matched by the title text of each
        /// CustomizablePage value. It then sets each row's Page enum so callers can tell pages
        /// apart without comparing names.
        /// </summary>
        public async Task<IEnumerable<PageModel>> GetPagesAsync()
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var qParameters = new DynamicParameters();
                var query = new QBuilder(qParameters, IsOracle);
                var qPages = query.AddSource(TABLE_CIM_PAGES, "p");
                query.AddSelect("p.*");
                // This IN list must stay in step with the mapping block below. A title added here
                // but not mapped there comes back with Page left at its default value.
                query.GetFilter().AddIn(qPages.GetField("Name"), new[]
                {
                    CustomizablePage.TemplateResultBottle.GetTitle(),
                    CustomizablePage.TemplateResultMulti.GetTitle(),
                    CustomizablePage.TemplateResultNarrative.GetTitle(),
                    CustomizablePage.TemplateSampleLogin.GetTitle(),
                    CustomizablePage.TemplateResultSingle.GetTitle(),
                    CustomizablePage.TemplateAnalysisDetails.GetTitle(),
                    CustomizablePage.TemplateSampleDetails.GetTitle(),
                    CustomizablePage.TemplateAnalysisMobile.GetTitle(),
                    CustomizablePage.TemplateAnalysisTablet.GetTitle(),
                    CustomizablePage.TemplateSampleMobile.GetTitle(),
                    CustomizablePage.TemplateSampleTablet.GetTitle(),
                });

                var sql = query.ToString();
                var rs = await connection.QueryAsync<PageModel>(sql, qParameters);

                // Page is not a table column, so it is filled in here from Name. Because of
                // FirstOrDefault, only the first of several rows sharing a title gets its Page
                // set, and a title missing from the table is skipped. Dapper's QueryAsync buffers
                // results by default, so the objects changed here are the ones returned.
                var resultBottle = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateResultBottle.GetTitle());
                if (resultBottle != null) resultBottle.Page = CustomizablePage.TemplateResultBottle;

                var resultMulti = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateResultMulti.GetTitle());
                if (resultMulti != null) resultMulti.Page = CustomizablePage.TemplateResultMulti;

                var resultNarrative = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateResultNarrative.GetTitle());
                if (resultNarrative != null) resultNarrative.Page = CustomizablePage.TemplateResultNarrative;

                var sampleLoginPage = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateSampleLogin.GetTitle());
                if (sampleLoginPage != null) sampleLoginPage.Page = CustomizablePage.TemplateSampleLogin;

                var resultSingle = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateResultSingle.GetTitle());
                if (resultSingle != null) resultSingle.Page = CustomizablePage.TemplateResultSingle;

                var analysisDetails = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateAnalysisDetails.GetTitle());
                if (analysisDetails != null) analysisDetails.Page = CustomizablePage.TemplateAnalysisDetails;

                var sampleDetails = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateSampleDetails.GetTitle());
                if (sampleDetails != null) sampleDetails.Page = CustomizablePage.TemplateSampleDetails;

                var analysisMobileHeader = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateAnalysisMobile.GetTitle());
                if (analysisMobileHeader != null) analysisMobileHeader.Page = CustomizablePage.TemplateAnalysisMobile;

                var analysisTabletHeader = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateAnalysisTablet.GetTitle());
                if (analysisTabletHeader != null) analysisTabletHeader.Page = CustomizablePage.TemplateAnalysisTablet;

                var sampleMobileHeader = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateSampleMobile.GetTitle());
                if (sampleMobileHeader != null) sampleMobileHeader.Page = CustomizablePage.TemplateSampleMobile;

                var sampleTabletHeader = rs.FirstOrDefault(x => x.Name == CustomizablePage.TemplateSampleTablet.GetTitle());
                if (sampleTabletHeader != null) sampleTabletHeader.Page = CustomizablePage.TemplateSampleTablet;
                return rs;
            }
        }

        /// <summary>
        /// Returns every page-field row for the given page ids, each with its field's name and data
        /// type and the friendly name the current user sees.
        /// </summary>
        public async Task<IEnumerable<PageFieldWithFieldNameModel>> GetAvailablePageFieldsAsync(IEnumerable<int> pageIds)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var qParameters = new DynamicParameters();
                var query = new QBuilder(qParameters, IsOracle);

                // A missing UserId becomes 0 through GetValueOrDefault. The returned text is
                // spliced into the join condition rather than the WHERE clause, so page fields
                // without an alias for this user are still returned.
                var user = QueryUtils.Param(qParameters, "userId", _applicationContext.UserId.GetValueOrDefault(), IsOracle);

                var qPageFields = query.AddSource(TABLE_CIM_PAGE_FIELDS, "pf");
                var qfFields = query.AddSource(QJoin.Left, TABLE_CIM_FIELDS, "f", "pf.FieldId = f.Id");
                qfFields.GetField("FieldName").Select();
                qfFields.GetField("DataType").Select();
                query.AddSource(QJoin.Left, TABLE_CIM_USER_FIELDS, "uf", "pf.FieldId = uf.FieldId AND uf.UserId = " + user);

                // Left joins keep every page field even when no field or alias row matches. When
                // the user has a CIM_UserFields row, uf.Id is non-null, so that row's
                // FriendlyFieldName wins and HasAlias is 1. Otherwise the shared name from
                // CIM_Fields is used and HasAlias is 0. Example: a field with user alias 'Temp'
                // yields FriendlyFieldName 'Temp' and HasAlias 1.
                query.AddSelect("CASE WHEN uf.Id IS NULL THEN f.FriendlyFieldName ELSE uf.FriendlyFieldName END AS FriendlyFieldName");
                query.AddSelect("CASE WHEN uf.Id IS NULL THEN 0 ELSE 1 END AS HasAlias");
                query.AddSelect("pf.*");
                query.GetFilter().AddIn(qPageFields.GetField("PageId"), pageIds);

                var sql = query.ToString();
                return await connection.QueryAsync<PageFieldWithFieldNameModel>(sql, qParameters);
            }
        }
        /// <summary>
        /// Returns one page of distinct, non-blank group names from OGROUPS, sorted by name in the
        /// requested order. The list can be narrowed by a LIKE text, by an explicit list of names,
        /// or by both.
        /// </summary>
        public async Task<PageResponse<DepartmentNameModel>> GetSampleOwners(int skip, int take, DepartmentNameFilter filter, DepartmentFields? sortField, SortOrder sortOrder)
        {
            // Offset and Limit are bound up front so the paging wrapper can refer to them.
            var qParameters = new DynamicParameters(new
            {
                Offset = skip,
                Limit = take
            });
            var query = new QBuilder(qParameters, _applicationContext.ConnectionInfo.IsOracle);
            var qReagentLot = query.AddSource("OGROUPS", "o");
            // GROUPNAME is exposed as Name so it maps onto DepartmentNameModel. The title of
            // sortOrder is passed straight to Sort as the direction.
            var qNameField = qReagentLot
                .GetField("GROUPNAME", "Name")
                .Select()
                .Sort(sortOrder.GetTitle());
            // NULLIF turns '' into NULL, so both NULL and empty group names are dropped. For
            // example, 'LAB' passes and '' does not.
            query.GetFilter().AddExpression("NULLIF(o.GROUPNAME, '') IS NOT NULL");

            // A null filter skips both conditions through the null-conditional checks. An empty
            // SelectedNames list adds no IN clause at all, which means no restriction rather than
            // no rows.
            if (!string.IsNullOrEmpty(filter?.Name)) query.GetFilter().AddLike(qNameField, filter.Name);

            if (filter?.SelectedNames != null && filter.SelectedNames.Any())
                query.GetFilter().AddIn(qNameField, filter.SelectedNames.Cast<object>());

            // UseDistinct, WrapTotal and WrapPaging are chained in this order. The resulting rows
            // carry the Total column read below, and paging relies on the Offset and Limit bound
            // above. The SQL is built before the connection is opened, so no connection is held
            // while it is assembled.
            var sql = query.UseDistinct().WrapTotal().WrapPaging()
                .ToString();

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var res = (await connection.QueryAsync<DepartmentNameModel>(sql, qParameters)).ToList();
                // Every row carries the same Total, so the first row supplies TotalCount. An empty
                // page gives 0, including when skip lies beyond the last row, because then no row
                // is left to carry the total.
                return new PageResponse<DepartmentNameModel> (skip, take)
                {
                    TotalCount = res.Any() ? res.First().Total : 0,
                    PageItems = res
                };
            }
        }

        /// <summary>
        /// Returns true when the LOGIN_DEPT system setting is unset, empty or 'PROMPT'. Any other
        /// value, such as a fixed department name, returns false.
        /// </summary>
        public async Task<bool> ReadLoginDept()
        {
            // MAX without GROUP BY always yields exactly one row, with NULL when SYSMGR holds no
            // LOGIN_DEPT entry. A missing setting therefore arrives as a null LoginDept rather
            // than as no row. The connection is not opened here; Dapper opens a closed connection
            // for the call and closes it afterwards.
            var script = "SELECT\r\n  MAX(CASE SYSMGROPT WHEN 'LOGIN_DEPT' THEN SYSMGRVAL ELSE NULL END) AS LoginDept\r\nFROM\r\n  SYSMGR WHERE SYSMGROPT = 'LOGIN_DEPT'";
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                 var result = await connection.QueryFirstOrDefaultAsync<SyncSettingsModel>(script);
                 return string.IsNullOrEmpty(result.LoginDept) || result.LoginDept == "PROMPT"; // -> for showing empty department
            }
        }

        /// <summary>
        /// Gathers the statements for all six child tables of one template in a fixed order: page
        /// fields, access rights, analyses codes, analyses departments, location codes, then sample
        /// owners. A null model gives an empty list. Two of the helpers modify the model's lists,
        /// so call this only once per model instance.
        /// </summary>
        public IEnumerable<string> GenerateUpdateNestedObjectsScript(QBulk qBulk, MobileViewModel model)
        {
            var scripts = new List<string>();
            if (model == null) return scripts;

            scripts.AddRange(GenerateViewTemplatePageFieldsScript(qBulk, model));
            scripts.AddRange(GenerateViewTemplateAccessRightsScript(qBulk, model));
            scripts.AddRange(GenerateViewTemplateAnalysesCodesScript(qBulk, model));
            scripts.AddRange(GenerateViewTemplateAnalysesDepartmentsScript(qBulk, model));
            scripts.AddRange(GenerateViewTemplateLocCodesScript(qBulk, model));
            scripts.AddRange(GenerateViewTemplateLocOwnersScript(qBulk, model));
            return scripts;
        }

        /// <summary>
        /// Builds one update of the CIM_ViewTemplates row keyed by model.Id. Free-text values go
        /// through AddChange. Flags are turned into the literals 1 or 0 here and passed as
        /// expressions.
        /// </summary>
        public string GenerateUpdateViewTemplateScript(QBulk qBulk, MobileViewModel model)
        {
            var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATES, MergeType.Update);
            action.AddKey("Id", model.Id);
            action.AddChange("Name", model.Name);
            action.AddChange("NotColReasonList", model.NotColReasonList);
            // AllAnalyses is nullable, and only true gives 1, so both null and false store 0.
            action.AddExpression("AllAnalyses", model.AllAnalyses == true ? "1" : "0");
            action.AddExpression("AutoColDateSetting", model.AutoColDateSetting.ToString());
            // The lock is stored only when there is a reason list to lock. LockNotColPicklist true
            // with NotColReasonList 'X' gives 1, but true with null or '' gives 0.
            action.AddExpression("LockNotColPicklist", model.LockNotColPicklist && !string.IsNullOrEmpty(model.NotColReasonList) ? "1" : "0");
            action.AddExpression("EveryoneAccess", model.EveryoneAccess ? "1" : "0");
            action.AddExpression("AllowSampleCreation", model.AllowSampleCreation ? "1" : "0");
            action.AddExpression("LimitLocationCodes", model.LimitLocationCodes ? "1" : "0");
            action.AddExpression("AllowChangingDefaultAnlList", model.AllowChangingDefaultAnlList ? "1" : "0");
            action.AddExpression("EnableAttachmentsSync", model.EnableAttachmentsSync ? "1" : "0");
            action.AddExpression("UseAllAnalysesOnSampleLogin", model.UseAllAnalysesOnSampleLogin ? "1" : "0");
            // UpdatedBy falls back to 0 when there is no UserId. UpdatedOn takes the expression
            // text QueryUtils builds for the current time, shifted by the connection's
            // TimeZoneInMinutes.
            action.AddExpression("UpdatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
            action.AddExpression("UpdatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));

            return action.ToString();
        }

        /// <summary>
        /// Sets a template's NotColReasonList to 'SAMPNOTCOLREASONS' when PICKLISTS has that list's
        /// item 0 row, and to NULL otherwise. The check runs in the database when the statement
        /// executes, not when it is generated.
        /// </summary>
        public string GenerateUpdateDefaultPickListScript(QBulk qBulk, int id)
        {
            var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATES, MergeType.Update);
            action.AddKey("Id", id);
            action.AddExpression("NotColReasonList", "CASE WHEN EXISTS (SELECT 1 FROM PICKLISTS WHERE PLNAME = 'SAMPNOTCOLREASONS' AND PLITEMNO = 0) THEN 'SAMPNOTCOLREASONS' ELSE NULL END");
            return action.ToString();
        }

        /// <summary>
        /// Deletes the rows of all six child tables for one template id but keeps the
        /// CIM_ViewTemplates row itself, so the template can be refilled by
        /// GenerateUpdateNestedObjectsScript. All six statements share one parameter named id in
        /// the QBulk's parameter set.
        /// </summary>
        public IEnumerable<string> GenerateCleanViewTemplateScript(QBulk qBulk, int id)
        {
            var scripts = new List<string>();
            var viewTemplateId = QueryUtils.Param(qBulk.DynamicParameters, "id", id, qBulk.IsOracle);

            scripts.Add("DELETE FROM CIM_ViewTemplatePageFields WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateAccessRights WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateAnalysesCodes WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateADept WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateLocCodes WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateLocOwners WHERE ViewTemplateId = " + viewTemplateId);

            return scripts;
        }

        /// <summary>
        /// Runs the same six child deletes, then removes the template row last. This order ensures
        /// no child row still points at the template when the template is deleted.
        /// </summary>
        public IEnumerable<string> GenerateDeleteViewTemplateScript(QBulk qBulk, int id)
        {
            var scripts = new List<string>();
            var viewTemplateId = QueryUtils.Param(qBulk.DynamicParameters, "id", id, qBulk.IsOracle);
            scripts.Add("DELETE FROM CIM_ViewTemplatePageFields WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateAccessRights WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateAnalysesCodes WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateADept WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateLocCodes WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplateLocOwners WHERE ViewTemplateId = " + viewTemplateId);
            scripts.Add("DELETE FROM CIM_ViewTemplates WHERE Id = " + viewTemplateId);
            return scripts;
        }

        /// <summary>
        /// Writes one CIM_ViewTemplatePageFields row per page field, drawn from all eleven page
        /// lists of the model. Each row is linked by ViewTemplateId and PageFieldId and carries its
        /// picklist, flags, order number and creation stamp.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplatePageFieldsScript(QBulk qBulk, MobileViewModel model)
        {
            //Convert all fields to one array
            var scripts = new List<string>();

            // Union drops items that compare equal, so an entry present in two lists produces only
            // one row. ToArray materialises the combined set before the loop starts.
            foreach (var page in model.AnalysisDetailsFields.Union(model.AnalysisMobileHeaderFields)
                .Union(model.AnalysisTabletHeaderFields).Union(model.SampleDetailsFields)
                .Union(model.SampleMobileHeaderFields).Union(model.SampleTabletHeaderFields)
                .Union(model.SampleLoginFields).Union(model.ResultSingleFields)
                .Union(model.ResultMultiFields).Union(model.ResultNarrativeFields).Union(model.ResultBottleFields).ToArray())
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_PAGE_FIELDS);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddExpression("PageFieldId", page.PageFieldId.ToString());
                action.AddChange("Picklist", page.Picklist);
                // Follows the same rule as LockNotColPicklist: stored as 1 only when a picklist is
                // set.
                action.AddExpression("LockPicklist", page.LockPicklist && !string.IsNullOrEmpty(page.Picklist) ? "1" : "0");
                action.AddExpression("IsRequired", page.IsRequired ? "1" : "0");
                action.AddExpression("IsReadOnly", page.IsReadOnly ? "1" : "0");
                // OrderNumber is written exactly as given; nothing here renumbers entries or
                // checks for gaps.
                action.AddExpression("OrderNumber", page.OrderNumber.ToString());
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                action.AddExpression("UseDefaultPicklist", page.UseDefaultPicklist ? "1" : "0");
                action.AddExpression("IsLocked", page.IsLocked ? "1" : "0");
                scripts.Add(action.ToString());
            }
            return scripts;
        }

        /// <summary>
        /// Writes one access-rights row per group name, stamped with the current user and time. An
        /// empty list yields no statements.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplateAccessRightsScript(QBulk qBulk, MobileViewModel model)
        {
            var scripts = new List<string>();

            foreach (var item in model.ViewTemplateAccessRights)
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_ACCESS_RIGHTS);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddChange("GroupName", item.GroupName);
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                scripts.Add(action.ToString());
            }
            return scripts;
        }

        /// <summary>
        /// Both lists are flagged, then the sample-login list is appended into
        /// ViewTemplateAnalysesCodes itself, so the model is changed. A second call on the same
        /// model appends the sample-login entries again. For example, 2 codes plus 1 sample-login
        /// code give 3 statements on the first call and 4 on the second.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplateAnalysesCodesScript(QBulk qBulk, MobileViewModel model)
        {
            model.ViewTemplateAnalysesCodes.ForEach(x => x.ForSampleLogin = false);
            model.ViewTemplateAnalysesCodesForSampleLogin.ForEach(x => x.ForSampleLogin = true);
            model.ViewTemplateAnalysesCodes.AddRange(model.ViewTemplateAnalysesCodesForSampleLogin);

            var scripts = new List<string>();
            foreach (var item in model.ViewTemplateAnalysesCodes)
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_ANALYSES_CODES);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddChange("ACode", item.ACode);
                action.AddChange("ForSampleLogin", item.ForSampleLogin ? "1" : "0");
                action.AddExpression("OrderNumber", item.OrderNumber.ToString());
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                scripts.Add(action.ToString());
            }
            return scripts;
        }

        /// <summary>
        /// Uses the same flag-and-merge step as analyses codes. Sample-login departments end up in
        /// ViewTemplateAnalysesDepts with ForSampleLogin true, and the model keeps the merged list
        /// afterwards.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplateAnalysesDepartmentsScript(QBulk qBulk, MobileViewModel model)
        {
            model.ViewTemplateAnalysesDepts.ForEach(x => x.ForSampleLogin = false);
            model.ViewTemplateAnalysesDeptsForSampleLogin.ForEach(x => x.ForSampleLogin = true);
            model.ViewTemplateAnalysesDepts.AddRange(model.ViewTemplateAnalysesDeptsForSampleLogin);

            var scripts = new List<string>();
            foreach (var item in model.ViewTemplateAnalysesDepts)
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_ANALYSES_DEPARTMENTS);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddChange("Department", item.Department);
                action.AddChange("ForSampleLogin", item.ForSampleLogin ? "1" : "0");
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                scripts.Add(action.ToString());
            }
            return scripts;
        }

        /// <summary>
        /// Writes one CIM_ViewTemplateLocCodes row per location code, storing item.LocCode in the
        /// LOCCODE column. An empty list yields no statements.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplateLocCodesScript(QBulk qBulk, MobileViewModel model)
        {
            var scripts = new List<string>();
            foreach (var item in model.ViewTemplateLocCodes)
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_LOC_CODES);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddChange("LOCCODE", item.LocCode);
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                scripts.Add(action.ToString());
            }
            return scripts;
        }

        /// <summary>
        /// Writes one CIM_ViewTemplateLocOwners row per entry of ViewTemplateSampleOwners, storing
        /// item.Owner in the LSAMPOWNER column.
        /// </summary>
        public IEnumerable<string> GenerateViewTemplateLocOwnersScript(QBulk qBulk, MobileViewModel model)
        {
            var scripts = new List<string>();
            foreach (var item in model.ViewTemplateSampleOwners)
            {
                var action = new QUpdater(qBulk.DynamicParameters, qBulk.IsOracle, TABLE_CIM_VIEW_TEMPLATE_LOC_OWNERS);
                action.AddExpression("ViewTemplateId", model.Id.ToString());
                action.AddChange("LSAMPOWNER", item.Owner);
                action.AddExpression("CreatedBy", _applicationContext.UserId.GetValueOrDefault().ToString());
                action.AddExpression("CreatedOn", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
                scripts.Add(action.ToString());
            }
            return scripts;
        }
    }
}
