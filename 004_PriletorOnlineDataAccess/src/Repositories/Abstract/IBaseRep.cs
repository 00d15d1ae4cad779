/*
 * Entity repository contract for any class type: fetch one by int id or all rows, async or not,
 * create an instance, save, and delete by id.
 */
using Priletor.Online.Common.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IBaseRep<TEntity> where TEntity : class
    {
        /// <summary>
        /// lazy defaults to false, and includes is a params array of EntityType values, so callers
        /// may list none.
        /// </summary>
        Task<TEntity> GetAsync(int id, bool lazy = false, params EntityType[] includes);

        Task<IEnumerable<TEntity>> GetAsync(bool lazy = false, params EntityType[] includes);

        IEnumerable<TEntity> Get(bool lazy = false, params EntityType[] includes);

        TEntity Create();

        Task SaveAsync();

        Task DeleteAsync(int id, bool save = true, bool throwNotFound = false);
    }
}
