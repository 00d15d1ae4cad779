using System;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// A result entry template available to a department. Mapped to CIM_DeptResultEntryTpl by
    /// DeptResultEntryTplConfiguration.
    /// </summary>
    public class DeptResultEntryTpl
    {
        public int DepartmentId { get; set; }
        public string TemplateKey { get; set; }
        public DateTime CreatedOn { get; set; }
        public int? CreatedBy { get; set; }

        // Foreign keys
        public virtual Department Department { get; set; }
    }
}
