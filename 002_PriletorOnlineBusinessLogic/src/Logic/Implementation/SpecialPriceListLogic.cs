/*
 * Supplies one page of special price list names for a price name. It passes the sort order, page
 * size and offset unchanged to ISpecialPriceListQueries and returns that result as is.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SpecialPriceListLogic : ISpecialPriceListLogic
    {
        private readonly ISpecialPriceListQueries _specialPriceListQueries;

        public SpecialPriceListLogic(
            ISpecialPriceListQueries specialPriceListQueries)
        {
            _specialPriceListQueries = specialPriceListQueries;
        }

        /// <summary>
        /// The limit and offset are not checked here. Any range rules are left to the query.
        /// </summary>
        public async Task<IEnumerable<string>> GetSpecialPriceListsAsync(string priceName, SortOrder sortOrder, int limit, int offset)
        {
            return await _specialPriceListQueries.GetSpecialPriceListsAsync(priceName, sortOrder, limit, offset);
        }
    }
}
