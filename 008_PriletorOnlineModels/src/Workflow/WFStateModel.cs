namespace Priletor.Online.Models.Workflow
{
    /// <summary>
    /// Workflow State Model class.
    /// </summary>
    public class WFStateModel
    {
        /// <summary>
        /// Gets/sets the State Name.
        /// </summary>
        public string StateName { get; set; }

        /// <summary>
        /// Gets/sets the State Type.
        /// </summary>
        public string StateType { get; set; }

        /// <summary>
        /// Gets/sets the State Description.
        /// </summary>
        public string StateDescr { get; set; }

        /// <summary>
        /// Gets/sets the Object Type (e.g. Sample).
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets/sets if the State is Active.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets/sets the State Color.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Gets/sets the State Sort Order.
        /// </summary>
        public int? SortOrder { get; set; }
    }
}
