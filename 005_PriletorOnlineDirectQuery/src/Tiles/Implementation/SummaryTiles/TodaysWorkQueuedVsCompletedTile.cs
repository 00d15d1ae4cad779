/*
 * Counts, within a changed-on date range, the samples that entered SAMP_ANALYSIS_PENDING, and how
 * many of those also entered a retired sample state other than SAMP_DELETED. The result is
 * restricted by the ownership clause bound to @UserId.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Dapper;

using Newtonsoft.Json;

using Priletor.Online.Common.Utils;
using Priletor.Online.Common.Exceptions;

using Priletor.Online.Models.Tiles;

using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Tiles.Abstract;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class TodaysWorkQueuedVsCompletedTile : BaseTile<TodaysWorkQueuedVsCompletedInputModel, TodaysWorkQueuedVsCompletedOutputModel>
    {
        /// <summary>
        /// The left join keeps every queued sample and leaves completedSampleId null when no
        /// completion matched, and count skips nulls. For example, queued A and B with completed B
        /// and C give QUEUEDCOUNT 2 and COMPLETEDCOUNT 1, since C was never queued. queued.sampleId
        /// is repeated so the outer join can use cs.SAMPLEID. BETWEEN includes both ends of the
        /// range.
        /// </summary>
        private readonly String sql = $@"
SELECT 
     count(/*distinct*/ queuedSampleId) as QUEUEDCOUNT,
     count(/*distinct*/ completedSampleId) as COMPLETEDCOUNT
FROM (
    SELECT 
        queued.SampleId AS queuedSampleId, queued.sampleId, completed.SampleId AS completedSampleId
    FROM (
        SELECT DISTINCT
            SampleId
        FROM
            CIM_SAMPLELOG
        WHERE
            CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
            AND CurrentState = 'SAMP_ANALYSIS_PENDING'
    ) queued
    left join (
        SELECT DISTINCT
            SampleId
        FROM
            CIM_SAMPLELOG
        WHERE 
            CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
            AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
            AND CurrentState <> 'SAMP_DELETED'
    ) completed ON queued.SampleId = completed.SampleId
  ) cs
  INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
  WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
";

        public TodaysWorkQueuedVsCompletedTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
            : base(applicationContext, connectionFactory)
        {
        }

        /// <summary>
        /// The tile's query comes from the field above, which yields one row with QUEUEDCOUNT and
        /// COMPLETEDCOUNT.
        /// </summary>
        protected override string Sql => sql;
    }
}
