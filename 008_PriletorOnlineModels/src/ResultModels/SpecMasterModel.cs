/*
 * One specification definition: name, type, UI text, priority, a one-character severity, a numeric
 * violation type and a field name.
 */
namespace Priletor.Online.Models.ResultModels
{
    public class SpecMasterModel
    {
        public string SpecName { get; set; }

        public string SpecType { get; set; }

        public string UiDescription { get; set; }

        public int Priority { get; set; }

        public char Severity { get; set; }

        public int ViolType { get; set; }

        public string FieldName { get; set; }
    }
}
