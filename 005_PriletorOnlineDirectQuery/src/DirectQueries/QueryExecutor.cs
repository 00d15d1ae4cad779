using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Runs write commands on a connection from the connection factory. A connection opened inside
    /// a TransactionScope enlists in it, so the saves that wrap their writes in a scope commit or
    /// roll back together.
    /// </summary>
    public class QueryExecutor : IQueryExecutor
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public QueryExecutor(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        public async Task ExecuteAsync(string query, DynamicParameters dynamicParameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(query, dynamicParameters);
            }
        }

        /// <summary>
        /// The whole bulk runs as one command, since every statement shares the bulk's parameters.
        /// An empty bulk runs nothing.
        /// </summary>
        public async Task ExecuteAsync(QBulk qBulk)
        {
            if (!qBulk.Any())
            {
                return;
            }

            await ExecuteAsync(qBulk.ToString(), qBulk.DynamicParameters);
        }

        public void Execute(ConnectionInfo connectionInfo, string query, DynamicParameters dynamicParameters)
        {
            using (var connection = _connectionFactory.GetConnection(connectionInfo))
            {
                connection.Execute(query, dynamicParameters);
            }
        }
    }
}
