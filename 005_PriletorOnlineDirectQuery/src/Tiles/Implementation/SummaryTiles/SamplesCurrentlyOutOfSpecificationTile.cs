/*
 * Counts distinct samples that have a result with violation type 1, 3 or 5 dated within the last
 * 30 UTC days, limited by the sample ownership condition for the current user, and returns the
 * count as a single output model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesCurrentlyOutOfSpecificationTile : BaseTile<SamplesOutOfSpecificationInputModel, SamplesOutOfSpecificationOutputModel>
    {
        public SamplesCurrentlyOutOfSpecificationTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) : base(applicationContext, connectionFactory)
        {
        }

        protected override string Sql => @"
SELECT
  COUNT(DISTINCT r.SAMPNO)
FROM
  RESULT r
  INNER JOIN ANALYSIS a ON a.SAMPNO = r.SAMPNO AND a.ACODE = r.ACODE
  INNER JOIN SAMPLE s ON s.SAMPNO = r.SAMPNO
WHERE
  r.VIOLTYPE IN (1, 3, 5)
  AND r.VIOLDATE >= @ViolDateFrom
  AND r.VIOLDATE <= @ViolDateTo
  AND
  (
" + OwnershipsQGen.GetSmpOwnSql("s", "a", "@UserId") + @"
  )
";

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesOutOfSpecificationInputModel param)
        {
            ITileParamWithUserId tileParam = param;
            // A missing user id is sent as 0.
            tileParam.UserId = ApplicationContext.UserId ?? 0;
            // Midnight UTC 30 days before today.
            param.ViolDateFrom = DateTime.UtcNow.AddDays(-30).Date;
            // Adds 86,399,999 ms to today's midnight, giving 23:59:59.999 UTC so the inclusive
            // upper bound covers all of today.
            param.ViolDateTo = DateTime.UtcNow.Date.AddMilliseconds(24*3600*1000-1);
            var countNaked = connection.ExecuteScalar(GetSql(), tileParam);
            var count = 0;
            // The provider may return the count as decimal or int; any other type, or null, leaves
            // the count at 0.
            if(countNaked is decimal) count = (int)(decimal) countNaked;
            if(countNaked is int) count = (int) countNaked;
            return new List<SamplesOutOfSpecificationOutputModel>
            {
                new SamplesOutOfSpecificationOutputModel { CountResult = count }
            };
        }
    }
}
