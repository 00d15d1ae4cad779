using System.Collections.Generic;

namespace Priletor.Online.Models.ViewTemplateModels
{
    /// <summary>
    /// View Template Field Settings Model
    /// </summary>
    public class ViewTemplateFieldSettingsListsModel
    {
        /// <summary>
        /// Gets or sets the sample mobile header fields.
        /// </summary>
        /// <value>
        /// The sample browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> SampleMobileHeaderFields { get; set; }

        /// <summary>
        /// Gets or sets the sample tablet header fields.
        /// </summary>
        /// <value>
        /// The sample browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> SampleTabletHeaderFields { get; set; }

        /// <summary>
        /// Gets or sets the sample details fields.
        /// </summary>
        /// <value>
        /// The sample browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> SampleDetailsFields { get; set; }

        /// <summary>
        /// Gets or sets the sample login fields.
        /// </summary>
        /// <value>
        /// The sample browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> SampleLoginFields { get; set; }
        
        /// <summary>
        /// Gets or sets the analysis header filds.
        /// </summary>
        /// <value>
        /// The analysis browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> AnalysisMobileHeaderFields { get; set; }

        /// <summary>
        /// Gets or sets the analysis tablet header filds.
        /// </summary>
        /// <value>
        /// The analysis browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> AnalysisTabletHeaderFields { get; set; }

        /// <summary>
        /// Gets or sets the analysis fields.
        /// </summary>
        /// <value>
        /// The analysis browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> AnalysisDetailsFields { get; set; }

        /// <summary>
        /// Gets or sets the result Single Page fields.
        /// </summary>
        /// <value>
        /// The result Single Page browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> ResultSingleFields { get; set; }

        /// <summary>
        /// Gets or sets the result Multi Page fields.
        /// </summary>
        /// <value>
        /// The result Multi Page browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> ResultMultiFields { get; set; }

        /// <summary>
        /// Gets or sets the result Bottle Page fields.
        /// </summary>
        /// <value>
        /// The result Bottle Page browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> ResultBottleFields { get; set; }

        /// <summary>
        /// Gets or sets the result Narrative Page fields.
        /// </summary>
        /// <value>
        /// The result Narrative Page browser fields.
        /// </value>
        public List<ViewTemplateFieldSettingsModel> ResultNarrativeFields { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTemplateFieldSettingsListsModel"/> class.
        /// </summary>
        public ViewTemplateFieldSettingsListsModel()
        {
            // Every list starts empty rather than null, so screens with no configured fields can
            // be iterated without null checks.
            AnalysisDetailsFields = new List<ViewTemplateFieldSettingsModel>();
            AnalysisMobileHeaderFields = new List<ViewTemplateFieldSettingsModel>();
            AnalysisTabletHeaderFields = new List<ViewTemplateFieldSettingsModel>();
            ResultBottleFields = new List<ViewTemplateFieldSettingsModel>();
            ResultMultiFields = new List<ViewTemplateFieldSettingsModel>();
            ResultNarrativeFields = new List<ViewTemplateFieldSettingsModel>();
            ResultSingleFields = new List<ViewTemplateFieldSettingsModel>();
            SampleDetailsFields = new List<ViewTemplateFieldSettingsModel>();
            SampleMobileHeaderFields = new List<ViewTemplateFieldSettingsModel> ();
            SampleTabletHeaderFields = new List<ViewTemplateFieldSettingsModel>();
            SampleLoginFields = new List<ViewTemplateFieldSettingsModel>();
        }
    }
}
