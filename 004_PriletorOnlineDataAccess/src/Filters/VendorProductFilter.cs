/*
 * Holds vendor product search criteria: name, a float amount Range, CAS number and vendor name.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DataAccess.Filters
{
    public class VendorProductFilter
    {
        public string Name { get; set; }

        public Range<float> Amount { get; set; }

        public string CASNumber { get; set; }

        /// <summary>
        /// Vendor name
        /// </summary>
        public string VendorName { get; set; }
    }
}
