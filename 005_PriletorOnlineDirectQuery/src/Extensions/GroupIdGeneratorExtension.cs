/*
 * Hands out the next group id for a group type as a seven-digit, zero-padded string, keeping the
 * counter in the SYSMGR row whose SYSMGROPT is that group type. It locks the row with a no-op
 * update, reads the counter through the system manager queries and, if the next number already has
 * group members, restarts from the largest all-digit id in GROUPHEADER and GROUPMEMBERS. The
 * incremented number is written back by UPDATE when the row exists or INSERT when it does not,
 * converted for Oracle when the provider is Oracle.
 */
using Priletor.Online.Common.Utils;
using Dapper;
using System;
using System.Text;
using System.Threading.Tasks;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;

namespace Priletor.Online.DirectQuery.Extensions
{
    public class GroupIdGeneratorExtension : IGroupIdGeneratorExtension
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;
        private readonly ISystemManagerQueries _systemManagerQueries;
        private readonly IGroupMembersQueries _groupMembersQueries;

        /// <summary>
        /// Only ids made of the digits 0-9 are read as numbers, so other ids cannot
        /// fail TO_NUMBER.
        /// </summary>
        private string MaximizedOracleSql = @"select MAX(Maksimum) as Maksimized from (SELECT MAX(TO_NUMBER (grpId)) as Maksimum from GROUPHEADER where REGEXP_LIKE(grpId, '^[0-9]+$')
union SELECT MAX(TO_NUMBER (grpId)) as Maksimum  from GROUPMEMBERS where REGEXP_LIKE(grpId, '^[0-9]+$'))";

        public GroupIdGeneratorExtension(ISystemManagerQueries managerQueries, IConnectionFactory connectionFactory, IApplicationContext applicationContext, IGroupMembersQueries groupMembersQueries)
        {
            this._systemManagerQueries = managerQueries;
            this._connectionFactory = connectionFactory;
            this._applicationContext = applicationContext;
            this._groupMembersQueries = groupMembersQueries;
        }

        private bool IsOracle => this._applicationContext.ConnectionInfo.Provider == Priletor.Online.Common.DBConnection.DbProvider.Oracle;

        /// <summary>
        /// Non-Oracle form of the query above: TRY_PARSE keeps only ids that parse as a decimal,
        /// and the outer MAX picks the larger of the two tables' maxima, which is read as a long
        /// when used.
        /// </summary>
        private string MaximizedSql =>
            @"select Max(maksimumGH) as Maximized from 
(select max(GRPID) as maksimumGH from GROUPHEADER where TRY_PARSE(GRPID AS decimal) is not null
union 
select max(GRPID) as maksimumGH from GROUPMEMBERS where TRY_PARSE(GRPID AS decimal) is not null) as  a ";

        public async Task<string> GetNextGroupId(string groupType)
        {
            StringBuilder nextGroupID = new StringBuilder();

            // Touching the counter row first holds its lock in the caller's transaction until it
            // commits, so a second request for the same group type waits here and then reads the
            // saved counter instead of the same one.
            using (var connection = this._connectionFactory.GetConnection(this._applicationContext.ConnectionInfo))
            {
                var lockSql = "UPDATE SYSMGR SET SYSMGRVAL = SYSMGRVAL WHERE SYSMGROPT = @groupType";
                await connection.ExecuteAsync(IsOracle ? lockSql.ConvertToOracle() : lockSql, new { groupType });
            }
            var sysMgrOptModel = await _systemManagerQueries.GetOptionValueAsync(groupType);

            // Default statement for a group type with no counter row yet; the row is created
            // holding the new counter, with zeros in the other value columns.
            var sql = @"INSERT INTO SYSMGR (SYSMGROPT, SYSMGRVAL, SYSMGRLVAL, SYSMGRBVAL, SYSFIELDTYPE, hSec) VALUES(@groupType,  @groupIdCounter, 0, 0, 'IT', 0)";

            long groupIdCounter;

            if (sysMgrOptModel != null)
            {
                sql = @"UPDATE SYSMGR SET SYSMGRVAL =  @groupIdCounter WHERE SYSMGROPT = @groupType";
                // TryParse leaves the counter at 0 when SYSMGRVAL is not a valid long; a stored
                // "42" gives 42 here and the id "0000043" at the end.
                long.TryParse(sysMgrOptModel.SYSMGRVAL, out groupIdCounter);
            }
            else
            {
                groupIdCounter = 0;
            }

            // The candidate is passed unpadded, e.g. "43"; if any members use it, the highest
            // numeric id in use is taken instead.
            if (await _groupMembersQueries.GetCountMembersAsync((groupIdCounter + 1).ToString()) !=0)
            {
                using (var connection = this._connectionFactory.GetConnection(this._applicationContext.ConnectionInfo))
                {
                    connection.Open();

                    var sqlMax = IsOracle ? MaximizedOracleSql : MaximizedSql;

                    // Example: if the highest all-digit id is "0000120", the counter becomes 120,
                    // and 121 is both stored and returned.
                    groupIdCounter = connection.ExecuteScalar<long>(sqlMax, param: null, transaction: null, commandTimeout: null, commandType: null);
                    connection.Close();
                }
            }

            using (var connection = this._connectionFactory.GetConnection(this._applicationContext.ConnectionInfo))
            {
                connection.Open();

                var convertTosql = IsOracle ? sql.ConvertToOracle() : sql;

                // The pre-increment makes the stored counter and the returned id the same number.
                await connection.ExecuteAsync(convertTosql, new { groupIdCounter = ++groupIdCounter, groupType });
            }


            // Pads to seven digits but never shortens: 5 gives "0000005", 12345678 stays
            // "12345678".
            nextGroupID.Append(String.Format("{0:0000000}", groupIdCounter));

            return nextGroupID.ToString();
        }
    }
}
