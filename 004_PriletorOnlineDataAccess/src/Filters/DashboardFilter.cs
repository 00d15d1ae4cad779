/*
 * Holds dashboard search criteria: a name, nullable privacy and shared-by-me flags, and a
 * last-viewed switch.
 */
namespace Priletor.Online.DataAccess.Filters
{
    public class DashboardFilter
    {
        public string Name { get; set; }

        public bool? IsPrivate { get; set; }

        public bool ShowLastViewed { get; set; }

        public bool? IsSharedByMe { get; set; }
    }
}
