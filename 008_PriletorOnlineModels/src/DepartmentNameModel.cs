namespace Priletor.Online.Models
{
    public class DepartmentNameModel
    {
        public string Name { get; set; }

        /// <summary>
        /// A total used for sql stored procedure at the time count the number of departments 
        /// </summary>
        public int Total { get; set; }
    }

    public class DepartmentNameFilter
    {
        public string Name { get; set; }
        /// <summary>
        /// Separate from Name: one holds a single search text, the other a set of selected names.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> SelectedNames { get; set; }
    }
}
