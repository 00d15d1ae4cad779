/*
 * Two plain models with no logic of their own. The template mirrors MobileViewModel's settings and
 * limit lists. Its page lists hold ViewTemplateFieldModel entries, which add the column definition
 * to the settings a field has on the page. Several of those settings are nullable here but plain
 * values in MobileViewFieldModel, so code that converts between the two shapes has to supply a
 * value for null.
 */
using System.Collections.Generic;

namespace Priletor.Online.Models.ViewTemplateModels
{
    /// <summary>
    /// A view template as the web reads it: the settings and limits of MobileViewModel, with each
    /// page's fields described in full (table, column and type).
    /// </summary>
    public class ViewTemplateModel : BaseModel
    {
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so this can be left unset, while the plain flags below fall back to false when
        /// not given.
        /// </summary>
        public bool? AllAnalyses { get; set; }

        public int AutoColDateSetting { get; set; }

        public string NotColReasonList { get; set; }

        public bool LockNotColPicklist { get; set; }

        public bool EveryoneAccess { get; set; }

        public bool AllowSampleCreation { get; set; }

        public bool AllowChangingDefaultAnlList { get; set; }

        public bool LimitLocationCodes { get; set; }

        public bool EnableAttachmentsSync { get; set; }

        public bool UseAllAnalysesOnSampleLogin { get; set; }

        public bool? IsDefault { get; set; }

        /// <summary>
        /// Has the same element type as the sample login list below, and each entry also carries
        /// its own ForSampleLogin flag.
        /// </summary>
        public List<ViewTemplateAnalysesCodeModel> ViewTemplateAnalysesCodes { get; set; }

        public List<ViewTemplateAnalysesCodeModel> ViewTemplateAnalysesCodesForSampleLogin { get; set; }

        public List<ViewTemplateAnalysesDeptModel> ViewTemplateAnalysesDepts { get; set; }

        public List<ViewTemplateAnalysesDeptModel> ViewTemplateAnalysesDeptsForSampleLogin { get; set; }

        public List<ViewTemplateExtraLocCodeModel> ViewTemplateLocCodes { get; set; }

        public List<ViewTemplateSampleOwnerModel> ViewTemplateSampleOwners { get; set; }

        public List<ViewTemplateAccessRightModel> ViewTemplateAccessRights { get; set; }

        /// <summary>
        /// The eleven page lists from here on all hold ViewTemplateFieldModel and match
        /// MobileViewModel's same-named MobileViewFieldModel lists one for one.
        /// </summary>
        public List<ViewTemplateFieldModel> SampleMobileHeaderFields { get; set; }

        public List<ViewTemplateFieldModel> SampleTabletHeaderFields { get; set; }

        public List<ViewTemplateFieldModel> SampleDetailsFields { get; set; }

        public List<ViewTemplateFieldModel> SampleLoginFields { get; set; }

        public List<ViewTemplateFieldModel> AnalysisMobileHeaderFields { get; set; }

        public List<ViewTemplateFieldModel> AnalysisTabletHeaderFields { get; set; }

        public List<ViewTemplateFieldModel> AnalysisDetailsFields { get; set; }

        public List<ViewTemplateFieldModel> ResultSingleFields { get; set; }

        public List<ViewTemplateFieldModel> ResultMultiFields { get; set; }

        public List<ViewTemplateFieldModel> ResultBottleFields { get; set; }

        public List<ViewTemplateFieldModel> ResultNarrativeFields { get; set; }
    }

    /// <summary>
    /// One field of a page in a view template: the field's definition and its settings on the page.
    /// </summary>
    public class ViewTemplateFieldModel
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string FieldName { get; set; }

        public string DataType { get; set; }

        public int? DataLength { get; set; }

        public bool? IsNullable { get; set; }

        public bool IsUserField { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>
        /// IsReadOnly, LockPicklist, IsRequired and OrderNumber are nullable here but plain values
        /// in MobileViewFieldModel, so copying into that model needs a value chosen for null.
        /// </summary>
        public bool? IsReadOnly { get; set; }

        public string Picklist { get; set; }

        public bool UseDefaultPicklist { get; set; }

        public bool? LockPicklist { get; set; }

        public bool? IsRequired { get; set; }

        public int? OrderNumber { get; set; }

        /// <summary>
        /// Non-nullable, so an id that is never set reads as 0.
        /// </summary>
        public int PageFieldId { get; set; }

        /// <summary>
        /// True for the fields of the sample table, which carry special fields.
        /// </summary>
        public bool ShowSpecFields { get; set; }
    }
}
