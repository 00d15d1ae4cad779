/*
 * Returns the primary user group names, as strings, for an integer user id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IUserGroupQueries
    {
        Task<IEnumerable<string>> GetPrimaryUserGroups(int userId);
    }
}
