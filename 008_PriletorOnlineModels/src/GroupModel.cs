namespace Priletor.Online.Models
{
    /// <summary>
    /// Model used for a group list
    /// </summary>
    public class GroupModel
    {
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// A total used for sql stored procedure at the time count the number of groups 
        /// </summary>
        public int Total { get; set; }
    }

    public class GroupModelFilter
    {
        public string Name { get; set; }
        /// <summary>
        /// Separate from Name: one holds a single search text, the other a set of selected names,
        /// as in DepartmentNameFilter.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> SelectedNames { get; set; }
    }
}
