/*
 * Returns the group names stored in CIM_USERGROUPS for one user id, using the application
 * context's connection and dialect, with a new connection opened for the call.
 */
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// The user's primary group: CIM_UserGroups is keyed by the user id, one group per user.
    /// </summary>
    public class UserGroupQueries : IUserGroupQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public UserGroupQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        public async Task<IEnumerable<string>> GetPrimaryUserGroups(int userId)
        {
            var parameters = new DynamicParameters();
            // The placeholder text from Param goes into the SQL and the value into parameters. The
            // result holds every matching row and is empty, not null, when the user has none.
            var sql = $"SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = {parameters.Param("userId", userId, _applicationContext.ConnectionInfo.IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<string>(sql, parameters);
            }
        }
    }
}
