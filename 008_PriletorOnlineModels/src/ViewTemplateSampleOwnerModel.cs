namespace Priletor.Online.Models
{
    /// <summary>
    /// ViewTemplateSampleOwnerModel class.
    /// </summary>
    public class ViewTemplateSampleOwnerModel : BaseModel
    {
        /// <summary>
        /// Gets or sets the ViewTemplateId.
        /// </summary>
        /// <value>
        /// The ViewTemplateId.
        /// </value>
        public int ViewTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public string Owner { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTemplateSampleOwnerModel" /> class.
        /// </summary>
        public ViewTemplateSampleOwnerModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewTemplateSampleOwnerModel"/> class.
        /// </summary>
        /// <param name="viewTemplateId">The view template id.</param>
        /// <param name="owner">The owner.</param>
        public ViewTemplateSampleOwnerModel(int viewTemplateId, string owner) {
            // Both values are assigned as given; neither the id nor the owner string is checked,
            // so an empty or null owner is kept as is.
            ViewTemplateId = viewTemplateId;
            Owner = owner;
        }
    }
}
