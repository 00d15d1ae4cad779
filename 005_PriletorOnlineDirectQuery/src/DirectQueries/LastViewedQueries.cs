using System;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Keeps the owner and read-owner columns on the users' recently viewed samples in
    /// CIM_LastViewedObjects in step with SAMPLE, as TopViewedQueries does for the most viewed
    /// ones.
    /// </summary>
    public class LastViewedQueries : ILastViewedQueries
    {
        private readonly IConnectionFactory connectionFactory;

        public LastViewedQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// With no lastUpdateDate, every viewed sample changed up to updateDate is refreshed. With
        /// one, only samples modified in the window (lastUpdateDate, updateDate] are refreshed.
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
                        await connection.ExecuteAsync(
                            connectionInfo.IsOracle ? oracleUpdateScript : sqlUpdateScript,
                            new { dateFrom = lastUpdateDate, dateTo = updateDate });
                    }
                    else
                    {
                        await connection.ExecuteAsync(
                            connectionInfo.IsOracle ? oracleInitScript : sqlInitScript,
                            new { dateTo = updateDate });
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// A viewed sample that no longer exists has a NULL MODDATE here, so its owners are set to
        /// NULL.
        /// </summary>
        private readonly string sqlInitScript = @"
UPDATE
    t
SET
    t.SOWNER = s.OWNER,
    t.SREADOWNER = s.SREADOWNER
FROM
    CIM_LastViewedObjects t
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
    CIM_LastViewedObjects t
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
    CIM_LastViewedObjects t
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
    CIM_LastViewedObjects t
    LEFT JOIN SAMPLE s ON t.ObjectStringId = s.SAMPNO
  WHERE
    t.ObjectType = 'Sample'
    AND (s.MODDATE > :dateFrom AND s.MODDATE <= :dateTo))
SET
  OLD_SOWNER = NEW_OWNER,
  OLD_SREADOWNER = NEW_SREADOWNER
";
    }
}
