using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    /// <summary>
    /// Runs SQL built by the query contracts. The async overloads take no connection argument,
    /// while the synchronous one needs explicit ConnectionInfo, matching the synchronous
    /// maintenance methods elsewhere.
    /// </summary>
    public interface IQueryExecutor
    {
        /// <summary>
        /// Executes a command in the DB
        /// </summary>
        /// <param name="query">SQL case expression</param>
        /// <param name="dynamicParameters">Parameters</param>
        /// <returns>Executed</returns>
        Task ExecuteAsync(string query, DynamicParameters dynamicParameters);

        /// <summary>
        /// Executes a set of commands in the DB
        /// </summary>
        /// <param name="qBulk">Queries collection</param>
        Task ExecuteAsync(QBulk qBulk);

        /// <summary>
        /// Executes a command in the DB
        /// </summary>
        /// <param name="connectionInfo">Connection credentials</param>
        /// <param name="query">SQL case expression</param>
        /// <param name="dynamicParameters">Parameters</param>
        void Execute(ConnectionInfo connectionInfo, string query, DynamicParameters dynamicParameters);
    }
}
