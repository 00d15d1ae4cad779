using System.Collections.Generic;

namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// An analysis department. The property is named Department_ because a member cannot share its
    /// class's name. Mapped to CIM_Departments by DepartmentConfiguration.
    /// </summary>
    public class Department
    {
        public Department()
        {
            DeptResultEntryTpls = new List<DeptResultEntryTpl>();
        }

        public int Id { get; set; }
        public string Department_ { get; set; }

        // Reverse navigation
        public virtual ICollection<DeptResultEntryTpl> DeptResultEntryTpls { get; set; }
    }
}
