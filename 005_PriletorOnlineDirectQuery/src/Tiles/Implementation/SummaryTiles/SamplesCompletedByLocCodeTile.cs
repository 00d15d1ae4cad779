/*
 * Builds a time series, per hour or per day between ChangeOnFrom and ChangeOnTo, of how many owned
 * samples at one location code reached a retired state. ExecuteQuery sets the byHour flag, trims
 * ChangeOnTo to whole seconds and sets the retain cutoff; the base query then reads Sql, which
 * picks one of four texts by granularity and by whether the provider is Oracle. Each text makes
 * bucket start times from row numbers of CIM_Helpers_10k, so that table's row count bounds the
 * number of buckets. It then left-joins each sample's latest retired-state log entry in the
 * window, so empty buckets still appear with a count of zero.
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
  public class SamplesCompletedByLocCodeTile : BaseTile<SamplesCompletedByLocCodeInputModel, SamplesCompletedByLocCodeOutputModel>
  {
    private readonly ISystemManagerQueries _systemManagerQueries;
    /// <summary>
    /// ExecuteQuery sets this flag and the Sql getter reads it, so the order of those two steps
    /// decides which query text runs.
    /// </summary>
    private bool byHour;

    public SamplesCompletedByLocCodeTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory, ISystemManagerQueries systemManagerQueries) : base(applicationContext, connectionFactory)
    {
      _systemManagerQueries = systemManagerQueries;
    }

    protected override string Sql
    {
      get
      {
        if (byHour)
        {
          // The Oracle texts use colon parameters and day arithmetic on DATE values. The other
          // texts use T-SQL functions such as ROW_NUMBER and DATEDIFF, and they compare location
          // codes without the UPPER calls used here.
          if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
          {
            // Row n gives ChangeOnFrom plus (n-1)/24 of a day, so the buckets step by one hour. A
            // sample joins the bucket where its time minus the bucket start, counted in hours,
            // floors to 0.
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
    AND UPPER(s.LOCCODE) = UPPER(:LocCode)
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
          };

          // Example: starting at 08:00, the buckets are 08:00, 09:00, 10:00 and so on up to
          // ChangeOnTo. A sample last changed at 09:40 is 2400 seconds after 09:00, and 2400/3600
          // floors to 0, so it counts there. Against 08:00 the result is 1, and against 10:00 it
          // is -1.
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
    AND s.LOCCODE = @LocCode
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
        else {

          if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
          {
            // Daily buckets add whole days to ChangeOnFrom, so each bucket starts at that time of
            // day and not at midnight.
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
    AND UPPER(s.LOCCODE) = UPPER(:LocCode)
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
          };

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
    AND s.LOCCODE = @LocCode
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
    }

    protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesCompletedByLocCodeInputModel param)
    {
      // A null or empty location code returns an empty list without querying.
      if (String.IsNullOrEmpty(param.LocCode))
      {
        return new List<SamplesCompletedByLocCodeOutputModel>();
      }

      // Only the exact string "hour" selects hourly buckets; any other value, including null,
      // gives daily ones.
      byHour = param.Granularity == "hour";
      // Get rid of milliseconds
      param.ChangeOnTo = param.ChangeOnTo.AddTicks(-(param.ChangeOnTo.Ticks % TimeSpan.TicksPerSecond));
      // The retain window is in hours, or 24 hours when the lookup yields null. Samples with no
      // completion date, or one after this cutoff, are kept.
      int retainDateOption = _systemManagerQueries.GetOptionValue(SettingsType.RetainWindow.GetTitle())?.SYSMGRLVAL ?? 24;
      param.RetainDate = DateTime.UtcNow.AddHours(-retainDateOption);
      // ToList runs the query and materializes the rows before returning.
      return base.ExecuteQuery(connection, param).ToList();
    }
  }
}
