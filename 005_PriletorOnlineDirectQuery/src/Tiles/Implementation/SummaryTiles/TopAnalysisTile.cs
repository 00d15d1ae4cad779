/*
 * Ranks analysis codes by how many distinct samples submitted in the SUBDATE window carry them,
 * counting only analyses that pass the ownership condition, and returns the top rows by count. The
 * Oracle and SQL Server texts compute the same ranking but limit rows differently and use their
 * own parameter prefixes.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class TopAnalysisTile : BaseTile<TopAnalysisInputModel, TopAnalysisOutputModel>
    {
        public TopAnalysisTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) 
            : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql
        {
            get
            {
                if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                {
                    // Oracle assigns ROWNUM before ORDER BY at the same level, so counts are
                    // ordered in t1 first and the limit is applied to RN outside.
                    return $@"
SELECT
    *
FROM
    (SELECT
        t1.*, ROWNUM AS RN
    FROM
        (SELECT
            COUNT(*) AS CountResult,
            t0.ACODE,
            t0.ANAME
        FROM
            (SELECT DISTINCT
                a.ACODE, l.ANAME, s.SAMPNO
            FROM
                ANALYSIS a
                JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
                JOIN ANL_LIST l ON a.ACODE = l.ACODE
            WHERE
                s.SUBDATE >= :SUBDATEFrom AND s.SUBDATE <= :SUBDATETo
                AND (
{OwnershipsQGen.GetAnlOwnSql("a", ":UserId")}
                )
            ) t0
        GROUP BY
            t0.ACODE, t0.ANAME
        ORDER BY
            COUNT(*) DESC
        ) t1
    ) t2
WHERE
    t2.RN <= :Top
ORDER BY
    t2.CountResult DESC
";
                }

                // The DISTINCT over code, name and sample makes each sample count once per
                // analysis code, even if it has that analysis more than once.
                return $@"
SELECT TOP (@Top)
  COUNT(*) AS CountResult,
  t0.ACODE,
  t0.ANAME
FROM
  (SELECT DISTINCT
    a.ACODE, l.ANAME, s.SAMPNO
  FROM
    ANALYSIS a
    JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
    JOIN ANL_LIST l ON a.ACODE = l.ACODE
  WHERE
    s.SUBDATE >= @SUBDATEFrom AND s.SUBDATE <= @SUBDATETo
    AND (
{OwnershipsQGen.GetAnlOwnSql("a", "@UserId")}
    )
  ) t0
GROUP BY t0.ACODE, t0.ANAME
ORDER BY COUNT(*) DESC
";
            }
        }
    }
}
