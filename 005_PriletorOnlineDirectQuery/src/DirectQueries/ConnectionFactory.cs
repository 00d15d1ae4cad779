using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Opens nothing itself: hands out a new, closed connection for the given credentials, an
    /// Oracle one (with the TNS_ADMIN folder) or a SQL Server one, wrapped so every command gets
    /// the long command timeout.
    /// </summary>
    public class ConnectionFactory : IConnectionFactory
    {
        public IDbConnection GetConnection(ConnectionInfo connectionInfo)
        {
            return connectionInfo.IsOracle
                ? new PriletorDbConnection(new OracleConnection(connectionInfo.ConnectionString) { TnsAdmin = ConnectionInfo.TnsAdminPath })
                : new PriletorDbConnection(new SqlConnection(connectionInfo.ConnectionString));
        }
    }
}
