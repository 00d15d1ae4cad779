using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models.SampleLoginModels;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Contract for price lists, looked up either by price list names or by sample numbers.
    /// </summary>
    public interface IPricingQueries
    {
        /// <summary>
        /// Gets the price list with entries
        /// </summary>
        /// <param name="priceLists">List of prices</param>
        /// <returns>The price list with entries</returns>
        Task<IEnumerable<SpecialPriceListModel>> GetPriceListsAsync(IEnumerable<string> priceLists);

        /// <summary>
        /// Gets price list by sample number
        /// </summary>
        /// <param name="sampleNumbers">Sample numbers</param>
        /// <returns>The price list with entries</returns>
        Task<IEnumerable<PriceListModel>> GetPriceListsBySampleAsync(IEnumerable<string> sampleNumbers);
    }
}
