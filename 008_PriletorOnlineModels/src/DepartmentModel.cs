namespace Priletor.Online.Models
{
    /// <summary>
    /// Represents a department
    /// </summary>
    public class DepartmentModel
    {
        /// <summary>
        /// This form carries the id; DepartmentNameModel carries only the name plus a count.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
