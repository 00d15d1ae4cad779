/*
 * Describes one named, typed parameter of a group, with its value as a string, an optional pick
 * list and a specified flag.
 */
namespace Priletor.Online.Models
{
    public class GroupParameter
    {
        /// <summary>
        /// Type codes for ParamType; the date constant's value is "DATE", even though its name says
        /// DATETIME.
        /// </summary>
        public const string DATETIME_TYPE = "DATE";
        public const string TEXT_TYPE = "TEXT";
        public const string NUMBER_TYPE = "NUMBER";
        public const string PICKLIST_TYPE = "PICKLIST";


        public int ParamNumber { get; set; }
        public string ParamName { get; set; }
        public string ParamType { get; set; }
        public string ParamValue { get; set; }
        public string GrpId { get; set; }
        public string PickList { get; set; }
        public bool IsSpecified { get; set; }
    }
}
