/*
 * Update takes only a ConnectionInfo and returns nothing.
 */
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface IUserGroupServiceQueries
    {
        void Update(ConnectionInfo connectionInfo);
    }
}
