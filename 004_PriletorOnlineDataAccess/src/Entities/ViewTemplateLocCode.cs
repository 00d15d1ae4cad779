using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An extra location code of a view template. Mapped to CIM_ViewTemplateLocCodes by
    /// ViewTemplateLocCodeConfiguration.
    /// </summary>
    public class ViewTemplateLocCode
    {
        public int Id { get; set; }
        public int ViewTemplateId { get; set; }
        public string Loccode { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual ViewTemplate ViewTemplate { get; set; }
    }
}
