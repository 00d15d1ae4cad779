using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An analysis department of a view template. Mapped to CIM_ViewTemplateADept by
    /// ViewTemplateADeptConfiguration.
    /// </summary>
    public class ViewTemplateADept
    {
        public int Id { get; set; }
        public int ViewTemplateId { get; set; }
        public string Department { get; set; }
        public bool ForSampleLogin { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }
        public DateTime? UpdatedOn { get; set; }
        public int? UpdatedBy { get; set; }

        // Foreign keys
        public virtual ViewTemplate ViewTemplate { get; set; }
    }
}
