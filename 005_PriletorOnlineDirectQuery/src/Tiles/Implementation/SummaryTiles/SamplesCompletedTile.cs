/*
 * Builds a time series of how many owned samples reached a retired state, per hour or per day,
 * between ChangeOnFrom and ChangeOnTo, across every location. ExecuteQuery sets the byHour flag,
 * trims ChangeOnTo to whole seconds and sets the retain cutoff; the base query then reads Sql,
 * which picks one of four texts by granularity and by whether the provider is Oracle. Bucket start
 * times come from row numbers of CIM_Helpers_10k and stop at ChangeOnTo. Each sample's latest
 * retired-state log entry in the window is left-joined to the one bucket it falls in, so empty
 * buckets still show a count of zero.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Priletor.Online.Common.Enums;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesCompletedTile : BaseTile<SamplesCompletedInputModel, SamplesCompletedOutputModel>
    {
        private readonly ISystemManagerQueries _systemManagerQueries;
        /// <summary>
        /// ExecuteQuery sets this flag before the base query reads Sql, and the getter uses it to
        /// choose between hourly and daily text.
        /// </summary>
        private bool byHour;

        public SamplesCompletedTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory, ISystemManagerQueries systemManagerQueries) : base(applicationContext, connectionFactory)
        {
            _systemManagerQueries = systemManagerQueries;
        }

        protected override string Sql
        {
            get
            {
                if (byHour)
                {
                    // The Oracle texts use colon parameters and DATE arithmetic in days. The
                    // others use T-SQL, casting buckets to datetime2(0) and measuring gaps with
                    // DATEDIFF.
                    if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                    {
                        // Row n gives ChangeOnFrom plus (n-1)/24 of a day. The difference in days
                        // times 24 floors to 0 only for the bucket whose hour holds the sample's
                        // last change.
                        return $@"
SELECT t3.DateResult, COUNT(TableResult.IdResult) AS CountResult FROM
  (SELECT t1.DateResult FROM
    (SELECT t0.DateResult FROM
      (SELECT
        (:ChangeOnFrom +(rownum -1)/24.0) as DateResult
      FROM CIM_Helpers_10k) t0
    WHERE t0.DateResult <= :ChangeOnTo) t1) t3
LEFT JOIN
  (
  SELECT
    s.SAMPNO AS IdResult,
    CAST(MAX(cs.Changedon) as DATE) AS DateResult
  FROM
    CIM_SAMPLELOG cs
    JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
  WHERE
    cs.CHANGEDON >= :ChangeOnFrom AND cs.CHANGEDON <= :ChangeOnTo
    AND cs.CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
    AND
    (
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
    )
  GROUP BY s.SAMPNO
  ) TableResult
ON FLOOR(to_number(TableResult.DateResult - t3.DateResult) * 24) = 0
GROUP BY t3.DateResult
ORDER BY t3.DateResult
";
                    }

                    return $@"
SELECT t3.DateResult, COUNT(TableResult.IdResult) AS CountResult FROM
  (SELECT t1.DateResult FROM
    (SELECT t0.DateResult FROM
      (SELECT
        CAST((@ChangeOnFrom +(ROW_NUMBER() over (order by (select NULL)) -1)/24.0) as datetime2(0)) as DateResult
      FROM CIM_Helpers_10k) t0
    WHERE t0.DateResult <= @ChangeOnTo) t1) t3
LEFT JOIN
  (
  SELECT
    s.SAMPNO AS IdResult,
    MAX(cs.Changedon) AS DateResult
  FROM
    CIM_SAMPLELOG cs
    JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
  WHERE
    cs.CHANGEDON >= @ChangeOnFrom AND cs.CHANGEDON <= @ChangeOnTo
    AND cs.CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
    AND
    (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
  GROUP BY s.SAMPNO
  ) TableResult
ON FLOOR(DATEDIFF(SECOND, t3.DateResult, TableResult.DateResult) / 3600.0) = 0
GROUP BY t3.DateResult
ORDER BY t3.DateResult";
                }

                // Example of daily buckets: with ChangeOnFrom at 06:30 on day 1 and ChangeOnTo at
                // 12:00 on day 3, the buckets start at 06:30 on days 1, 2 and 3. A sample whose
                // latest retired-state change is at 18:00 on day 2 is 0.5 days after the day 2
                // bucket, which floors to 0, so it counts there.
                if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                {
                    return $@"
SELECT t3.DateResult, COUNT(TableResult.IdResult) AS CountResult FROM
  (SELECT t1.DateResult FROM
    (SELECT t0.DateResult FROM
      (SELECT
        :ChangeOnFrom +(rownum -1) as DateResult
      FROM CIM_Helpers_10k) t0
    WHERE t0.DateResult <= :ChangeOnTo) t1) t3
LEFT JOIN
  (
  SELECT
    s.SAMPNO AS IdResult,
    CAST(MAX(cs.Changedon) as DATE) AS DateResult
  FROM
    CIM_SAMPLELOG cs
    JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
  WHERE
    cs.CHANGEDON >= :ChangeOnFrom AND cs.CHANGEDON <= :ChangeOnTo
    AND cs.CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
    AND
    (
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
    )
  GROUP BY s.SAMPNO
  ) TableResult
ON FLOOR(to_number(TableResult.DateResult - t3.DateResult)) = 0
GROUP BY t3.DateResult
ORDER BY t3.DateResult
";
                }

                // The T-SQL daily text measures the gap in seconds and divides by 86400, the
                // number of seconds in a day, so it matches samples to days the same way the
                // Oracle text does.
                return $@"
SELECT t3.DateResult, COUNT(TableResult.IdResult) AS CountResult FROM
  (SELECT t1.DateResult FROM
    (SELECT t0.DateResult FROM
      (SELECT
        CAST((@ChangeOnFrom +(ROW_NUMBER() over (order by (select NULL)) -1)) as datetime2(0)) as DateResult
      FROM CIM_Helpers_10k) t0
    WHERE t0.DateResult <= @ChangeOnTo) t1) t3
LEFT JOIN
  (
  SELECT
    s.SAMPNO AS IdResult,
    MAX(cs.Changedon) AS DateResult
  FROM
    CIM_SAMPLELOG cs
    JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
  WHERE
    cs.CHANGEDON >= @ChangeOnFrom AND cs.CHANGEDON <= @ChangeOnTo
    AND cs.CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    AND (s.COMPLETEDATE IS NULL OR s.COMPLETEDATE > @retainDate)
    AND
    (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    )
  GROUP BY s.SAMPNO
  ) TableResult
ON FLOOR(DATEDIFF(SECOND, t3.DateResult, TableResult.DateResult) / 86400.0) = 0
GROUP BY t3.DateResult
ORDER BY t3.DateResult";
            }
        }

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesCompletedInputModel param)
        {
            // Only the exact string "hour" selects hourly buckets; any other value, including
            // null, gives daily ones. Unlike the location-code tile, there is no early return
            // here, so the query always runs.
            byHour = param.Granularity == "hour";
            // Get rid of milliseconds
            param.ChangeOnTo = param.ChangeOnTo.AddTicks(-(param.ChangeOnTo.Ticks % TimeSpan.TicksPerSecond));
            // The retain window is in hours, or 24 hours when the lookup yields null. A sample is
            // kept if it has no completion date or was completed after this cutoff.
            int retainDateOption = _systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())?.SYSMGRLVAL ?? 24;
            param.RetainDate = DateTime.UtcNow.AddHours(-retainDateOption);
            // ToList runs the query and materializes the rows before returning.
            return base.ExecuteQuery(connection, param).ToList();
        }
    }
}
