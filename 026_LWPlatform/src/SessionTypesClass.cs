/*
 * Plain data holder for a session type: a name, an option code and display text, each starting as
 * an empty string rather than null.
 */
namespace LWPlatform
{
    public class SessionTypesClass
    {
        private string name = string.Empty;
        private string optioncode = string.Empty;
        private string displaytext = string.Empty;

        public string Name { get => name; set => name = value; }
        public string OptionCode { get => optioncode; set => optioncode = value; }
        public string DisplayText { get => displaytext; set => displaytext = value; }
    }
}
