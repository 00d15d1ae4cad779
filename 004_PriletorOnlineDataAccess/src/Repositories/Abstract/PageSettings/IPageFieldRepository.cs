/*
 * Page field entities, with a fetch of all fields for one page name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    public interface IPageFieldRepository : IBaseRep<PageField>
    {
        Task<IEnumerable<PageField>> GetByPageAsync(string pageName);
    }
}
