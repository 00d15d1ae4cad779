using Priletor.Online.Common.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ISpecialPriceListLogic
    {
        /// <summary>
        /// Returns the list of special price lists.
        /// </summary>
        /// <param name="priceName">The search name</param>
        /// <param name="sortOrder">The sort order, either ASC or DESC.</param>
        /// <param name="limit">The numbers of lists to return.</param>
        /// <param name="offset">The numbers of lists to skip from beginning.</param>
        Task<IEnumerable<string>> GetSpecialPriceListsAsync(string priceName, SortOrder sortOrder,
            int limit, int offset);
    }
}
