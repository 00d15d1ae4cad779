/*
 * Manages mobile view templates: it lists and loads them, creates, copies, updates and deletes
 * them, and serves field settings and paged look-ups of owners, analysis codes, departments and
 * user groups. Each write runs inside a TransactionScope. When a new Id is needed, the header
 * entity is first saved through the repository. AppendMandatoryPageFields then rebuilds the field
 * lists so each customizable page's mandatory fields come first and locked. The generated SQL is
 * gathered into one QBulk and run by the query executor. Updates are checked for existence,
 * default status, concurrent edits and picklist validity before any script runs. Create, copy and
 * update end by reloading through GetByIdAsync, which applies the required-field rules.
 */
using Priletor.Online.BusinessLogic.Converters;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ViewTemplateModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    /// <summary>
    /// Keeps no mutable state of its own. The arrays below are fixed lists of field names, and all
    /// data comes from the injected repository, query objects and executor.
    /// </summary>
    public class ViewTemplateLogic : IViewTemplateLogic
    {
        private readonly IApplicationContext _applicationContext;
        /// <summary>
        /// Runs the SQL text built up in a QBulk, together with that bulk's DynamicParameters, as a
        /// single call.
        /// </summary>
        private readonly DirectQuery.DirectQueries.Abstract.IQueryExecutor _queryExecutor;
        /// <summary>
        /// Used to read template entities and to create and save new template headers. Updates and
        /// deletes of existing templates go through generated scripts instead.
        /// </summary>
        private readonly IViewTemplateReporitory _viewTemplateReporitory;
        private readonly IViewTemplateQueries _viewTemplateQueries;
        private readonly IAnalysisQueries _analysisQueries;
        private readonly IGroupQueries _groupQueries;
        private readonly IPickListQueries _pickListQueries;
        private readonly IAuditTrailQueries _auditTrailQueries;
        private readonly ILocationListQueries _locationListQueries;

        /// <summary>
        /// Mandatory field names per page, in display order. AppendMandatoryPageFieldsByPage locks
        /// each name that the page offers and sets its OrderNumber to its index here, so the first
        /// entry gets 0.
        /// </summary>
        private readonly string[] mandatorySampleMobileHeaders = { "sampleId", "currentState" };

        private readonly string[] mandatorySampleTabletHeaders = { "sampleId", "currentState" };

        private readonly string[] mandatorySampleDetails =
        {
            "sampleId",
            "currentState",
            "collectionGroupName",
            "collectionGroupOwner",
            "locationCode",
            "loginUser"
        };

        /// <summary>
        /// Besides being locked here, sampleDepartment is also ensured on the login list with the
        /// PSDEPT picklist before merging.
        /// </summary>
        private readonly string[] mandatorySampleLogins =
        {
            "collected",
            "submitted",
            "sampleDepartment"
        };

        private readonly string[] mandatoryAnalysisMobileHeaders =
        {
            "analysisCode",
            "analysisStatus",
            "result_result"
        };

        private readonly string[] mandatoryAnalysisTabletHeaders =
        {
            "analysisCode",
            "analysisStatus",
            "result_result"
        };

        private readonly string[] mandatoryAnalysisDetails =
        {
            "analysisCode",
            "analysisStatus",
            "validationState"
        };

        private readonly string[] mandatoryResultSingleDetails =
        {
            "result_result"
        };

        private readonly string[] mandatoryResultMultiDetails =
{
            "result_result"
        };

        private readonly string[] mandatoryResultBottleDetails =
{
            "result_result"
        };

        /// <summary>
        /// Narrative results use their own result column name instead of result_result.
        /// </summary>
        private readonly string[] mandatoryResultNarrativeDetails = 
        {
            "ntrlts_ntresult",
        };

        /// <summary>
        /// Names forced to IsRequired = true whenever the page field and the template field are
        /// both editable. GetFieldSettingsAsync flags the same four names with
        /// AlwaysRequiredIfEditable.
        /// </summary>
        private readonly string[] alwaysRequiredIfEditable =
        {
            "collectionGroupName",
            "analysis_aprice",
            "result_dilfactor",
            "sampleDepartment"
        };

        public ViewTemplateLogic(
            IApplicationContext applicationContext,
            DirectQuery.DirectQueries.Abstract.IQueryExecutor queryExecutor,
            IViewTemplateReporitory viewTemplateReporitory,
            IViewTemplateQueries viewTemplateQueries,
            IAnalysisQueries analysisQueries,
            IGroupQueries groupQueries,
            IPickListQueries pickListQueries,
            IAuditTrailQueries auditTrailQueries,
            ILocationListQueries locationListQueries)
        {
            _applicationContext = applicationContext;
            _queryExecutor = queryExecutor;
            _viewTemplateQueries = viewTemplateQueries;
            _viewTemplateReporitory = viewTemplateReporitory;
            _analysisQueries = analysisQueries;
            _groupQueries = groupQueries;
            _pickListQueries = pickListQueries;
            _auditTrailQueries = auditTrailQueries;
            _locationListQueries = locationListQueries;
        }

        public async Task<IEnumerable<ViewTemplateHeaderModel>> GetAsync()
        {
            var models = await _viewTemplateQueries.GetAsync();
            // Compares against true, so a template whose IsDefault is false or unset is kept and
            // only explicit defaults are hidden.
            return models.Where(x => x.IsDefault != true);
        }

        public async Task<MobileViewModel> GetByIdAsync(int id)
        {
            var template = await _viewTemplateReporitory.GetByIdAsync(id);
            // Fetches up to 1000000 groups in one page, with no filter and no sort field. The ?.
            // leaves groups null if no page result comes back.
            var groups = (await _groupQueries.GetGroupsPageAsync(0, 1000000, null, null, SortOrder.Asc))?.PageItems;
            var loginDept = await _viewTemplateQueries.ReadLoginDept();
            var result = MobileViewConverter.ToMobileModel(template, groups, loginDept);

            // For the four always-required names, an editable field becomes required and a
            // read-only field keeps its stored flag. For example, IsReadOnly false and IsRequired
            // false gives true, while IsReadOnly true and IsRequired false stays false.
            var field = result.SampleDetailsFields.FirstOrDefault(x => x.FieldName == "collectionGroupName");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            field = result.SampleLoginFields.FirstOrDefault(x => x.FieldName == "sampleDepartment");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            field = result.AnalysisDetailsFields.FirstOrDefault(x => x.FieldName == "analysis_aprice");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            // result_dilfactor is adjusted on the bottle, multi and single result lists, but not
            // on the narrative list.
            field = result.ResultBottleFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            field = result.ResultMultiFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            field = result.ResultSingleFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.IsRequired = !field.IsReadOnly || field.IsRequired;
            }

            return result;
        }

        public async Task<IEnumerable<ViewTemplateModel>> GetAccessibleAsync(DateTime? modified)
        {
            var entities = await _viewTemplateReporitory.GetAccessibleAsync(modified);
            // Select is deferred, so ViewTemplateConverter.ToModel runs each time the returned
            // sequence is enumerated, not here.
            return entities.Select(vt => ViewTemplateConverter.ToModel(vt));
        }

        #region CRUD

        public async Task<MobileViewModel> CreateAsync(string name)
        {
            // Only null or empty names are replaced. A whitespace-only name is stored as given.
            name = string.IsNullOrEmpty(name)
                ? "default name"
                : name;

            // Starting settings of a new template: never a default template, all analyses enabled
            // both in general and on sample login, and access for everyone.
            var model = new MobileViewModel
            {
                Name = name,
                IsDefault = false,
                AllAnalyses = true,
                UseAllAnalysesOnSampleLogin = true,
                AllowChangingDefaultAnlList = false,
                AutoColDateSetting = 2,
                LockNotColPicklist = false,
                EveryoneAccess = true
            };

            // ReadCommitted isolation with a 30-minute timeout. Async flow is enabled so the
            // ambient transaction follows the awaits below, and anything not reached before
            // Complete is rolled back when the scope is disposed.
            using (var transactionScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(30)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                // Built with the connection's IsOracle flag. Every script in this method is
                // appended to this one instance, so parameters from different generators share its
                // DynamicParameters.
                var bulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                var newTemplate = _viewTemplateReporitory.Create();
                // The header has to be saved before the scripts are generated, because they need
                // the new template Id.
                MobileViewConverter.PopulateEntity(model, newTemplate);

                try
                {
                    await _viewTemplateReporitory.SaveAsync();
                }
                catch (Exception e)
                {
                    // Rethrown with the original as inner exception. Leaving the scope without
                    // Complete rolls the transaction back.
                    throw new InvalidOperationException("An error occurred while creating the entity.", e);
                }

                // Re-reads the saved entity so model carries the generated Id. Groups are passed
                // as null.
                model = MobileViewConverter.ToMobileModel(newTemplate, null, true);

                // Fills the empty field lists with the mandatory fields of every page found, so a
                // new template starts with its locked fields in order.
                await AppendMandatoryPageFields(model);

                // The default-picklist script is added first, before the nested-object scripts,
                // and only needs the new Id.
                bulk.Add(_viewTemplateQueries.GenerateUpdateDefaultPickListScript(bulk, model.Id));

                bulk.AddRange(_viewTemplateQueries.GenerateUpdateNestedObjectsScript(bulk, model));

                // QBulk.Any guards the call, so no empty batch reaches the executor.
                if (bulk.Any())
                {
                    await _queryExecutor.ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
                }

                transactionScope.Complete();
            }

            // Reloads after the scope has been disposed, so the result reflects committed data and
            // the required-field rules of GetByIdAsync.
            return await GetByIdAsync(model.Id);
        }

        public async Task<MobileViewModel> CopyAsync(int id, string name)
        {
            // Declared outside the scope because the reload at the end runs after the scope has
            // been disposed.
            var newId = 0;

            using (var transactionScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(30)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                // The source is read inside the same transaction as the insert of the copy.
                var originTemplate = await _viewTemplateReporitory.GetByIdAsync(id);
                var origin = MobileViewConverter.ToMobileModel(originTemplate, null, true);

                // The check is on the converted model, so a missing entity is reported as not
                // found only when conversion yields null.
                if (origin == null)
                {
                    throw new LogicValidationException("Object not found.");
                }

                // Most header settings come from the source. IsDefault, AutoColDateSetting and
                // LockNotColPicklist are reset to the same values CreateAsync uses. Unlike
                // CreateAsync, an empty name is not replaced.
                var model = new MobileViewModel
                {
                    Name = name,
                    IsDefault = false,
                    AllAnalyses = origin.AllAnalyses,
                    NotColReasonList = origin.NotColReasonList,
                    AutoColDateSetting = 2,
                    LockNotColPicklist = false,
                    EveryoneAccess = origin.EveryoneAccess,
                    AllowSampleCreation = origin.AllowSampleCreation,
                    LimitLocationCodes = origin.LimitLocationCodes,
                    AllowChangingDefaultAnlList = origin.AllowChangingDefaultAnlList,
                    UseAllAnalysesOnSampleLogin = origin.UseAllAnalysesOnSampleLogin,
                    EnableAttachmentsSync = origin.EnableAttachmentsSync
                };
                var bulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);

                // The copy's header is saved first so its Id exists before the child rows and
                // field lists are rebound to it.
                var newTemplate = _viewTemplateReporitory.Create();
                MobileViewConverter.PopulateEntity(model, newTemplate);

                try
                {
                    await _viewTemplateReporitory.SaveAsync();
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("An error occurred while creating the entity.", e);
                }

                newId = newTemplate.Id;
                model = MobileViewConverter.ToMobileModel(newTemplate, null, true);
                // Must follow the save: CopyFields stamps model.Id into every copied access right,
                // analysis code, department, location code and owner row.
                CopyFields(origin, model);

                // Runs after CopyFields, so the copied field lists are re-merged with the current
                // page definitions. Fields no longer offered by a page are dropped, and the
                // mandatory ones are locked again.
                await AppendMandatoryPageFields(model);

                // Uses the full header update script here, where CreateAsync only sets the default
                // picklist.
                bulk.Add(_viewTemplateQueries.GenerateUpdateViewTemplateScript(bulk, model));
                bulk.AddRange(_viewTemplateQueries.GenerateUpdateNestedObjectsScript(bulk, model));

                if (bulk.Any())
                {
                    await _queryExecutor.ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
                }

                transactionScope.Complete();
            }

            return await GetByIdAsync(newId);
        }

        public async Task<MobileViewModel> UpdateAsync(MobileViewUpdateModel model)
        {
            using (var transactionScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(30)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                // The stored template is loaded inside the transaction so the checks below and the
                // writes see the same state.
                var currentTemplate = await _viewTemplateReporitory.GetByIdAsync(model.Id);
                var current = MobileViewConverter.ToMobileModel(currentTemplate, null, true);

                if (current == null)
                {
                    throw new LogicValidationException("Object not found.");
                }

                // Default templates can't be edited here. The same rule blocks deletion.
                if (current.IsDefault == true)
                {
                    throw new LogicValidationException("Operation is not allowed.");
                }

                // Optimistic concurrency: the client's OriginModified must equal the stored
                // UpdatedOn. ForceUpdate == true skips the check and overwrites anyway.
                if (current.UpdatedOn != model.OriginModified && model.ForceUpdate != true)
                {
                    throw new OverwritingException("Object was changed by another user.");
                }

                // Loads up to 1000000 picklists sorted by name. Validation needs them to confirm
                // every referenced picklist name exists.
                var pickListModels = await _pickListQueries.GetAllPageAsync(0, 1000000, null, PickListFields.PlName, SortOrder.Asc);

                // Throws before any script is built, so an invalid model changes nothing.
                await ValidateMobileViewModel(model, pickListModels.PageItems);

                var bulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
                // The clean script comes first in the batch, so the nested rows written by the
                // later scripts replace the old ones rather than adding to them.
                bulk.AddRange(_viewTemplateQueries.GenerateCleanViewTemplateScript(bulk, model.Id));
                bulk.Add(_viewTemplateQueries.GenerateUpdateViewTemplateScript(bulk, model));
                // Merges the mandatory page fields after the header script was generated. Only the
                // nested-object script below sees the merged field lists.
                await AppendMandatoryPageFields(model);
                bulk.AddRange(_viewTemplateQueries.GenerateUpdateNestedObjectsScript(bulk, model));

                if (bulk.Any())
                {
                    await _queryExecutor.ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
                }

                transactionScope.Complete();
            }

            return await GetByIdAsync(model.Id);
        }

        public async Task DeleteAsync(int id)
        {
            using (var transactionScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(30)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                var currentTemplate = await _viewTemplateReporitory.GetByIdAsync(id);
                // Uses the plain template model. Deletion only needs the existence and IsDefault
                // checks.
                var current = ViewTemplateConverter.ToModel(currentTemplate);

                if (current == null)
                {
                    throw new LogicValidationException("Object not found.");
                }

                if (current.IsDefault == true)
                {
                    throw new LogicValidationException("Operation is not allowed.");
                }

                var bulk = new QBulk(_applicationContext.ConnectionInfo.IsOracle);
                // A single generated script set deletes the template. No new model is built or
                // returned.
                bulk.AddRange(_viewTemplateQueries.GenerateDeleteViewTemplateScript(bulk, id));

                if (bulk.Any())
                {
                    await _queryExecutor.ExecuteAsync(bulk.ToString(), bulk.DynamicParameters);
                }

                transactionScope.Complete();
            }
        }

        #endregion

        #region VT Filters

        public async Task<ViewTemplateFieldSettingsListsModel> GetFieldSettingsAsync()
        {
            var pages = await _viewTemplateQueries.GetPagesAsync();

            // Returns null, not an empty settings model, when no customizable pages exist.
            if (!pages.Any())
            {
                return null;
            }

            // Desktop aliases give friendly names to fields that have no alias of their own.
            var desktopAliases = _auditTrailQueries.GetDesktopAliases();

            var pageFields = (await _viewTemplateQueries.GetAvailablePageFieldsAsync(pages.Select(x => x.Id))).ToList();
            
            foreach (var pageField in pageFields)
            {
                // Only fields without their own alias are renamed. When several aliases share a
                // FieldName, the first one wins.
                if (!pageField.HasAlias && desktopAliases.Any(x => x.FieldName == pageField.FieldName))
                {
                    pageField.FriendlyFieldName = desktopAliases.First(x => x.FieldName == pageField.FieldName).DisplayName;
                }
            }

            var loginDept = await _viewTemplateQueries.ReadLoginDept();
            // The login department read here is passed to the converter alongside the fields and
            // pages.
            var result = ViewTemplateConverter.ToFieldSettingsModel(pageFields, pages, loginDept);

            // Flags the same names as alwaysRequiredIfEditable, on the same lists GetByIdAsync
            // adjusts: sample details, sample login, analysis details and the three non-narrative
            // result lists.
            var field = result.SampleDetailsFields.FirstOrDefault(x => x.FieldName == "collectionGroupName");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            field = result.AnalysisDetailsFields.FirstOrDefault(x => x.FieldName == "analysis_aprice");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            field = result.SampleLoginFields.FirstOrDefault(x => x.FieldName == "sampleDepartment");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            field = result.ResultBottleFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            field = result.ResultMultiFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            field = result.ResultSingleFields.FirstOrDefault(x => x.FieldName == "result_dilfactor");
            if (field != null)
            {
                field.AlwaysRequiredIfEditable = true;
            }

            return result;
        }

        /// <summary>
        /// These four methods unpack the page request into skip, take, filter, sort field and sort
        /// order, and return the query result unchanged.
        /// </summary>
        public async Task<PageResponse<DepartmentNameModel>> GetSampleOwners(PageRequest<DepartmentNameFilter, DepartmentFields> request) => await _viewTemplateQueries.GetSampleOwners(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);

        public async Task<PageResponse<AnalysisCodeModel>> GetAnalysesCodesPageAsync(PageRequest<AnalysisCodeTypeFilter, AnalysisCodeTypeFields> request) => await _analysisQueries.GetAnalysesCodesPageAsync(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);
        
        public async Task<PageResponse<DepartmentNameModel>> GetAnalysesDepartmentsPageAsync(PageRequest<DepartmentNameFilter, DepartmentFields> request) => await _analysisQueries.GetAnalysesDepartmentsPageAsync(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);

        public async Task<PageResponse<GroupModel>> GetUserGroupsPageAsync(PageRequest<GroupModelFilter, GroupFields> request) => await _groupQueries.GetGroupsPageAsync(request.Skip, request.Take, request.Filter, request.SortField, request.SortOrder);

        #endregion

        /// <summary>
        /// Rewrites the model's field lists in place, one page at a time, using the page
        /// definitions and the fields each page offers. A page that isn't found leaves its list as
        /// it was.
        /// </summary>
        private async Task AppendMandatoryPageFields(MobileViewModel model)
        {
            var pages = await _viewTemplateQueries.GetPagesAsync();

            // With no pages defined, the model is returned untouched and no field list is merged.
            if (!pages.Any())
            {
                return;
            }

            // All pages' fields are loaded in one query. AppendMandatoryPageFieldsByPage then
            // filters them per page.
            var pageFields = (await _viewTemplateQueries.GetAvailablePageFieldsAsync(pages.Select(x => x.Id))).ToArray();

            // Sample pages are matched by their Page value. Analysis and result pages are matched
            // below by name.
            var samplePage = pages.FirstOrDefault(x => x.Page == CustomizablePage.TemplateSampleMobile);
            if (samplePage != null)
            {
                model.SampleMobileHeaderFields = AppendMandatoryPageFieldsByPage(samplePage, model.SampleMobileHeaderFields, pageFields, mandatorySampleMobileHeaders);
            }

            var sampleTabletPage = pages.FirstOrDefault(x => x.Page == CustomizablePage.TemplateSampleTablet);
            if (sampleTabletPage != null)
            {
                model.SampleTabletHeaderFields = AppendMandatoryPageFieldsByPage(sampleTabletPage, model.SampleTabletHeaderFields, pageFields, mandatorySampleTabletHeaders);
            }

            var sampleDetailsPage = pages.FirstOrDefault(x => x.Page == CustomizablePage.TemplateSampleDetails);
            if (sampleDetailsPage != null)
            {
                model.SampleDetailsFields = AppendMandatoryPageFieldsByPage(sampleDetailsPage, model.SampleDetailsFields, pageFields, mandatorySampleDetails);
            }

            var sampleLoginPage = pages.FirstOrDefault(x => x.Page == CustomizablePage.TemplateSampleLogin);
            if (sampleLoginPage != null)
            {
                // Makes sure sampleDepartment is present before merging. A new entry gets the
                // PSDEPT picklist, is editable and required, and an existing entry with no
                // picklist gets PSDEPT. SampleLoginFields must not be null here.
                var field = model.SampleLoginFields.FirstOrDefault(x => x.FieldName == "sampleDepartment");
                if (field == null)
                {
                    var newField = new MobileViewFieldModel
                    {
                        FieldName = "sampleDepartment",
                        IsLocked = true,
                        IsReadOnly = false,
                        Picklist = "PSDEPT",
                        UseDefaultPicklist = false,
                        LockPicklist = true,
                        IsRequired = true
                    };
                    model.SampleLoginFields.Add(newField);
                }
                else if (string.IsNullOrEmpty(field.Picklist))
                {
                    field.Picklist = "PSDEPT";
                }

                // sampleDepartment is in mandatorySampleLogins, so the entry ensured above is
                // rebuilt as a locked field. It keeps PSDEPT as long as the page field is
                // editable.
                model.SampleLoginFields = AppendMandatoryPageFieldsByPage(sampleLoginPage, model.SampleLoginFields, pageFields, mandatorySampleLogins);
            }

            // Only the page name is lowercased before comparing, so a match needs GetTitle to
            // return the title in lowercase.
            var analysisMobilePage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateAnalysisMobile));
            if (analysisMobilePage != null)
            {
                model.AnalysisMobileHeaderFields = AppendMandatoryPageFieldsByPage(analysisMobilePage, model.AnalysisMobileHeaderFields, pageFields, mandatoryAnalysisMobileHeaders);
            }

            var analysisTabletPage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateAnalysisTablet));
            if (analysisTabletPage != null)
            {
                model.AnalysisTabletHeaderFields = AppendMandatoryPageFieldsByPage(analysisTabletPage, model.AnalysisTabletHeaderFields, pageFields, mandatoryAnalysisTabletHeaders);
            }

            var analysisPage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateAnalysisDetails));
            if (analysisPage != null)
            {
                model.AnalysisDetailsFields = AppendMandatoryPageFieldsByPage(analysisPage, model.AnalysisDetailsFields, pageFields, mandatoryAnalysisDetails);
            }

            var resultsSinglePage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateResultSingle));
            if (resultsSinglePage != null)
            {
                model.ResultSingleFields = AppendMandatoryPageFieldsByPage(resultsSinglePage, model.ResultSingleFields, pageFields, mandatoryResultSingleDetails);
            }

            var resultsMultiPage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateResultMulti));
            if (resultsMultiPage != null)
            {
                model.ResultMultiFields = AppendMandatoryPageFieldsByPage(resultsMultiPage, model.ResultMultiFields, pageFields, mandatoryResultMultiDetails);
            }

            var resultsBottlePage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateResultBottle));
            if (resultsBottlePage != null)
            {
                model.ResultBottleFields = AppendMandatoryPageFieldsByPage(resultsBottlePage, model.ResultBottleFields, pageFields, mandatoryResultBottleDetails);
            }

            var resultsNarrativePage = pages.FirstOrDefault(x => x.Name.ToLower() == EnumExtensions.GetTitle(CustomizablePage.TemplateResultNarrative));
            if (resultsNarrativePage != null)
            {
                model.ResultNarrativeFields = AppendMandatoryPageFieldsByPage(resultsNarrativePage, model.ResultNarrativeFields, pageFields, mandatoryResultNarrativeDetails);
            }
        }

        /// <summary>
        /// Builds a new list for one page. The mandatory fields the page offers come first, in
        /// array order and locked. Then come the model's other fields that the page still offers,
        /// unlocked. Model fields the page doesn't offer are dropped. modelFields must not be null.
        /// </summary>
        private List<MobileViewFieldModel> AppendMandatoryPageFieldsByPage(PageModel page, List<MobileViewFieldModel> modelFields, PageFieldWithFieldNameModel[] pageFields, string[] mandatoryFields)
        {
            // Only this page's field definitions take part. The same field name on another page is
            // ignored.
            pageFields = pageFields.Where(x => x.PageId == page.Id).ToArray();

            var resultFields = new List<MobileViewFieldModel>();

            // A mandatory name missing from the page is skipped without error.
            for (var i = 0; i < mandatoryFields.Length; i++)
            {
                var pageField = pageFields.FirstOrDefault(x => x.FieldName == mandatoryFields[i]);

                if (pageField != null)
                {
                    // The model's existing entry, if any, supplies the user choices. When it is
                    // missing, every choice below falls back to false or null.
                    var viewTemplateFieldModel = modelFields.FirstOrDefault(x => x.FieldName == pageField.FieldName);

                    // Settings are merged with page rules winning. A read-only page field forces
                    // IsReadOnly, clears Picklist, and turns off UseDefaultPicklist and
                    // LockPicklist (the expression !IsReadOnly yields false). UseDefaultPicklist
                    // also needs CanHaveDefaultPickList. IsRequired becomes true only for an
                    // editable field listed in alwaysRequiredIfEditable; otherwise the stored flag
                    // is kept.
                    var newField = new MobileViewFieldModel
                    {
                        FieldName = pageField.FieldName,
                        IsLocked = true,
                        IsReadOnly = pageField.IsReadOnly || viewTemplateFieldModel?.IsReadOnly == true,
                        Picklist = pageField.IsReadOnly
                            ? null
                            : viewTemplateFieldModel?.Picklist,
                        UseDefaultPicklist = !pageField.IsReadOnly
                            && pageField.CanHaveDefaultPickList
                            && viewTemplateFieldModel?.UseDefaultPicklist == true,
                        LockPicklist = pageField.IsReadOnly
                            ? !pageField.IsReadOnly
                            : viewTemplateFieldModel?.LockPicklist == true,
                        IsRequired = !pageField.IsReadOnly && viewTemplateFieldModel?.IsReadOnly != true && alwaysRequiredIfEditable.Contains(pageField.FieldName)
                            ? true
                            : viewTemplateFieldModel?.IsRequired == true,
                        PageFieldId = pageField.Id,
                        OrderNumber = i
                    };
                    resultFields.Add(newField);
                }
            }

            // The second pass keeps the remaining model fields in their current order. The check
            // by PageFieldId skips fields already placed as mandatory, and also later duplicates
            // of the same name.
            foreach (var viewTemplateFieldModel in modelFields)
            {
                var field = pageFields.FirstOrDefault(x => x.FieldName == viewTemplateFieldModel.FieldName);

                if (field != null && !resultFields.Any(x => x.PageFieldId == field.Id))
                {
                    // These are the model's own field objects, changed in place rather than
                    // copied. IsLocked is cleared because only mandatory fields are locked.
                    viewTemplateFieldModel.IsLocked = false;
                    viewTemplateFieldModel.IsReadOnly = field.IsReadOnly || viewTemplateFieldModel.IsReadOnly;
                    viewTemplateFieldModel.Picklist = field.IsReadOnly ? null : viewTemplateFieldModel.Picklist;
                    viewTemplateFieldModel.UseDefaultPicklist = !field.IsReadOnly && field.CanHaveDefaultPickList && viewTemplateFieldModel.UseDefaultPicklist;
                    // Unlike the first pass, this reads the already-merged IsReadOnly, so a field
                    // made read-only by the page isn't forced to required.
                    viewTemplateFieldModel.IsRequired = !viewTemplateFieldModel.IsReadOnly && alwaysRequiredIfEditable.Contains(viewTemplateFieldModel.FieldName) ? true : viewTemplateFieldModel.IsRequired;
                    viewTemplateFieldModel.PageFieldId = field.Id;
                    // Orders continue after what is already in the list. For example, with both
                    // sample header mandatory fields found at 0 and 1, the next fields get 2, 3
                    // and so on.
                    viewTemplateFieldModel.OrderNumber = resultFields.Count;

                    resultFields.Add(viewTemplateFieldModel);
                }
            }

            return resultFields;
        }

        /// <summary>
        /// Fills a copy from its source. Each child row is rebuilt with ViewTemplateId set to the
        /// copy's Id, and each field list is rebuilt through MobileViewConverter.CopyPartial.
        /// Returns quietly if either model is null, and expects every source collection to be
        /// non-null.
        /// </summary>
        private void CopyFields(MobileViewModel origin, MobileViewModel model)
        {
            if (origin == null || model == null)
            {
                return;
            }

            // Only GroupName is carried over. The access row is otherwise new and points at the
            // copy.
            model.ViewTemplateAccessRights = origin.ViewTemplateAccessRights
                .Select(x => new ViewTemplateAccessRightModel
                {
                    GroupName = x.GroupName,
                    ViewTemplateId = model.Id
                })
                .ToList();
            model.ViewTemplateAnalysesCodes = origin.ViewTemplateAnalysesCodes
                .Select(x => new ViewTemplateAnalysesCodeModel
                {
                    ACode = x.ACode,
                    OrderNumber = x.OrderNumber,
                    ViewTemplateId = model.Id
                })
                .ToList();

            model.ViewTemplateAnalysesDepts = origin.ViewTemplateAnalysesDepts
                .Select(x => new ViewTemplateAnalysesDeptModel
                {
                    Department = x.Department,
                    ViewTemplateId = model.Id
                })
                .ToList();

            model.ViewTemplateAnalysesCodesForSampleLogin = origin.ViewTemplateAnalysesCodesForSampleLogin
                .Select(x => new ViewTemplateAnalysesCodeModel
                {
                    ACode = x.ACode,
                    OrderNumber = x.OrderNumber,
                    ViewTemplateId = model.Id
                })
                .ToList();

            model.ViewTemplateAnalysesDeptsForSampleLogin = origin.ViewTemplateAnalysesDeptsForSampleLogin
                .Select(x => new ViewTemplateAnalysesDeptModel
                {
                    Department = x.Department,
                    ViewTemplateId = model.Id
                })
                .ToList();

            model.ViewTemplateLocCodes = origin.ViewTemplateLocCodes
                .Select(x => new ViewTemplateExtraLocCodeModel
                {
                    LocCode = x.LocCode,
                    ViewTemplateId = model.Id
                })
                .ToList();

            model.ViewTemplateSampleOwners = origin.ViewTemplateSampleOwners
                .Select(x => new ViewTemplateSampleOwnerModel
                {
                    Owner = x.Owner,
                    ViewTemplateId = model.Id
                })
                .ToList();

            // Field lists go through CopyPartial, so the copy holds only what that converter
            // carries over. The later merge with the page fields sets the locking, PageFieldId and
            // order.
            model.SampleDetailsFields = origin.SampleDetailsFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.SampleMobileHeaderFields = origin.SampleMobileHeaderFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.SampleTabletHeaderFields = origin.SampleTabletHeaderFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.SampleLoginFields = origin.SampleLoginFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.AnalysisDetailsFields = origin.AnalysisDetailsFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.AnalysisMobileHeaderFields = origin.AnalysisMobileHeaderFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.AnalysisTabletHeaderFields = origin.AnalysisTabletHeaderFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.ResultBottleFields = origin.ResultBottleFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.ResultMultiFields = origin.ResultMultiFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.ResultNarrativeFields = origin.ResultNarrativeFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();

            model.ResultSingleFields = origin.ResultSingleFields
                .Select(x => MobileViewConverter.CopyPartial(x))
                .ToList();
        }

        /// <summary>
        /// Collects every problem as a pair of error key and message, then throws one
        /// LogicValidationException holding them all, so the caller sees every invalid entry at
        /// once.
        /// </summary>
        private async Task ValidateMobileViewModel(MobileViewModel model, IEnumerable<PickListModel> pickListModels)
        {
            var errors = new List<Tuple<string, string>>();

            // Picklist names must match an existing PlName exactly, using ordinal, case-sensitive
            // string comparison. A null or empty name means no picklist and is not checked.
            if (!string.IsNullOrEmpty(model.NotColReasonList) &&
                pickListModels.All(x => x.PlName != model.NotColReasonList))
            {
                errors.Add(new Tuple<string, string>("notCollectedReasonList", "Please use any value from the list."));
            }

            // Each list is skipped when it is null (the ?. makes the test false), and only fields
            // with an unknown picklist add errors. The keys follow "picklist|<list>_<FieldName>",
            // for example "picklist|sampleLoginFields_sampleDepartment".
            if (model.AnalysisDetailsFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.AnalysisDetailsFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|analysisDetailsFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.AnalysisMobileHeaderFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.AnalysisMobileHeaderFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|analysisMobileHeaderFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.AnalysisTabletHeaderFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.AnalysisTabletHeaderFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|analysisTabletHeaderFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.ResultBottleFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.ResultBottleFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|resultFieldsBottle_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.ResultMultiFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.ResultMultiFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|resultFieldsMulti_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.ResultNarrativeFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.ResultNarrativeFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|resultFieldsNarrative_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.ResultSingleFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.ResultSingleFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|resultFieldsSingle_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.SampleDetailsFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.SampleDetailsFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|sampleDetailsFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.SampleMobileHeaderFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.SampleMobileHeaderFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|sampleMobileHeaderFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.SampleTabletHeaderFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.SampleTabletHeaderFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|sampleTabletHeaderFields_{x.FieldName}", "Please use any value from the list.")));
            }

            if (model.SampleLoginFields?.Any(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist)) == true)
            {
                errors.AddRange(model.SampleLoginFields
                    .Where(x => !string.IsNullOrEmpty(x.Picklist) && pickListModels.All(y => y.PlName != x.Picklist))
                    .Select(x => new Tuple<string, string>($"picklist|sampleLoginFields_{x.FieldName}", "Please use any value from the list.")));
            }

            // When sample creation is allowed and location codes are limited, the template needs
            // either explicit location codes or owners who own at least one location code.
            // ViewTemplateLocCodes and ViewTemplateSampleOwners must not be null.
            if (model.AllowSampleCreation
                && model.LimitLocationCodes
                && !model.ViewTemplateLocCodes.Any())
            {
                if (!model.ViewTemplateSampleOwners.Any())
                {
                    errors.Add(new Tuple<string, string>("mobileViewTemplate", "Please select individual location codes or location owner."));
                }
                else
                {
                    // Sample owners stand in for explicit codes only if the location list has
                    // codes for them. An empty result rejects the chosen owners.
                    var sampleOwners = model.ViewTemplateSampleOwners.Select(x => x.Owner);
                    var locationCodes = await _locationListQueries.GetLocationCodesByOwners(sampleOwners);

                    if (!locationCodes.Any())
                    {
                        errors.Add(new Tuple<string, string>("createSamples", "Please select individual location codes or another location owner. Location owners must own at least one location code."));
                    }
                }
            }

            // Nothing is thrown when no errors were collected, and the caller goes on to write.
            if (errors.Any())
            {
                throw new LogicValidationException(errors);
            }
        }
    }
}
