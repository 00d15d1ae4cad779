/*
 * Returns the database server's current UTC time, either synchronously for a given connection info
 * or asynchronously for the application context's connection. Both paths take their dialect's SQL
 * from GetServerTimeSql and open and dispose a connection per call.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Reads the database server's clock in UTC, so job and save times do not depend on this
    /// machine's clock.
    /// </summary>
    public class ServiceQueries : IServiceQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        /// <summary>
        /// This constructor leaves the application context null, so only GetDatabaseServerTime,
        /// which takes its connection info as an argument, works on instances built this way.
        /// </summary>
        public ServiceQueries(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public ServiceQueries(IConnectionFactory connectionFactory, IApplicationContext applicationContext)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
        }

        public DateTime GetDatabaseServerTime(ConnectionInfo connectionInfo)
        {
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                // Both statements already return UTC. SpecifyKind only labels the value as Utc
                // without shifting it, and QuerySingle throws unless exactly one row comes back.
                return DateTime.SpecifyKind(connection.QuerySingle<DateTime>(GetServerTimeSql(connectionInfo)), DateTimeKind.Utc);
            }
        }

        public async Task<DateTime> GetDatabaseServerTimeAsync()
        {
            var connectionInfo = _applicationContext.ConnectionInfo;

            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                return DateTime.SpecifyKind(await connection.QuerySingleAsync<DateTime>(GetServerTimeSql(connectionInfo)), DateTimeKind.Utc);
            }
        }

        private static string GetServerTimeSql(ConnectionInfo connectionInfo)
        {
            return connectionInfo.IsOracle
                ? "SELECT SYS_EXTRACT_UTC(SYSTIMESTAMP) FROM DUAL"
                : "SELECT GETUTCDATE()";
        }
    }
}
