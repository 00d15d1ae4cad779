/*
 * Model-level CRUD contract over BaseModel types, where Create returns the stored model and the
 * other writes return a plain Task.
 */
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DataAccess.Repositories.Abstract
{
    public interface IBaseRepository<T> where T: BaseModel
    {
        Task<T> GetByIdAsync(int id);

        Task<IEnumerable<T>> GetAllAsync();

        Task Update(T model);

        Task Delete(int id);

        Task<T> Create(T model);
    }
}
