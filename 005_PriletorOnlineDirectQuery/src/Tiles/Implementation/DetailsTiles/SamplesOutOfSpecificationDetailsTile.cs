/*
 * Uses the same violation query as the currently-out-of-specification tile, but ViolDateFrom and
 * ViolDateTo are not set here, so they keep whatever values the parameter object holds after
 * construction. SkipOwnerships keeps the base default of false.
 */
using System.Collections.Generic;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.Tiles;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesOutOfSpecificationDetailsTile : BaseDetailsTile<SamplesOutOfSpecificationDetailsOverPeriodInputModel>
    {
        private readonly string innerSql = $@"
SELECT
  DISTINCT r.SAMPNO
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
{OwnershipsQGen.GetSmpOwnSql("s", "a", "@UserId")}
  )
";
        protected override string InnerSql => innerSql;

        public SamplesOutOfSpecificationDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields) :
            base(applicationContext, connectionFactory, request, fields)
        {
        }
    }
}
