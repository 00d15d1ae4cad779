/*
 * Criteria for result entry templates: a name and a last-viewed flag.
 */
namespace Priletor.Online.Models.Filters
{
    public class ResultEntryTemplateFilter
    {
        public string Name { get; set; }
        public bool ShowLastViewed { get; set; }
    }
}
