using System.Collections.Generic;

namespace Priletor.Online.Models
{
    /// <summary>
    /// A view template as the mobile and tablet clients use it: its settings, the analyses,
    /// departments, location codes, sample owners and groups it is limited to, and the fields of
    /// each page in their order.
    /// </summary>
    public class MobileViewModel : BaseModel
    {
        public string Name { get; set; }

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

        /// <summary>
        /// The built-in template, which can be neither changed nor deleted.
        /// </summary>
        public bool? IsDefault { get; set; }

        public List<ViewTemplateAnalysesCodeModel> ViewTemplateAnalysesCodes { get; set; }

        public List<ViewTemplateAnalysesCodeModel> ViewTemplateAnalysesCodesForSampleLogin { get; set; }

        public List<ViewTemplateAnalysesDeptModel> ViewTemplateAnalysesDepts { get; set; }

        public List<ViewTemplateAnalysesDeptModel> ViewTemplateAnalysesDeptsForSampleLogin { get; set; }

        public List<ViewTemplateExtraLocCodeModel> ViewTemplateLocCodes { get; set; }

        public List<ViewTemplateSampleOwnerModel> ViewTemplateSampleOwners { get; set; }

        public List<ViewTemplateAccessRightModel> ViewTemplateAccessRights { get; set; }

        public List<MobileViewFieldModel> SampleMobileHeaderFields { get; set; }

        public List<MobileViewFieldModel> SampleTabletHeaderFields { get; set; }

        public List<MobileViewFieldModel> SampleDetailsFields { get; set; }

        public List<MobileViewFieldModel> SampleLoginFields { get; set; }

        public List<MobileViewFieldModel> AnalysisMobileHeaderFields { get; set; }

        public List<MobileViewFieldModel> AnalysisTabletHeaderFields { get; set; }

        public List<MobileViewFieldModel> AnalysisDetailsFields { get; set; }

        public List<MobileViewFieldModel> ResultSingleFields { get; set; }

        public List<MobileViewFieldModel> ResultMultiFields { get; set; }

        public List<MobileViewFieldModel> ResultBottleFields { get; set; }

        public List<MobileViewFieldModel> ResultNarrativeFields { get; set; }
    }

    /// <summary>
    /// One field of a page in a view template, with its pick list and its place on the page.
    /// </summary>
    public class MobileViewFieldModel
    {
        public string FieldName { get; set; }

        public int PageFieldId { get; set; }

        /// <summary>
        /// Mandatory fields are locked, so the administrator cannot remove them.
        /// </summary>
        public bool IsLocked { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsRequired { get; set; }

        public string Picklist { get; set; }

        public bool UseDefaultPicklist { get; set; }

        public bool LockPicklist { get; set; }

        public int OrderNumber { get; set; }
    }

    /// <summary>
    /// An analysis code a view template offers, for the views or for sample login.
    /// </summary>
    public class ViewTemplateAnalysesCodeModel : BaseModel
    {
        public int ViewTemplateId { get; set; }

        public string ACode { get; set; }

        public int OrderNumber { get; set; }

        public bool ForSampleLogin { get; set; }
    }

    /// <summary>
    /// An analysis department a view template offers, for the views or for sample login.
    /// </summary>
    public class ViewTemplateAnalysesDeptModel : BaseModel
    {
        public int ViewTemplateId { get; set; }

        public string Department { get; set; }

        public bool ForSampleLogin { get; set; }
    }

    /// <summary>
    /// A location code a view template is limited to.
    /// </summary>
    public class ViewTemplateExtraLocCodeModel : BaseModel
    {
        public ViewTemplateExtraLocCodeModel() { }

        public ViewTemplateExtraLocCodeModel(int viewTemplateId, string locCode)
        {
            ViewTemplateId = viewTemplateId;
            LocCode = locCode;
        }

        public int ViewTemplateId { get; set; }

        public string LocCode { get; set; }
    }

    /// <summary>
    /// A user group that may use a view template.
    /// </summary>
    public class ViewTemplateAccessRightModel : BaseModel
    {
        public int ViewTemplateId { get; set; }

        public string GroupName { get; set; }

        public string GroupDescription { get; set; }
    }
}
