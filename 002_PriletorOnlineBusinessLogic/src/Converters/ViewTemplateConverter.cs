/*
 * Converts view template entities into view template models and sorts page field lists into
 * per-page field settings lists. ToModel copies the template's own settings and splits analysis
 * codes and departments by their ForSampleLogin flag. It sorts the template's page fields into
 * eleven page lists by comparing each field's page Name with a CustomizablePage title, converting
 * each field with ToViewTemplateFieldModel. Access rights go through
 * ToViewTemplateAccessRightModel with no groups. The list overload of ToFieldSettingsModel
 * converts each field with the single-model overload and appends it to the list for its page. No
 * state is kept between calls.
 */
namespace Priletor.Online.BusinessLogic.Converters {
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Common.Enums;
    using Common.Utils;
    using Priletor.Online.Models;
    using Priletor.Online.Models.PageModels;
    using Priletor.Online.Models.ViewTemplateModels;

    /// <summary>
    /// Holds only static conversion methods; four of the five are extension methods, so they can be
    /// called on the entity or model itself, while the list overload of ToFieldSettingsModel must
    /// be called through the class.
    /// </summary>
    public static class ViewTemplateConverter {

        /// <summary>
        /// Returns null for a null entity. Null code and department collections become empty lists.
        /// ViewTemplateLocCodes, ViewTemplateLocOwners, ViewTemplatePageFields and each page
        /// field's PageField.Page are read without null checks, so they must be loaded before this
        /// call.
        /// </summary>
        public static ViewTemplateModel ToModel(this DataAccess.Entities.ViewTemplate entity) {
            if (entity == null) return null;

            // The Select is deferred and stays null when the collection is null. It is enumerated
            // twice below, once for each ForSampleLogin split, so each split gets its own model
            // instances.
            var analysesDepts =
                entity.ViewTemplateADepts?.Select(d =>
                    new ViewTemplateAnalysesDeptModel {
                        Id = d.Id,
                        ViewTemplateId = d.ViewTemplateId,
                        Department = d.Department,
                        ForSampleLogin = d.ForSampleLogin,
                        CreatedOn = d.CreatedOn,
                        CreatedBy = d.CreatedBy,
                        UpdatedOn = d.UpdatedOn,
                        UpdatedBy = d.UpdatedBy
                    });

            // Deferred like the departments above and enumerated twice. The non-sample-login and
            // sample-login lists are each ordered by OrderNumber.
            var analysesCodes =
                entity.ViewTemplateAnalysesCodes?.Select(c =>
                    new ViewTemplateAnalysesCodeModel {
                        Id = c.Id,
                        ViewTemplateId = c.ViewTemplateId,
                        ACode = c.ACode,
                        OrderNumber = c.OrderNumber,
                        ForSampleLogin = c.ForSampleLogin,
                        CreatedOn = c.CreatedOn,
                        CreatedBy = c.CreatedBy,
                        UpdatedOn = c.UpdatedOn,
                        UpdatedBy = c.UpdatedBy
                    });


            // Example: codes that are not for sample login with OrderNumber 3 and 1, plus one
            // sample-login code at 2, give ViewTemplateAnalysesCodes in order 1, 3 and the
            // sample-login list holding 2. Access rights get no groups, so GroupDescription stays
            // null; they are ordered by GroupName. Each field list keeps only page fields whose
            // page Name equals that page's title. A field on a page matching none of the eleven
            // titles lands in no list. A field whose PageField has no Field is kept as a null
            // entry.
            return new ViewTemplateModel {
                Id = entity.Id,
                Name = entity.Name,
                AllAnalyses = entity.AllAnalyses,
                AutoColDateSetting = entity.AutoColDateSetting,
                NotColReasonList = entity.NotColReasonList,
                LockNotColPicklist = entity.LockNotColPicklist,
                EveryoneAccess = entity.EveryoneAccess,
                AllowSampleCreation = entity.AllowSampleCreation,
                LimitLocationCodes = entity.LimitLocationCodes,
                AllowChangingDefaultAnlList = entity.AllowChangingDefaultAnlList,
                EnableAttachmentsSync = entity.EnableAttachmentsSync,
                UseAllAnalysesOnSampleLogin = entity.UseAllAnalysesOnSampleLogin,
                ViewTemplateAnalysesCodes = analysesCodes?.Where(x => !x.ForSampleLogin).OrderBy(x => x.OrderNumber).ToList() ?? new List<ViewTemplateAnalysesCodeModel>(),
                ViewTemplateAnalysesCodesForSampleLogin = analysesCodes?.Where(x => x.ForSampleLogin).OrderBy(x => x.OrderNumber).ToList() ?? new List<ViewTemplateAnalysesCodeModel>(),
                ViewTemplateAnalysesDepts = analysesDepts ?.Where(x => !x.ForSampleLogin).OrderBy(x => x.Department).ToList() ?? new List<ViewTemplateAnalysesDeptModel>(),
                ViewTemplateAnalysesDeptsForSampleLogin = analysesDepts ?.Where(x => x.ForSampleLogin).OrderBy(x => x.Department).ToList() ?? new List<ViewTemplateAnalysesDeptModel>(),
                ViewTemplateLocCodes = entity.ViewTemplateLocCodes.Select(x => new ViewTemplateExtraLocCodeModel(x.ViewTemplateId, x.Loccode)).ToList(),
                ViewTemplateSampleOwners = entity.ViewTemplateLocOwners.Select(x => new ViewTemplateSampleOwnerModel(x.ViewTemplateId, x.Lsampowner)).ToList(),
                ViewTemplateAccessRights = entity
                    .ViewTemplateAccessRights?.Select(ar => ToViewTemplateAccessRightModel(ar, null)).OrderBy(x => x.GroupName).ToList() ??
                    new List<ViewTemplateAccessRightModel>(),
                IsDefault = entity.IsDefault,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy,
                SampleMobileHeaderFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleMobile.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                SampleTabletHeaderFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleTablet.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                SampleDetailsFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleDetails.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                AnalysisMobileHeaderFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisMobile.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                AnalysisTabletHeaderFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisTablet.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                AnalysisDetailsFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisDetails.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                ResultSingleFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultSingle.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                ResultMultiFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultMulti.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                ResultBottleFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultBottle.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                ResultNarrativeFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultNarrative.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList(),
                SampleLoginFields =
                    entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleLogin.GetTitle())
                        .Select(f => ToViewTemplateFieldModel(f)).ToList()
            };
        }


