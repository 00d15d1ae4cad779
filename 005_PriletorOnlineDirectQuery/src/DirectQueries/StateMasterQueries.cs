/*
 * Lists workflow states from STATEMASTER, optionally narrowed by object type and by state type.
 * The SQL is built in one pass: a fixed column list, one AND clause for each set filter value with
 * that value placed in a shared DynamicParameters, then a fixed ordering. The whole statement runs
 * on the application context's connection.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Workflow states (STATEMASTER), in their configured order.
    /// </summary>
    public class StateMasterQueries : IStateMasterQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public StateMasterQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// An unset filter value does not narrow the list.
        /// </summary>
        public async Task<IEnumerable<StateMasterModel>> GetStatuses(StateMasterFilter filter)
        {
            var isOracle = _applicationContext.ConnectionInfo.IsOracle;
            var parameters = new DynamicParameters();
            // COLOR is written as a quoted identifier on Oracle only; quoted Oracle names are
            // case-sensitive, so this spelling has to match the column's stored name exactly.
            var color = isOracle ? "\"COLOR\"" : "COLOR";
            // WHERE 1 = 1 lets each filter append " AND ..." without checking whether a condition
            // came before it. A null filter returns every state.
            var sql = $"SELECT STATENAME AS StateName, STATETYPE AS StateType, STATEDESCR AS StateDescr, OBJECTTYPE AS ObjectType, ACTIVE AS Active, {color} AS Color, SORTORDER AS SortOrder, SSTATUS AS SStatus, PSSTATUS AS PsStatus FROM STATEMASTER WHERE 1 = 1";
            if (!string.IsNullOrEmpty(filter?.ObjectType))
            {
                // The text that Param returns goes into the SQL, and parameters carries the value
                // to the query.
                sql += $" AND OBJECTTYPE = {parameters.Param("objectType", filter.ObjectType, isOracle)}";
            }
            if (!string.IsNullOrEmpty(filter?.StateType))
            {
                sql += $" AND STATETYPE = {parameters.Param("stateType", filter.StateType, isOracle)}";
            }
            // STATENAME breaks ties between states that share a SORTORDER.
            sql += " ORDER BY SORTORDER, STATENAME";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<StateMasterModel>(sql, parameters);
            }
        }
    }
}
