namespace Priletor.Online.DataAccess.Entities
{
    /// <summary>
    /// Links a department to a user group. Mapped to CIM_DepartmentGroups by
    /// DepartmentGroupConfiguration.
    /// </summary>
    public class DepartmentGroup
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public string GroupName { get; set; }
    }
}