        /// <summary>
        /// Expects a non-null entity, since entity.PageField is read directly. Returns null only
        /// when PageField or its Field is missing.
        /// </summary>
        public static ViewTemplateFieldModel ToViewTemplateFieldModel(this DataAccess.Entities.ViewTemplatePageField entity) {
            
            if (entity.PageField?.Field == null) return null;

            // Table, column, name, type, length and nullability come from the shared Field
            // definition. Locked, read-only, picklist, required and order come from this
            // template's own row. ShowSpecFields is true only when the field's TableName matches
            // the Sample entity title, ignoring case.
            return new ViewTemplateFieldModel {
                TableName = entity.PageField.Field.TableName,           
                ColumnName= entity.PageField.Field.ColumnName,
                FieldName = entity.PageField.Field.FieldName,
                DataType = entity.PageField.Field.DataType,
                DataLength = entity.PageField.Field.DataLength,
                IsNullable = entity.PageField.Field.IsNullable,
                IsUserField = entity.PageField.Field.IsUserField,
                IsLocked = entity.IsLocked,
                IsReadOnly = entity.IsReadOnly,
                Picklist = entity.Picklist,
                UseDefaultPicklist = entity.UseDefaultPicklist,
                LockPicklist = entity.LockPicklist,
                IsRequired = entity.IsRequired,
                OrderNumber = entity.OrderNumber,
                PageFieldId = entity.PageFieldId,
                ShowSpecFields = string.Equals(entity.PageField.Field.TableName, EntityType.Sample.GetTitle(), StringComparison.InvariantCultureIgnoreCase)
            };
        }

