namespace Priletor.Online.Models.Workflow
{
    /// <summary>
    /// Workflow State Transition Model class.
    /// </summary>
    public class WFStateTransitionModel
    {
        /// <summary>
        /// Gets/sets the Object Type (e.g. Sample).
        /// </summary>
        public string ObjectType { get; set; }

        /// <summary>
        /// Gets/sets the Start State.
        /// </summary>
        public string StartState { get; set; }

        /// <summary>
        /// Gets/sets the End State.
        /// </summary>
        public string EndState { get; set; }

        /// <summary>
        /// Gets/sets the Trans Mode.
        /// </summary>
        public string TransMode { get; set; }

        /// <summary>
        /// Gets/sets the Auto Priority.
        /// </summary>
        public int AutoPriority { get; set; }

        /// <summary>
        /// Gets/sets the Auto Rules.
        /// </summary>
        public string AutoRules { get; set; }

        /// <summary>
        /// Gets/sets the Auto Rules Check.
        /// </summary>
        public bool? AutoRulesCheck { get; set; }

        /// <summary>
        /// Gets/sets the Manual Privs.
        /// </summary>
        public string ManualPrivs { get; set; }

        /// <summary>
        /// Gets/sets the Manual Esign Dialog.
        /// </summary>
        public string ManualESignDialog { get; set; }

        /// <summary>
        /// Gets/sets the Notify Type.
        /// </summary>
        public string NotifyType { get; set; }

        /// <summary>
        /// Gets/sets the Notify Target.
        /// </summary>
        public string NotifyTarget { get; set; }

        /// <summary>
        /// Gets/sets the Comments.
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Gets/sets the Action Code.
        /// </summary>
        public string ActionCode { get; set; }

        /// <summary>
        /// Gets/sets the Action Label.
        /// </summary>
        public string ActionLabel { get; set; }

        /// <summary>
        /// Gets/sets the Temp Row Order.
        /// </summary>
        public int? TempRowOrder { get; set; }

        /// <summary>
        /// Gets/sets the State Allowed.
        /// </summary>
        public bool StateAllowed { get; set; }
    }
}
