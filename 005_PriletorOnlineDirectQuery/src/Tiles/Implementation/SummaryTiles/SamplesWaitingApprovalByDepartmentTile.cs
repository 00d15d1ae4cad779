/*
 * Builds a chart series of samples waiting for validation, per department. The SQL finds each
 * sample's latest log state, keeps those in 'SAMP_VALIDATE_QUEUE', and returns one row per sample,
 * time and analysis department for the requested departments the user may see. ExecuteQuery shifts
 * the times by the caller's offset. It then picks a bucket size (year, month, day or hour) from
 * the span between newest and oldest time, and counts rows per department and bucket. Each
 * department gets a value for every bucket date found in any department, with zero where it has
 * none.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesWaitingApprovalByDepartmentTile : BaseTile<SamplesWaitingApprovalByDepartmentInputModel, SamplesWaitingApprovalByDepartmentOutputModel>
    {
        /// <summary>
        /// Oracle binds parameters with ':' and other providers with '@'. The same prefix is used
        /// for Departments and for UserId inside the ownership fragment.
        /// </summary>
        private string parameterPrefix => this.ApplicationContext.ConnectionInfo.IsOracle ? ":" : "@";

        public SamplesWaitingApprovalByDepartmentTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) : base(applicationContext, connectionFactory)
        {
        }

        /// <summary>
        /// first_value over each SampleId partition, ordered by ChangedOn then Id descending, takes
        /// the newest log entry's time and state, so an Id tie-break decides between equal
        /// timestamps. DISTINCT then leaves one row per sample, and the outer filter keeps only
        /// those whose latest state is the validate queue. Departments is an array, which Dapper
        /// expands into the IN list.
        /// </summary>
        protected override string Sql => @"
SELECT DISTINCT
    t.sampleId AS SampleId,
    t.time as Time,
    UPPER(RTRIM(a.ADEPT)) as Department
  FROM (
    SELECT
      time, sampleId
    FROM (
      SELECT DISTINCT
        first_value(ChangedOn) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as time,
        SampleId,
        first_value(CurrentState) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as CurrentState
      FROM CIM_SAMPLELOG	  
    ) b
    WHERE b.CurrentState = 'SAMP_VALIDATE_QUEUE'
  ) t
LEFT JOIN SAMPLE s ON t.sampleId = s.SAMPNO
JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
WHERE
    UPPER(RTRIM(a.ADEPT)) IN " + parameterPrefix + @"Departments
	AND (" + OwnershipsQGen.GetSmpOwnSql("s", "a", parameterPrefix + "UserId") + @")
ORDER BY Time DESC";

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesWaitingApprovalByDepartmentInputModel param)
        {
            // With no user or no department list there is nothing to filter by, so an empty
            // sequence is returned.
            if (ApplicationContext.UserId == null ||
                param.Departments == null)
            {
                return new string[0];
            }

            // The caller's original spellings are kept so output names can be restored after
            // matching in upper case.
            var departments = param.Departments;
            // Nulls are dropped and names upper-cased and de-duplicated to compare with
            // UPPER(RTRIM(a.ADEPT)) from the query, e.g. {"lab", "LAB", null} becomes {"LAB"}.
            param.Departments = param.Departments.Where(x => x != null).Select(y => y.ToUpperInvariant()).Distinct().ToArray();
            if (param.Departments.Length == 0)
            {
                return new string[0];
            }

            param.UserId = ApplicationContext.UserId.Value;

            var results = connection.Query<SampleStateDepartmentTimeLog>(Sql, param).ToList();

            if (results == null || !results.Any())
            {
                return Enumerable.Empty<object>();
            }

            // Apply time zones
            results.ForEach(x => x.Time = x.Time.AddMinutes(param.Offset));

            var departmentGroups = new List<SamplesWaitingApprovalByDepartmentGroup>();

            var dates = new List<DateTime>();

            // Rows are ordered by Time descending, so first minus last is the non-negative span.
            // The offset was added to every row and does not change it.
            var diff = results.First().Time - results.Last().Time;

            if (results != null && results.Any())
            {
                // The span picks the bucket: over 730 days by year, over 30 days by month, over 24
                // hours by day, otherwise by hour. For example, a 45-day span buckets by the first
                // of each month.
                if (diff.TotalDays > 730)
                {
                    // Bucket dates are only those that occur in the results, not a continuous
                    // range, so a period with no samples in any department has no point.
                    dates = results.Select(x => new DateTime(x.Time.Year, 1, 1)).Distinct().ToList();
                }
                else if (diff.TotalDays > 30)
                {
                    dates = results.Select(x => new DateTime(x.Time.Year, x.Time.Month, 1)).Distinct().ToList();
                }
                else if (diff.TotalHours > 24)
                {
                    dates = results.Select(x => x.Time.Date).Distinct().ToList();
                }
                else
                {
                    dates = results.Select(x => new DateTime(x.Time.Year, x.Time.Month, x.Time.Day, x.Time.Hour, 0, 0)).Distinct().ToList();
                }
            }
            else
            {
                return new string[0];
            }

            if (dates.Count == 0)
            {
                return new string[0];
            }

            // Requested departments with no waiting samples still get a series, with a zero for
            // every bucket date.
            foreach (var emptyDep in param.Departments.Except(results.Select(x => x.Department).Distinct()).ToList())
            {
                // Restores the caller's spelling by case-insensitive match, falling back to the
                // upper-case name.
                var departmentName = departments?.FirstOrDefault(k => k.Equals(emptyDep, StringComparison.InvariantCultureIgnoreCase)) ?? emptyDep;
                var departmentGroup = new SamplesWaitingApprovalByDepartmentGroup
                {
                    Department = departmentName,
                    Values = dates.Select(x => new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        CountResult = 0,
                        DateResult = x,
                        Department = departmentName
                    }).OrderBy(x => x.DateResult).ToList()
                };
                departmentGroups.Add(departmentGroup);
            }

            // Each department present in the results is grouped with the same bucket key used to
            // build dates, so its keys line up with those dates.
            foreach (var department in results.Select(x => x.Department).Distinct())
            {
                var departmentName = departments?.FirstOrDefault(k => k.Equals(department, StringComparison.InvariantCultureIgnoreCase)) ?? department;
                var departmentGroup = new SamplesWaitingApprovalByDepartmentGroup
                {
                    Department = departmentName
                };

                IEnumerable<SamplesWaitingApprovalByDepartmentOutputModel> wads;

                if (diff.TotalDays > 730)
                {
                    wads = results.Where(x => x.Department == department).GroupBy(x => x.Time.Year).Select(x => new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        DateResult = new DateTime(x.Key, 1, 1),
                        CountResult = x.Count()
                    });
                }
                else if (diff.TotalDays > 30)
                {
                    wads = results.Where(x => x.Department == department).GroupBy(x => new DateTime(x.Time.Year, x.Time.Month, 1)).Select(x => new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    });
                }
                else if (diff.TotalHours > 24)
                {
                    wads = results.Where(x => x.Department == department).GroupBy(x => x.Time.Date).Select(x => new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    });
                }
                else
                {
                    wads = results.Where(x => x.Department == department).GroupBy(x => new DateTime(x.Time.Year, x.Time.Month, x.Time.Day, x.Time.Hour, 0, 0)).Select(x => new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        DateResult = x.Key,
                        CountResult = x.Count()
                    }).ToList();
                }

                // Adds a zero entry for each bucket date this department lacks, so every group
                // covers the same dates.
                wads = wads.Union(dates.Except(wads.Select(y => y.DateResult)).Select(z =>
                    new SamplesWaitingApprovalByDepartmentOutputModel
                    {
                        CountResult = 0,
                        Department = departmentName,
                        DateResult = z
                    }));

                // Values are sorted oldest first for display.
                departmentGroup.Values = wads.OrderBy(x => x.DateResult).ToList();
                departmentGroups.Add(departmentGroup);
            }

            return departmentGroups;
        }

        /// <summary>
        /// The query's SampleId, Time and Department columns are mapped onto this row shape.
        /// </summary>
        private class SampleStateDepartmentTimeLog
        {
            public DateTime Time { get; set; }
            public string SampleId { get; set; }
            public string Department { get; set; }
        }
    }
}
