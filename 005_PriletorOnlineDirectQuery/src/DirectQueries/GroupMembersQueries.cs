/*
 * Maintains a sample group: stamps its GROUPHEADER row, deletes members from GROUPMEMBERS, and
 * counts members. Each method binds the group id through Dapper parameters and runs on a new
 * connection from the factory. Deleting members does not stamp the header by itself.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Members of a sample group (GROUPMEMBERS: the group id and each member's id).
    /// </summary>
    public class GroupMembersQueries : IGroupMembersQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public GroupMembersQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// Stamps the group header with the current user and time.
        /// </summary>
        public async Task UpdateGroupMembersAsync(string groupId)
        {
            var parameters = new DynamicParameters();
            // MODDATE gets the current time in the connection's time zone as SQL text, and MODUSER
            // gets the context's user name. An unknown group id updates nothing.
            var sql = $"UPDATE GROUPHEADER SET MODDATE = {_applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle)}, MODUSER = {parameters.Param("modUser", _applicationContext.UserName, IsOracle)} WHERE GRPID = {parameters.Param("grpId", groupId, IsOracle)}";
            await ExecuteAsync(sql, parameters);
        }

        /// <summary>
        /// No sample ids deletes nothing.
        /// </summary>
        public async Task DeleteGroupMembersAsync(string groupId, IEnumerable<string> sampleIds)
        {
            // Null ids, empty ids and duplicates are dropped first; for example, A, "", A and null
            // leave only A. If nothing is left, the method returns without a query.
            var ids = sampleIds?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
            if (ids == null || !ids.Any())
            {
                return;
            }

            var parameters = new DynamicParameters();
            // The member condition comes from QueryUtils.SplitInExpression over the cleaned ids,
            // with its values added to the same parameters as the group id.
            var sql = $"DELETE FROM GROUPMEMBERS WHERE GRPID = {parameters.Param("grpId", groupId, IsOracle)} AND {QueryUtils.SplitInExpression("MEMBERID", "memberId", ids, parameters, IsOracle)}";
            await ExecuteAsync(sql, parameters);
        }

        public async Task<int> GetCountMembersAsync(string groupId)
        {
            var parameters = new DynamicParameters();
            // COUNT(*) returns 0 for a group with no members and for an unknown group id.
            var sql = $"SELECT COUNT(*) FROM GROUPMEMBERS WHERE GRPID = {parameters.Param("grpId", groupId, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.ExecuteScalarAsync<int>(sql, parameters);
            }
        }

        private async Task ExecuteAsync(string sql, DynamicParameters parameters)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                await connection.ExecuteAsync(sql, parameters);
            }
        }
    }
}
