/*
 * Criteria for listing sample login templates: a name, a last-viewed flag and an optional referer
 * enum value.
 */
using Priletor.Online.Common.Enums;

namespace Priletor.Online.Models.Filters.SampleLogin
{
    public class SampleLoginTemplateFilter
    {
        public string Name { get; set; }

        public bool ShowLastViewed { get; set; }

        public SampleLoginTemplateReferers? Referer { get; set; }
    }
}
