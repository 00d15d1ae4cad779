/*
 * Per-user page filters: read all or only the user's filters for a page with desktop aliases,
 * update them from a PageFilterModel, or reset them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.Models;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    public interface IPageFilterRepository
    {
        Task<IEnumerable<PageFilterFieldModel>> GetAllFiltersAsync(int userId, string pageName,
            IEnumerable<AliasItemNameModel> desktopAliases);
        Task<IEnumerable<PageFilterFieldModel>> GetUserFiltersAsync(
            int userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases);

        Task UpdateUserFiltersAsync(int userId, string pageName, PageFilterModel model);

        /// <summary>
        /// Returns the resulting filter fields as well as resetting.
        /// </summary>
        Task<IEnumerable<PageFilterFieldModel>> ResetUserFiltersAsync(
            int userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases);
    }
}
