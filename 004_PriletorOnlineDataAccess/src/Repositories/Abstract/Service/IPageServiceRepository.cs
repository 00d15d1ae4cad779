/*
 * Fetches one Page entity by name on an explicitly given connection.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DataAccess.Entities;

namespace Priletor.Online.DataAccess.Repositories.Abstract.Service
{
    public interface IPageServiceRepository
    {
        Page GetByName(string pageName, ConnectionInfo connectionInfo);
    }
}
