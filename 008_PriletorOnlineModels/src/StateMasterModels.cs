namespace Priletor.Online.Models
{
    /// <summary>
    /// Explains what StateMaster entries to retrieve.
    /// </summary>
    public class StateMasterFilter
    {
        /// <summary>
        /// Specifies which state type to select.
        /// </summary>
        public string StateType { get; set; }

        /// <summary>
        /// Specifies which object type to select.
        /// </summary>
        public string ObjectType { get; set; }
    }

    /// <summary>
    /// Represents an state master model.
    /// </summary>
    public class StateMasterModel
    {
        public string StateName { get; set; }

        public string StateType { get; set; }

        public string StateDescr { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// Active, Color and SortOrder are nullable, so a missing value stays null rather than
        /// zero.
        /// </summary>
        public int? Active { get; set; }

        public int? Color { get; set; }

        public int? SortOrder { get; set; }

        /// <summary>
        /// SStatus and PsStatus are the sample and schedule statuses tied to this state.
        /// </summary>
        public string SStatus { get; set; }

        public string PsStatus { get; set; }
    }
}
