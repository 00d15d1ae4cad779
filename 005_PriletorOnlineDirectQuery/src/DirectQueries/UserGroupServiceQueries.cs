/*
 * Rebuilds CIM_UserGroups from scratch: it deletes every row, then inserts each user's direct
 * group memberships plus every group reachable through OGRPPERMIT permissions. Both statements run
 * on one connection inside a 30-minute read-committed TransactionScope. A failure before Complete
 * therefore rolls back the delete as well.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System;
using System.Data;
using System.Transactions;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class UserGroupServiceQueries : IUserGroupServiceQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private const string USER_GROUPS_TABLE_NAME = "CIM_UserGroups";

        private readonly string deleteUserGroups = "DELETE FROM " + USER_GROUPS_TABLE_NAME;

        /// <summary>
        /// The recursive CTE starts from URESOURCE memberships of type OGRPMEMB and follows
        /// PERMITGROUP links at most 25 levels deep, which also stops cycles. For user U in group
        /// A, where A permits B and B permits C, T1 yields B and C and the direct-membership union
        /// adds A, giving rows (U,A), (U,B) and (U,C); DISTINCT drops repeats.
        /// </summary>
        private readonly string msSqlInsertUserGroups = @"
WITH T1 (USERID, GROUPNAME, PERMITGROUP, LVL) AS (
  SELECT UNUMBER AS USERID, URVALUE, PERMITGROUP, 0 FROM URESOURCE UR
    INNER JOIN OGRPPERMIT OG ON UR.URVALUE = OG.GROUPNAME
    WHERE UR.URTYPE = 'OGRPMEMB'
  UNION ALL
  SELECT T1.USERID, OGRPPERMIT.GROUPNAME, OGRPPERMIT.PERMITGROUP, T1.LVL+1
  FROM T1
    INNER JOIN OGRPPERMIT ON T1.PERMITGROUP = OGRPPERMIT.GROUPNAME
  WHERE T1.LVL < 25
)
INSERT INTO " + USER_GROUPS_TABLE_NAME + @" (USERID, GROUPNAME)
SELECT DISTINCT T2.USERID AS USERID, T2.PERMITGROUP AS GROUPNAME FROM
  (SELECT USERID, PERMITGROUP FROM T1
  UNION ALL
  SELECT UNUMBER, URVALUE FROM URESOURCE WHERE URTYPE = 'OGRPMEMB'
  ) T2
";

        /// <summary>
        /// The Oracle text places the WITH clause after INSERT INTO, as part of the inserted query,
        /// unlike the T-SQL form.
        /// </summary>
        private readonly string oracleInsertUserGroups = @"
INSERT INTO " + USER_GROUPS_TABLE_NAME + @" (USERID, GROUPNAME)
WITH T1 (USERID, GROUPNAME, PERMITGROUP, LVL) AS (
  SELECT UNUMBER AS USERID, URVALUE, PERMITGROUP, 0 FROM URESOURCE UR
    INNER JOIN OGRPPERMIT OG ON UR.URVALUE = OG.GROUPNAME
    WHERE UR.URTYPE = 'OGRPMEMB'
  UNION ALL
  SELECT T1.USERID, OGRPPERMIT.GROUPNAME, OGRPPERMIT.PERMITGROUP, T1.LVL+1
  FROM T1
    INNER JOIN OGRPPERMIT ON T1.PERMITGROUP = OGRPPERMIT.GROUPNAME
  WHERE T1.LVL < 25
)
SELECT DISTINCT T2.USERID AS USERID, T2.PERMITGROUP AS GROUPNAME FROM
  (SELECT USERID, PERMITGROUP FROM T1
  UNION ALL
  SELECT UNUMBER, URVALUE FROM URESOURCE WHERE URTYPE = 'OGRPMEMB'
  ) T2
";

        public UserGroupServiceQueries(IConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public void Update(ConnectionInfo connectionInfo)
        {
            using (var transactionScope = new TransactionScope(
                  TransactionScopeOption.Required,
                  new TransactionOptions()
                  {
                      IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                      Timeout = new TimeSpan(0, 30, 0)
                  },
                  TransactionScopeAsyncFlowOption.Enabled))
            {
                // The connection is opened inside the scope, so its statements enlist in the
                // transaction.
                using (var connection = _connectionFactory.GetConnection(connectionInfo))
                {
                    connection.Open();
                    try
                    {
                        connection.Execute(deleteUserGroups);

                        // Any provider other than MsSql gets the Oracle script.
                        connection.Execute(connectionInfo.Provider == DbProvider.MsSql ? msSqlInsertUserGroups : oracleInsertUserGroups);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }

                transactionScope.Complete();
            }
        }
    }
}
