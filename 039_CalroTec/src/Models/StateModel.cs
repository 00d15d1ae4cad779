/*
 * Describes one state: name, type, description, owning object type, active flag, optional color
 * and sort order, and two status codes.
 */
namespace CalroTec.Models
{
    public class StateModel
    {
        public string StateName { get; set; }
        public string StateType { get; set; }
        public string StateDescr { get; set; }
        public string ObjectType { get; set; }
        public bool Active { get; set; }
        public int? Color { get; set; }
        public int? SortOrder { get; set; }
        public string SStatus { get; set; }
        public string PSStatus { get; set; }
    }
}
