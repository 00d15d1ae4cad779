/*
 * Counts tests per department that got a non-empty result in RESULT or NTRLTS modified within the
 * requested period, limited to the requested departments and to analyses passing the ownership
 * condition. ExecuteQuery cleans the department list and skips the query when there is no user or
 * no department, otherwise it defers to the base execution.
 */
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
    /// <summary>
    /// Creates a list of tests by department reported within the given period.
    /// </summary>
    public class TestCountByDepartmentTile : BaseTile<TestCountByDepartmentInputModel, TestCountByDepartmentOutputModel>
    {
        public TestCountByDepartmentTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) 
            : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql
        {
            get
            {
                // The datalength check on NTRESULT is added only when the provider is not Oracle.
                var isOracle = IsOracle;
                // A test found in both tables appears twice after UNION ALL; the DISTINCT over the
                // joined ANALYSIS rows makes it count once.
                var sql = $@"
SELECT
    t.ADEPT AS DEPARTMENT,
    COUNT(*) AS TESTCOUNT
FROM
    (
      SELECT DISTINCT a.SAMPNO, a.ACODE, UPPER(RTRIM(a.ADEPT)) as ADEPT, a.AOWNER, a.AREADOWNER FROM
      (
        SELECT r.SAMPNO, r.ACODE FROM RESULT r WHERE LEN(r.RESULT) > 0 AND r.RMODDATE BETWEEN @FromDate AND @ToDate
        UNION ALL
        SELECT nt.SAMPNO, nt.ACODE FROM NTRLTS nt WHERE nt.NTRESULT IS NOT NULL {(isOracle ? string.Empty : "AND datalength(nt.NTRESULT) > 0")} AND nt.RMODDATE BETWEEN @FromDate AND @ToDate
      ) t1
      JOIN ANALYSIS a ON a.SAMPNO = t1.SAMPNO AND a.ACODE = t1.ACODE
    ) t
WHERE
    t.ADEPT IN @Departments
    AND
    (
{OwnershipsQGen.GetAnlOwnSql("t", "@UserId")}
    )
GROUP BY
    t.ADEPT
";
                return sql;
            }
        }

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, TestCountByDepartmentInputModel param)
        {
            if (!ApplicationContext.UserId.HasValue || param.Departments == null)
            {
                return new string[] { };
            }

            // Nulls and duplicates are dropped and written back into param, so the base call binds
            // the cleaned array; e.g. ["A", null, "A"] becomes ["A"].
            param.Departments = param.Departments.Where(x => x != null).Distinct().ToArray();
            // A list holding only nulls ends here with an empty result and no query.
            if (param.Departments.Length == 0)
            {
                return new string[] { };
            }

            return base.ExecuteQuery(connection, param);
        }
    }
}
