/*
 * Holds product search criteria: name, CAS number and an optional base unit id.
 */
namespace Priletor.Online.DataAccess.Filters
{
    public class ProductFilter
    {
        public string Name { get; set; }

        public string CASNumber { get; set; }

        public int? BaseUnitId { get; set; }
    }
}
