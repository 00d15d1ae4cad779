/*
 * Lists special price lists as strings for a price name, ordered by sortOrder and paged by limit
 * and offset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ISpecialPriceListQueries
    {
        Task<IEnumerable<string>> GetSpecialPriceListsAsync(string priceName, SortOrder sortOrder, int limit, int offset);
    }
}
