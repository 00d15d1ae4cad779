/*
 * Turns a stored view template and its child rows into the model the mobile client reads, and
 * copies a model's settings back onto an entity. The template-level ToMobileModel builds the child
 * lists: it splits analysis codes and departments by their sample-login flag and sorts them. It
 * maps access rights with the supplied groups and routes page fields through the per-field
 * ToMobileModel overload, grouped by page name. PopulateEntity and CopyPartial work on single
 * objects and share no state with the other methods.
 */
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class MobileViewConverter
    {
        /// <summary>
        /// Returns null for a null entity. The groups are passed only to the access-right mapping,
        /// and deptRequired only affects which sample-login fields are kept.
        /// </summary>
        public static MobileViewModel ToMobileModel(this ViewTemplate entity, IEnumerable<GroupModel> groups, bool deptRequired)
        {
            if (entity == null) return null;

            // This is a deferred projection, so each Where below runs the Select again and builds
            // its own model instances. If the collection is null, depts is null and the ??
            // fallbacks below produce empty lists.
            var depts = entity.ViewTemplateADepts?.Select(d => new ViewTemplateAnalysesDeptModel
            {
                Id = d.Id,
                ViewTemplateId = d.ViewTemplateId,
                Department = d.Department,
                ForSampleLogin = d.ForSampleLogin,
                CreatedOn = d.CreatedOn,
                CreatedBy = d.CreatedBy,
                UpdatedOn = d.UpdatedOn,
                UpdatedBy = d.UpdatedBy
            });
            // Codes are later split by ForSampleLogin into two lists, each ordered by OrderNumber.
            // For example, codes with order numbers 3 (not login), 1 (login) and 2 (not login)
            // give [2, 3] and [1].
            var codes = entity.ViewTemplateAnalysesCodes?.Select(c => new ViewTemplateAnalysesCodeModel
            {
                Id = c.Id,
                ViewTemplateId = c.ViewTemplateId,
                ACode = c.ACode,
                ForSampleLogin = c.ForSampleLogin,
                OrderNumber = c.OrderNumber,
                CreatedOn = c.CreatedOn,
                CreatedBy = c.CreatedBy,
                UpdatedOn = c.UpdatedOn,
                UpdatedBy = c.UpdatedBy
            });

            // Each page-field list keeps the fields whose page name equals the title of one
            // CustomizablePage value. For sample login, a field named "sampleDepartment" is kept
            // only when deptRequired is true. With deptRequired false, that field is dropped and
            // every other login field stays. A field whose PageField has no Field becomes a null
            // entry in these lists, because the per-field overload returns null for it. Access
            // rights are sorted by GroupName after mapping.
            return new MobileViewModel
            {
                Id = entity.Id,
                Name = entity.Name,
                AllAnalyses = entity.AllAnalyses,
                AutoColDateSetting = entity.AutoColDateSetting,
                NotColReasonList = entity.NotColReasonList,
                LockNotColPicklist = entity.LockNotColPicklist,
                EveryoneAccess = entity.EveryoneAccess,
                AllowSampleCreation = entity.AllowSampleCreation,
                AllowChangingDefaultAnlList = entity.AllowChangingDefaultAnlList,
                LimitLocationCodes = entity.LimitLocationCodes,
                EnableAttachmentsSync = entity.EnableAttachmentsSync,
                UseAllAnalysesOnSampleLogin = entity.UseAllAnalysesOnSampleLogin,
                ViewTemplateAnalysesCodes = codes?.Where(x => !x.ForSampleLogin)
                    .OrderBy(x => x.OrderNumber).ToList() ?? new List<ViewTemplateAnalysesCodeModel>(),
                ViewTemplateAnalysesCodesForSampleLogin = codes?.Where(x => x.ForSampleLogin)
                    .OrderBy(x => x.OrderNumber).ToList() ?? new List<ViewTemplateAnalysesCodeModel>(),
                ViewTemplateAnalysesDepts = depts?.Where(x => !x.ForSampleLogin)
                    .OrderBy(x => x.Department).ToList() ?? new List<ViewTemplateAnalysesDeptModel>(),
                ViewTemplateAnalysesDeptsForSampleLogin = depts?.Where(x => x.ForSampleLogin)
                    .OrderBy(x => x.Department).ToList() ?? new List<ViewTemplateAnalysesDeptModel>(),
                ViewTemplateLocCodes = entity.ViewTemplateLocCodes
                    .Select(x => new ViewTemplateExtraLocCodeModel(x.ViewTemplateId, x.Loccode)).ToList(),
                ViewTemplateSampleOwners = entity.ViewTemplateLocOwners
                    .Select(x => new ViewTemplateSampleOwnerModel(x.ViewTemplateId, x.Lsampowner)).ToList(),
                ViewTemplateAccessRights = entity.ViewTemplateAccessRights?.Select(ar => ar.ToViewTemplateAccessRightModel(groups))
                    .OrderBy(x => x.GroupName).ToList() ?? new List<ViewTemplateAccessRightModel>(),
                IsDefault = entity.IsDefault,
                CreatedOn = entity.CreatedOn,
                CreatedBy = entity.CreatedBy,
                UpdatedOn = entity.UpdatedOn,
                UpdatedBy = entity.UpdatedBy,

                SampleMobileHeaderFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleMobile.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                SampleTabletHeaderFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleTablet.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                SampleDetailsFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleDetails.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                SampleLoginFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateSampleLogin.GetTitle()).Where(f => deptRequired || (!deptRequired && f.PageField.Field.FieldName != "sampleDepartment")).Select(f => f.ToMobileModel()).ToList(),
                AnalysisMobileHeaderFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisMobile.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                AnalysisTabletHeaderFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisTablet.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                AnalysisDetailsFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateAnalysisDetails.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                ResultSingleFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultSingle.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                ResultMultiFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultMulti.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                ResultBottleFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultBottle.GetTitle()).Select(f => f.ToMobileModel()).ToList(),
                ResultNarrativeFields = entity.ViewTemplatePageFields.Where(f => f.PageField.Page.Name == CustomizablePage.TemplateResultNarrative.GetTitle()).Select(f => f.ToMobileModel()).ToList()
            };
        }

        /// <summary>
        /// Maps one template page field. Null settings get fixed defaults: IsReadOnly becomes true,
        /// while LockPicklist and IsRequired become false. OrderNumber becomes 0, so unordered
        /// fields sort first if a caller orders by it.
        /// </summary>
        public static MobileViewFieldModel ToMobileModel(this ViewTemplatePageField entity)
        {
            // The null-conditional check covers both a missing PageField and a missing Field. The
            // entity argument itself is not checked.
            if (entity.PageField?.Field == null) return null;
            return new MobileViewFieldModel
            {
                FieldName = entity.PageField.Field.FieldName,
                IsLocked = entity.IsLocked,
                IsReadOnly = entity.IsReadOnly ?? true,
                Picklist = entity.Picklist,
                UseDefaultPicklist = entity.UseDefaultPicklist,
                LockPicklist = entity.LockPicklist ?? false,
                IsRequired = entity.IsRequired ?? false,
                OrderNumber = entity.OrderNumber ?? 0
            };
        }

        /// <summary>
        /// Copies only the scalar settings onto an existing entity. Id, the audit "updated" fields
        /// and all child collections are left as they are. A null model leaves the entity
        /// unchanged.
        /// </summary>
        public static void PopulateEntity(this MobileViewModel model, ViewTemplate entity)
        {
            if (model == null) return;
            // CreatedOn is set to the current UTC time on every call, even if the entity already
            // had a value.
            entity.CreatedOn = System.DateTime.UtcNow;
            entity.AllAnalyses = model.AllAnalyses;
            entity.AutoColDateSetting = model.AutoColDateSetting;
            entity.IsDefault = model.IsDefault;
            entity.LockNotColPicklist = model.LockNotColPicklist;
            entity.EveryoneAccess = model.EveryoneAccess;
            // Name is copied as given, and a null model name becomes a null entity name.
            entity.Name = model.Name;
            entity.NotColReasonList = model.NotColReasonList;
            entity.AllowSampleCreation = model.AllowSampleCreation;
            entity.UseAllAnalysesOnSampleLogin = model.UseAllAnalysesOnSampleLogin;
            entity.AllowChangingDefaultAnlList = model.AllowChangingDefaultAnlList;
            entity.LimitLocationCodes = model.LimitLocationCodes;
            entity.EnableAttachmentsSync = model.EnableAttachmentsSync;
        }

        /// <summary>
        /// Makes a new field model from the listed properties and returns null for a null origin.
        /// PageFieldId is carried over even though the entity-based ToMobileModel never sets it.
        /// UseDefaultPicklist is not copied, so the copy keeps that property's default value.
        /// </summary>
        public static MobileViewFieldModel CopyPartial(this MobileViewFieldModel origin)
        {
            if (origin == null) return null;
            // The copy is a separate instance, so changing its scalar values does not affect the
            // origin.
            return new MobileViewFieldModel
            {
                FieldName = origin.FieldName,
                IsLocked = origin.IsLocked,
                IsReadOnly = origin.IsReadOnly,
                LockPicklist = origin.LockPicklist,
                IsRequired = origin.IsRequired,
                OrderNumber = origin.OrderNumber,
                PageFieldId = origin.PageFieldId,
                Picklist = origin.Picklist
            };
        }
    }
}
