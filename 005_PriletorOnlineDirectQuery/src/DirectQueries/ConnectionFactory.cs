using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Opens nothing itself: hands back an unopened connection to the database the connection info
    /// names, SQL Server or Oracle (with the TNS folder), wrapped so that queries can ask which one
    /// it is.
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
