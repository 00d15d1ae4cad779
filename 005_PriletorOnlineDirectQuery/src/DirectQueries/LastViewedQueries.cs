using System;
using System.Threading.Tasks;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Keeps the owner and read-owner columns on the samples in CIM_LastViewedObjects in step with
    /// SAMPLE, as TopViewedQueries does for CIM_TopViewedObjects.
    /// </summary>
    public class LastViewedQueries : ILastViewedQueries
    {
        private readonly IConnectionFactory connectionFactory;

        public LastViewedQueries(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        /// <summary>
        /// With no lastUpdateDate, every row is refreshed from its sample as of updateDate; with
        /// one, only the samples modified in (lastUpdateDate, updateDate].
        /// </summary>
        public async Task UpdateSampleOwnershipAsync(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            using (var connection = connectionFactory.GetConnection(connectionInfo))
            {
                connection.Open();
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
SET
  OLD_SOWNER = NEW_OWNER,
  OLD_SREADOWNER = NEW_SREADOWNER
";
    }
}
