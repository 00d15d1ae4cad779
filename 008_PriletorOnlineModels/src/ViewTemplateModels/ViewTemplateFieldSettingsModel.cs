namespace Priletor.Online.Models.ViewTemplateModels
{
    /// <summary>
    /// View Template Field Settings Model
    /// </summary>
    public class ViewTemplateFieldSettingsModel
    {
        /// <summary>
        /// Gets or sets the field name
        /// </summary>
        /// <value>
        /// The datafield.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the display label
        /// </summary>
        /// <value>
        /// The datalabel.
        /// </value>
        public string DisplayFieldName { get; set; }

        /// <summary>
        /// Gets or sets if the field is ReadOnly.
        /// </summary>
        /// <value>
        /// True if the field is ReadOnly.
        /// </value>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the field has a static Pick List
        /// </summary>
        /// <value>
        /// True if the field has a Pick List.
        /// </value>
        public bool CanHavePickList { get; set; }

        /// <summary>
        /// Gets or sets whether the field can have a default Pick List.
        /// </summary>
        /// <value>
        /// True if the field can have a default Pick List.
        /// </value>
        public bool CanHaveDefaultPickList { get; set; }

        /// <summary>
        /// Gets or sets whether the field should be defaulted to required if the field is editable
        /// </summary>
        /// <value>
        /// Whether the field should be defaulted to required if the field is editable
        /// </value>
        public bool AlwaysRequiredIfEditable { get; set; }
        
        /// <summary>
        /// Gets or sets the Page Field Id
        /// </summary>
        /// <value>
        /// The Page Field Id.
        /// </value>
        public int PageFieldId { get; set; }

        /// <summary>
        /// Gets or sets the display mode
        /// </summary>
        /// <value>
        /// The display mode.
        /// </value>
        public string DisplayMode { get; set; }

        /// <summary>
        /// Gets or sets if the field is user defined.
        /// </summary>
        /// <value>
        /// True if the field is user defined.
        /// </value>
        public bool IsUserField { get; set; }

        /// <summary>
        /// Gets or sets the user field display label
        /// </summary>
        /// <value>
        /// The user field display label.
        /// </value>
        public string UserFieldName { get; set; }
    }
}
