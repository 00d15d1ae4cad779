using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A sample owner whose locations a view template shows. Mapped to CIM_ViewTemplateLocOwners by
    /// ViewTemplateLocOwnerConfiguration.
    /// </summary>
    public class ViewTemplateLocOwner
    {
        public int Id { get; set; }
        public int ViewTemplateId { get; set; }
        public string Lsampowner { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual ViewTemplate ViewTemplate { get; set; }
    }
}
