/*
 * Describes one transition between two states of an object type: how it is triggered, its
 * automatic priority and rules, manual privileges and e-sign dialog, notification target, and
 * action code and label. StateAllowed is non-nullable and defaults to false.
 */
namespace CalroTec.Models
{
    public class StateTransitionModel
    {
        public string ObjectType { get; set; }
        public string StartState { get; set; }
        public string EndState { get; set; }
        public string TransMode { get; set; }
        public int AutoPriority { get; set; }
        public string AutoRules { get; set; }
        public bool? AutoRulesCheck { get; set; }
        public string ManualPrivs { get; set; }
        public string ManualESignDialog { get; set; }
        public string NotifyType { get; set; }
        public string NotifyTarget { get; set; }
        public string Comments { get; set; }
        public string ActionCode { get; set; }
        public string ActionLabel { get; set; }
        public int? TempRowOrder { get; set; }
        public bool StateAllowed { get; set; }
    }
}
