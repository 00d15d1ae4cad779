/*
 * Async paging over reference types: a total count and one page of items. Neither method takes
 * arguments, so the page chosen lives in the implementing object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.Common.Paging
{
    public interface IPagingEngine<T> where T : class
    {
        Task<int> GetTotalCountAsync();
        Task<IEnumerable<T>> GetPageItemsAsync();
    }
}
