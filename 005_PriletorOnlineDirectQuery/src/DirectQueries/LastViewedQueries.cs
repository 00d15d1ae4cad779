using System;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
<<<<<<< HEAD
    /// Keeps the owner and read-owner columns on the users' recently viewed samples in
    /// CIM_LastViewedObjects in step with SAMPLE, as TopViewedQueries does for the most viewed
    /// ones.
=======
    /// Keeps the owner and read-owner columns on the samples in CIM_LastViewedObjects in step with
    /// SAMPLE, as TopViewedQueries does for CIM_TopViewedObjects.
>>>>>>> b1
    /// </summary>
    public class LastViewedQueries : ILastViewedQueries
    {
        private readonly IConnectionFactory connectionFactory;

        public LastViewedQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
<<<<<<< HEAD
        /// With no lastUpdateDate, every viewed sample changed up to updateDate is refreshed. With
        /// one, only samples modified in the window (lastUpdateDate, updateDate] are refreshed.
=======
        /// With no lastUpdateDate, every row is refreshed from its sample as of updateDate; with
        /// one, only the samples modified in (lastUpdateDate, updateDate].
>>>>>>> b1
        /// </summary>
        public async Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            using (var connection = connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
<<<<<<< HEAD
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
=======
                var filter = lastUpdateDate != null
                    ? "s.MODDATE > @dateFrom AND s.MODDATE <= @dateTo"
                    : "(s.MODDATE IS NULL OR s.MODDATE <= @dateTo)";
                var script = connectionInfo.IsOracle
                    ? string.Format(oracleScript, filter.Replace("@", ":"))
                    : string.Format(sqlScript, filter);

                await connection.ExecuteAsync(script, new { dateFrom = lastUpdateDate, dateTo = updateDate });
            }
        }

        private const string sqlScript = @"
UPDATE
    l
SET
    l.SOWNER = s.OWNER,
    l.SREADOWNER = s.SREADOWNER
FROM
    CIM_LastViewedObjects l
    LEFT JOIN SAMPLE s ON l.ObjectStringId = s.SAMPNO
WHERE
    l.ObjectType = 'Sample'
    AND {0}
";

        private const string oracleScript = @"
UPDATE
  (SELECT
    l.SOWNER OLD_SOWNER,
    l.SREADOWNER OLD_SREADOWNER,
    s.OWNER NEW_OWNER,
    s.SREADOWNER NEW_SREADOWNER
  FROM
    CIM_LastViewedObjects l
    LEFT JOIN SAMPLE s ON l.ObjectStringId = s.SAMPNO
  WHERE
    l.ObjectType = 'Sample'
    AND {0})
>>>>>>> b1
SET
  OLD_SOWNER = NEW_OWNER,
  OLD_SREADOWNER = NEW_SREADOWNER
";
    }
}
