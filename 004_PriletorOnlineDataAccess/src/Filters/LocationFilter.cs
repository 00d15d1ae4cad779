/*
 * Holds location search criteria: name, address and an optional parent location id.
 */
namespace Priletor.Online.DataAccess.Filters
{
    public class LocationFilter
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public int? ParentId { get; set; }
    }
}
