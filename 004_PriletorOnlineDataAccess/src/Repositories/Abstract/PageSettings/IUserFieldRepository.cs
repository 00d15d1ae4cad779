/*
 * User field entities, with a fetch of every user field for one user id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.PageSettings
{
    public interface IUserFieldRepository : IBaseRep<UserField>
    {
        Task<IEnumerable<UserField>> GetUserFieldsAsync(int userId);
    }
}