        /// <summary>
        /// Groups are optional and are only used to look up a description.
        /// </summary>
        public static ViewTemplateAccessRightModel ToViewTemplateAccessRightModel(this DataAccess.Entities.ViewTemplateAccessRight entity, IEnumerable<GroupModel> groups ) {
            if (entity == null) return null;

            // The match on group name is exact and case-sensitive, and the first match wins. A
            // null groups argument or a missing group leaves the description null.
            var description = groups?.FirstOrDefault(x=>x.Name == entity.GroupName)?.Description;

            return new ViewTemplateAccessRightModel {
                Id = entity.Id,
                ViewTemplateId = entity.ViewTemplateId,
                GroupName = entity.GroupName,
                GroupDescription = description,
                CreatedBy = entity.CreatedBy,
                CreatedOn = entity.CreatedOn,
                UpdatedBy = entity.UpdatedBy,
                UpdatedOn = entity.UpdatedOn
            };
        }

        /// <summary>
        /// Returns null for a null model. PageFieldId is not set here; the list overload fills it
        /// in after conversion.
        /// </summary>
        public static ViewTemplateFieldSettingsModel ToFieldSettingsModel(this PageFieldWithFieldNameModel model) {
            if (model == null) return null;
            // Fields whose DataType is "DATE" never offer a picklist. For example, DataType "DATE"
            // with CanHavePickList true yields CanHavePickList false. The comparison is
            // case-sensitive, so any other spelling of the type still passes CanHavePickList
            // through.
            var showPickList = model.DataType != "DATE" && model.CanHavePickList;
            return new ViewTemplateFieldSettingsModel {
                DisplayFieldName = model.FriendlyFieldName,
                FieldName = model.FieldName,
                CanHavePickList = showPickList,
                CanHaveDefaultPickList = model.CanHaveDefaultPickList,
                IsReadOnly = model.IsReadOnly
            };
        }
    

        /// <summary>
        /// Sorts the available page fields into the list of each template page they belong to;
        /// without deptRequired the sample department is left off the sample login list.
        /// </summary>
        public static ViewTemplateFieldSettingsListsModel ToFieldSettingsModel(IEnumerable<PageFieldWithFieldNameModel> pageFields, IEnumerable<PageModel> pages, bool deptRequired) {
            // The result is filled only through AddRange on its per-page lists.
            var result = new ViewTemplateFieldSettingsListsModel();
            foreach (var page in pages) {
                // Keeps only the fields of the current page. The second filter drops the
                // "sampleDepartment" field only when deptRequired is false and the page is
                // TemplateSampleLogin. For example, with deptRequired false that field is left off
                // the login list but still appears on any other page that has it.
                var fields = pageFields.Where(f => f.PageId == page.Id)
                    .Where(f => deptRequired || page.Page != CustomizablePage.TemplateSampleLogin || f.FieldName != "sampleDepartment")
                    .Select(f => {
                        // The single-model overload does not know the page field id, so it is
                        // copied from the source row here. A null field cannot reach this point,
                        // because f.PageId above would already have been read from it.
                        var field = f.ToFieldSettingsModel();
                        field.PageFieldId = f.Id;
                        return field;
                    });
                // The fields query is deferred and only runs inside AddRange. A page whose Page is
                // not one of these eleven cases is skipped, and its fields are never converted. A
                // page listed twice adds its fields to the same list twice.
                switch (page.Page) {
                    case CustomizablePage.TemplateSampleMobile: result.SampleMobileHeaderFields.AddRange(fields); break;
                    case CustomizablePage.TemplateSampleTablet: result.SampleTabletHeaderFields.AddRange(fields); break;
                    case CustomizablePage.TemplateSampleDetails: result.SampleDetailsFields.AddRange(fields); break;
                    case CustomizablePage.TemplateSampleLogin: result.SampleLoginFields.AddRange(fields); break;
                    case CustomizablePage.TemplateAnalysisMobile: result.AnalysisMobileHeaderFields.AddRange(fields); break;
                    case CustomizablePage.TemplateAnalysisTablet: result.AnalysisTabletHeaderFields.AddRange(fields); break;
                    case CustomizablePage.TemplateAnalysisDetails: result.AnalysisDetailsFields.AddRange(fields); break;
                    case CustomizablePage.TemplateResultSingle: result.ResultSingleFields.AddRange(fields); break;
                    case CustomizablePage.TemplateResultMulti: result.ResultMultiFields.AddRange(fields); break;
                    case CustomizablePage.TemplateResultBottle: result.ResultBottleFields.AddRange(fields); break;
                    case CustomizablePage.TemplateResultNarrative: result.ResultNarrativeFields.AddRange(fields); break;
                }
            }
            return result;
        }
    }
}
