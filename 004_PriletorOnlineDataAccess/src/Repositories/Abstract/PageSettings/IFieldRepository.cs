/*
 * Field entities with user field names, per-page column options resolved against desktop aliases,
 * and user fields read either as models or, with an explicit connection, as entities.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;

using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    public interface IFieldRepository : IBaseRep<Field>
    {
        IEnumerable<string> GetUserFieldNames();
        /// <summary>
        /// Marked obsolete, so callers get a compiler warning pointing them to
        /// GetColumnOptionsAsync, which drops the excluded-columns argument.
        /// </summary>
        [Obsolete("Use method GetColumnOptionsAsync(pageName, desktopAliases)")]
        Task<IEnumerable<FieldModel>> GetAsync(string pageName, IEnumerable<AliasItemNameModel> desktopAliases, IEnumerable<string> excludedColumnNames);
        Task<IEnumerable<FieldModel>> GetColumnOptionsAsync(string pageName, IEnumerable<AliasItemNameModel> desktopAliases);
        Task<IEnumerable<FieldModel>> GetUserFieldsAsync();
        Task<IEnumerable<Field>> GetUserFieldsAsync(ConnectionInfo connectionInfo);
    }
}
