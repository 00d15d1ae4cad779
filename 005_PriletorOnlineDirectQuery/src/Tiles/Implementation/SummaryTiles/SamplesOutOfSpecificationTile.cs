/*
 * Counts the distinct samples that have a result with VIOLTYPE 1, 3 or 5 dated within the
 * requested range, limited to samples the current user may see by the ownership SQL fragment, and
 * returns that count as one output model. The user id comes from the application context and is
 * set on the input model before the query runs.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;
using Priletor.Online.Common.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.SummaryTiles
{
    public class SamplesOutOfSpecificationTile : BaseTile<SamplesOutOfSpecificationOverPeriodInputModel, SamplesOutOfSpecificationOutputModel>
    {
        public SamplesOutOfSpecificationTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory) : base(applicationContext, connectionFactory)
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

        protected override IEnumerable<object> ExecuteQuery(IDbConnection connection, SamplesOutOfSpecificationOverPeriodInputModel param)
        {
            // A missing user id becomes 0, so the ownership filter still gets a value to bind.
            param.UserId = ApplicationContext.UserId ?? default(int);
            // The provider may return the COUNT as a decimal or as an int. Both are converted
            // below, and any other type, including null, leaves the result at 0.
            var count = connection.ExecuteScalar(GetSql(), param);
            var result = 0;
            if (count is decimal)
            {
                result = (int)(decimal)count;
            }
            if (count is int)
            {
                result = (int)count;
            }
            return new List<SamplesOutOfSpecificationOutputModel>
            {
                new SamplesOutOfSpecificationOutputModel
                {
                    CountResult = result
                }
            };
        }
    }
}
