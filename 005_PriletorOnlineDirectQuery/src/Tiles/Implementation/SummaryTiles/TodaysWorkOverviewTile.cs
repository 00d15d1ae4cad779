/*
 * Builds a tile summary of how many samples reached each current state within a changed-on date
 * range, plus one overall total. GetSummary reads optional JSON parameters and validates them. On
 * one open connection it runs the per-state query through the base ExecuteQuery, then the total
 * query through the local ExecuteScalar. Both queries join the sample log to SAMPLE and keep only
 * rows matching the ownership clause bound to @UserId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel.DataAnnotations;

using Dapper;

using Newtonsoft.Json;

using Priletor.Online.Common.Utils;
using Priletor.Online.Models.Tiles;

using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    /// <summary>
    /// Give the number of samples per current state changed in a date range, plus the total.
    /// </summary>
    public class TodaysWorkOverviewTile : BaseTile<TodaysWorkOverviewInputModel, TodaysWorkOverviewOutputModel>
    {
        public TodaysWorkOverviewTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
            : base(applicationContext, connectionFactory)
        {
        }

        /// <summary>
        /// The inner DISTINCT on state and sample, plus the count of distinct sample ids, means a
        /// sample logged several times in one state counts once for that state. NULLIF drops both
        /// null and empty states.
        /// </summary>
        protected override string Sql => $@"
SELECT 
  cs.CurrentState as Status,
  count(DISTINCT cs.SAMPLEID) AS CountResult
FROM (
  SELECT DISTINCT
      CurrentState,
      SampleId
  FROM CIM_SAMPLELOG
  WHERE
    CHANGEDON >= @ChangedOnFrom AND CHANGEDON <= @ChangedOnTo
    AND NULLIF(CurrentState, '') IS NOT NULL
  ) cs
  INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
GROUP BY cs.CurrentState
";

        /// <summary>
        /// Counts samples regardless of state. A sample logged as X and then Y in the range gives X
        /// 1 and Y 1 but a total of 1, so the total can be lower than the sum of the per-state
        /// rows.
        /// </summary>
        private readonly string totalSql = $@"
SELECT 
  count(/*DISTINCT*/ cs.SAMPLEID)
FROM (
  SELECT DISTINCT
      SampleId
  FROM CIM_SAMPLELOG
  WHERE
    CHANGEDON >= @ChangedOnFrom AND CHANGEDON <= @ChangedOnTo
    AND NULLIF(CurrentState, '') IS NOT NULL
  ) cs
  INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
";

        public override ITileSummary GetSummary(string param)
        {
            TodaysWorkOverviewInputModel tileParam = null;
            // A null parameter uses a default-constructed model, which still goes through the
            // validation below.
            if(param == null)
            {
                tileParam = new TodaysWorkOverviewInputModel();
            }
            else
            {
                tileParam = JsonConvert.DeserializeObject<TodaysWorkOverviewInputModel>(param);
            }
            // validate
            try
            {
                Validator.ValidateObject(tileParam, new ValidationContext(tileParam), true);
            }
            catch (ValidationException e)
            {
                // Validation failures are rethrown as JsonReaderException, so callers see them the
                // same way as malformed JSON.
                throw new JsonReaderException(e.Message);
            }
            using (IDbConnection connection = ConnectionFactory.GetConnection(ApplicationContext.ConnectionInfo))
            {
                connection.Open();
                IEnumerable<object> queryResult = ExecuteQuery(connection, tileParam);
                object totalResult = ExecuteScalar(connection, tileParam);
                connection.Close();
                // The boxed type of the scalar depends on the data provider. A boxed Decimal is
                // unboxed as Decimal first, because casting it straight to Int32 would throw
                // InvalidCastException.
                Int32 totalCount = (totalResult is Decimal) ? (Int32)(Decimal)totalResult : (Int32)totalResult;
                return new TodaysWorkOverviewTileSummary { Result = queryResult, Total = totalCount };
            }
        }

        private object ExecuteScalar(IDbConnection connection, TodaysWorkOverviewInputModel param)
        {
            ITileParamWithUserId tileParamWithUserId = param;
            // UserId is written onto the input model itself before the model is bound as the query
            // parameters. A null user id becomes 0.
            tileParamWithUserId.UserId = ApplicationContext.UserId.GetValueOrDefault();
            return connection.ExecuteScalar(GetSql(totalSql), tileParamWithUserId);
        }
    }
}
