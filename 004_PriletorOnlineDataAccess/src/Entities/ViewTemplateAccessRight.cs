using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A user group that may use a view template. Mapped to CIM_ViewTemplateAccessRights by
    /// ViewTemplateAccessRightConfiguration.
    /// </summary>
    public class ViewTemplateAccessRight
    {
        public int Id { get; set; }
        public int ViewTemplateId { get; set; }
        public string GroupName { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual ViewTemplate ViewTemplate { get; set; }
    }
}
