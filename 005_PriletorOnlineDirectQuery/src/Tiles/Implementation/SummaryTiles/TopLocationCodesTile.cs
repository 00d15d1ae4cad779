/*
 * Ranks sample location codes by how many samples were submitted in the SUBDATE window and pass
 * the ownership condition, and returns the top rows by count. LocName repeats LocCode.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class TopLocationCodesTile : BaseTile<TopLocationCodesInputModel, TopLocationCodesOutputModel>
    {
        public TopLocationCodesTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) 
            : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql
        {
            get
            {
                if (ApplicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
                {
                    // Counts are ordered inside t2, so ROWNUM on the outer query keeps the highest
                    // ones.
                    return $@"
SELECT * FROM
    (SELECT
        LocCode AS LocCode,
        LocCode AS LocName,
        count(*) as CountResult
    FROM
        (SELECT
            s.SAMPNO,
            s.LOCCODE AS LocCode
        FROM
            (SELECT * FROM SAMPLE WHERE SUBDATE >= :SUBDATEFrom AND SUBDATE <= :SUBDATETo) s
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", ":UserId", true)}
        ) t
    GROUP BY LocCode
    ORDER BY CountResult DESC) t2
WHERE
    ROWNUM <= :Top
";
                }
                // The ordering sits on the outer query because SQL Server rejects ORDER BY in a
                // derived table that has no TOP; TOP (@Top) then keeps the highest counts.
                return $@"
SELECT TOP (@Top) * FROM
    (SELECT
        LocCode AS LocCode,
        LocCode AS LocName,
        count(*) as CountResult
    FROM
        (SELECT
            s.SAMPNO,
            s.LOCCODE AS LocCode
        FROM
            (SELECT * FROM SAMPLE WHERE SUBDATE >= @SUBDATEFrom AND SUBDATE <= @SUBDATETo) s
        WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId", true)}
        ) t
    GROUP BY LocCode) t2
ORDER BY t2.CountResult DESC
";
            }
        }
    }
}
