/*
 * Charts how many samples are waiting in the validation queue, bucketed by when they entered their
 * latest state. Sql takes the newest CIM_SAMPLELOG entry for each sample and keeps samples whose
 * latest state is SAMP_VALIDATE_QUEUE and that pass the ownership condition, newest first.
 * ExecuteQuery shifts the times by the caller's offset, chooses a bucket size from the span of the
 * data and returns ascending counts per bucket.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesWaitingApprovalTile : BaseTile<SamplesWaitingApprovalInputModel, SamplesWaitingApprovalOutputModel>
    {
        public SamplesWaitingApprovalTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) 
            : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql
        {
            get
            {
                // Oracle binds named parameters with a colon prefix and SQL Server with @, so the
                // ownership fragment must use the active provider's prefix.
                var currentUserId = ApplicationContext.ConnectionInfo.IsOracle ? ":UserId" : "@UserId";

                var sql =
                #region

$@"
SELECT t.* FROM (SELECT DISTINCT
    first_value(ChangedOn) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as Time,
    SampleId,
    first_value(CurrentState) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as CurrentState
FROM CIM_SAMPLELOG sl) t
LEFT JOIN SAMPLE s ON t.sampleId = s.SAMPNO
WHERE 
    t.CurrentState = 'SAMP_VALIDATE_QUEUE'
    AND ({OwnershipsQGen.GetSmpOwnSql("s", currentUserId, true)})
ORDER BY Time DESC";

                #endregion

                return sql;
            }
        }

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesWaitingApprovalInputModel param)
        {
            // The anonymous object's property is named UserId, which is what binds it to the
            // UserId parameter in Sql.
            var stateTimeLogs = connection.Query<SampleStateTimeLog>(Sql, new { ApplicationContext.UserId }).ToList();
            // Offset is added in minutes before bucketing, so buckets follow the caller's clock;
            // e.g. an offset of 120 moves 23:30 to 01:30 the next day.
            stateTimeLogs.ForEach(x => x.Time = x.Time.AddMinutes(param.Offset));

            var result = new List<SamplesWaitingApprovalOutputModel>();
            if (stateTimeLogs != null && stateTimeLogs.Any())
            {
                var header = stateTimeLogs.First();
                var footer = stateTimeLogs.Last();
                // Rows arrive newest first, and a uniform offset keeps that order, so delta is the
                // newest time minus the oldest.
                var delta = header.Time - footer.Time;
                // Over 730 days groups by year, over 30 days by month, over 24 hours by day,
                // otherwise by hour; e.g. a 45-day span gives month buckets, and exactly 730 days
                // still gives months.
                if (delta.TotalDays > 365 * 2)
                {
                    result = stateTimeLogs.GroupBy(x => x.Time.Year).Select(x => new SamplesWaitingApprovalOutputModel()
                    {
                        DateResult = new DateTime(x.Key, 1, 1),
                        CountResult = x.Count()
                    }).ToList();
                }
                else if (delta.TotalDays > 30)
                {
                    result = stateTimeLogs.GroupBy(x => new DateTime(x.Time.Year, x.Time.Month, 1)).Select(x => new SamplesWaitingApprovalOutputModel()
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    }).ToList();
                }
                else if (delta.TotalHours > 24)
                {
                    result = stateTimeLogs.GroupBy(x => x.Time.Date).Select(x => new SamplesWaitingApprovalOutputModel()
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    }).ToList();
                }
                else
                {
                    result = stateTimeLogs.GroupBy(x => new DateTime(x.Time.Year, x.Time.Month, x.Time.Day, x.Time.Hour, 0, 0)).Select(x => new SamplesWaitingApprovalOutputModel()
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    }).ToList();
                }
            }

            // Groups come out newest first, so they are re-sorted ascending; no rows gives an
            // empty sequence.
            return result.OrderBy(x=>x.DateResult);
        }

        private class SampleStateTimeLog
        {
            public DateTime Time { get; set; } 
            public string SampleId { get; set; } 
        }
    }
}
