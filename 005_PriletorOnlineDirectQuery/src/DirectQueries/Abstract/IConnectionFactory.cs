using System.Data;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Responsible to work with database connections
    /// </summary>
    public interface IConnectionFactory
    {
        /// <summary>
        /// Gets a confgured database connection
        /// </summary>
        /// <param name="connectionInfo">Credentials</param>
        /// <returns>A configured connection</returns>
        IDbConnection GetConnection(ConnectionInfo connectionInfo);
    }
}
