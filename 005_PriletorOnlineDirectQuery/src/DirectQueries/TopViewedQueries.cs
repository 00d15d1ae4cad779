/*
 * Copies sample ownership from SAMPLE onto the 'Sample' rows of CIM_TopViewedObjects, choosing
 * T-SQL or Oracle text for each connection. Without a previous update date it runs a full pass
 * over every row whose sample changed up to the new date. With a previous date it first deletes
 * duplicate rows and then updates only samples modified between the two dates. The connection is
 * opened explicitly so the incremental path's two statements share it, and it is closed in
 * finally.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class TopViewedQueries : ITopViewedQueries
    {
        private readonly IConnectionFactory connectionFactory;

        public TopViewedQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// updateDate is the inclusive upper bound and lastUpdateDate, when given, the exclusive
        /// lower bound: for 10:00 and 11:00, a sample modified at 10:00 is skipped and one modified
        /// at 11:00 is updated.
        /// </summary>
        public async Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            using (var connection = connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
                try
                {
                    if (lastUpdateDate != null)
                    {
                        // Duplicates are removed before the update, so one surviving row per
                        // object receives the new owners.
                        await connection.ExecuteAsync(sqlRemoveDuplicates, new { dateFrom = lastUpdateDate, dateTo = updateDate });
                        string updateScript = IsOracle(connection) ? oracleUpdateScript : sqlUpdateScript;

                        await connection.ExecuteAsync(
                            updateScript,
                            new { dateFrom = lastUpdateDate, dateTo = updateDate }
                        );
                    }
                    else
                    {
                        // The initial pass also reaches rows whose SAMPNO has no SAMPLE match; the
                        // LEFT JOIN leaves s.MODDATE null there, so both owner columns become
                        // null.
                        string script = IsOracle(connection) ? oracleInitScript : sqlInitScript;

                        await connection.ExecuteAsync(
                            script,
                            new { dateTo = updateDate }
                        );
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// A PriletorDbConnection reports its own provider. Any other connection counts as Oracle
        /// only when it is an OracleConnection.
        /// </summary>
        private bool IsOracle(IDbConnection connection)
        {
            var priletorConnection = connection as PriletorDbConnection;
            return priletorConnection?.IsOracle ?? connection is Oracle.ManagedDataAccess.Client.OracleConnection;
        }

        private readonly string sqlInitScript = @"
UPDATE
    t
SET
    t.SOWNER = s.OWNER,
    t.SREADOWNER = s.SREADOWNER
FROM
    CIM_TopViewedObjects t
    LEFT JOIN SAMPLE s ON t.ObjectStringId = s.SAMPNO
WHERE
    t.ObjectType = 'Sample'
    AND (s.MODDATE IS NULL OR s.MODDATE <= @dateTo)
";

        private readonly string sqlUpdateScript = @"
UPDATE
    t
SET
    t.SOWNER = s.OWNER,
    t.SREADOWNER = s.SREADOWNER
FROM
    CIM_TopViewedObjects t
    LEFT JOIN SAMPLE s ON t.ObjectStringId = s.SAMPNO
WHERE
    t.ObjectType = 'Sample'
    AND (s.MODDATE > @dateFrom AND s.MODDATE <= @dateTo)
";

        private readonly string oracleInitScript = @"
UPDATE
  (SELECT
    t.SOWNER OLD_SOWNER,
    t.SREADOWNER OLD_SREADOWNER,
    s.OWNER NEW_OWNER,
    s.SREADOWNER NEW_SREADOWNER
  FROM
    CIM_TopViewedObjects t
    LEFT JOIN SAMPLE s ON t.ObjectStringId = s.SAMPNO
  WHERE
    t.ObjectType = 'Sample'
    AND (s.MODDATE IS NULL OR s.MODDATE <= :dateTo))
SET
  OLD_SOWNER = NEW_OWNER,
  OLD_SREADOWNER = NEW_SREADOWNER
";

        private readonly string oracleUpdateScript = @"
UPDATE
  (SELECT
    t.SOWNER OLD_SOWNER,
    t.SREADOWNER OLD_SREADOWNER,
    s.OWNER NEW_OWNER,
    s.SREADOWNER NEW_SREADOWNER
  FROM
    CIM_TopViewedObjects t
    LEFT JOIN SAMPLE s ON t.ObjectStringId = s.SAMPNO
  WHERE
    t.ObjectType = 'Sample'
    AND (s.MODDATE > :dateFrom AND s.MODDATE <= :dateTo))
SET
  OLD_SOWNER = NEW_OWNER,
  OLD_SREADOWNER = NEW_SREADOWNER
";

        /// <summary>
        /// Keeps only the highest Id for each ObjectId, ObjectStringId and ObjectType combination;
        /// rows with Ids 3, 7 and 9 for the same object leave only 9.
        /// </summary>
        private readonly string sqlRemoveDuplicates = @"
DELETE FROM CIM_TopViewedObjects
WHERE Id NOT IN (
  SELECT MAX(Id)
  FROM CIM_TopViewedObjects
  GROUP BY ObjectId, ObjectStringId, ObjectType
)
";
    }
}
