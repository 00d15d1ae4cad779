/*
 * Ranks sample location codes by how many samples reached a retired state within the ChangedOn
 * window, counting only samples that pass the ownership condition, and returns the top rows by
 * count. A sample counts if any of its log entries in the window has a current state that
 * StateMaster lists as RETIRED for SAMPLE; DISTINCT SampleId makes it count once however many such
 * entries it has. LocName repeats LocCode.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class TopLocationCodesByCompletedSamplesTile : BaseTile<TopLocationCodesByCompletedSamplesInputModel, TopLocationCodesByCompletedSamplesOutputModel>
    {
        public TopLocationCodesByCompletedSamplesTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) 
            : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql
        {
            get
            {
                if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                {
                    // ROWNUM is applied outside the ordered subquery, so the limit keeps the
                    // highest counts rather than arbitrary rows.
                    return $@"
SELECT * FROM
    (SELECT
        t1.LocCode AS LocCode,
        t1.LocCode AS LocName,
        COUNT(*) AS CountResult
    FROM
        (
        SELECT
            s.LOCCODE AS LocCode
        FROM(
            SELECT DISTINCT
                SampleId
            FROM CIM_SAMPLELOG
            WHERE 
                CHANGEDON BETWEEN :ChangedOnFrom AND :ChangedOnTo
                AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
        ) cs
        INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
        ) t1
    GROUP BY
        t1.LocCode
    ORDER BY
        COUNT(*) DESC)
WHERE
    ROWNUM <= :Top
";
                }
                // BETWEEN includes both ends of the ChangedOn range, and TOP (@Top) without WITH
                // TIES cuts rows tied at the limit in no fixed order.
                return $@"
SELECT TOP (@Top)
    t1.LocCode AS LocCode,
    t1.LocCode AS LocName,
    COUNT(*) AS CountResult
FROM
    (
        SELECT
            s.LOCCODE AS LocCode
        FROM(
            SELECT DISTINCT
                SampleId
            FROM CIM_SAMPLELOG
            WHERE
                CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
                AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
        ) cs
        INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
    ) t1
GROUP BY
    t1.LocCode
ORDER BY
    COUNT(*) DESC
";
            }
        }
    }
}
