/*
 * Carries a template's name and whether it is the default template.
 */
namespace Priletor.Online.Models
{
    public class ResultEntryTemplateMetadataModel
    {
        public string Name { get; set; }

        public bool IsDefault { get; set; }
    }
}
