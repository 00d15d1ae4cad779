/*
 * Returns the version string of the connected database server, read from V$INSTANCE on Oracle and
 * from SERVERPROPERTY('ProductVersion') on SQL Server.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// The version of the database server, dotted as the server reports it (e.g. 19.0.0.0.0).
    /// </summary>
    public class DbInfoQueries : IDbInfoQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;

        public DbInfoQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        public async Task<string> GetDbVersion()
        {
            // The SQL Server property is cast to NVARCHAR so that both branches yield text, which
            // Dapper maps to string.
            var sql = _applicationContext.ConnectionInfo.IsOracle
                ? "SELECT VERSION FROM V$INSTANCE"
                : "SELECT CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128))";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // QueryFirstOrDefaultAsync gives null when the query returns no row.
                return await connection.QueryFirstOrDefaultAsync<string>(sql);
            }
        }
    }
}
