/*
 * Per-user page columns: models for an optional user and page with desktop aliases, bulk delete,
 * and a page's persistent columns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    public interface IUserPageFieldRepository : IBaseRep<UserPageField>
    {
        Task<IEnumerable<UserPageFieldModel>> GetAsync(
            int? userId, string pageName, IEnumerable<AliasItemNameModel> desktopAliases);

        /// <summary>
        /// Takes the CustomizablePage enum, while the other members take a page name string.
        /// </summary>
        Task DeleteRange(int? userId, CustomizablePage pageName);

        Task<IEnumerable<PageField>> GetPersistentColumns(string pageName);
    }
}
