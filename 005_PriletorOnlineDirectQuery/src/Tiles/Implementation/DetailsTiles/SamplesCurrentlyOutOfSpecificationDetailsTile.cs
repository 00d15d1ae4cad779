/*
 * Lists distinct samples that have a result with VIOLTYPE 1, 3 or 5 dated within a fixed window
 * ending today. The ownership condition uses both the sample and analysis aliases. The constructor
 * sets the window on the parameter object and ignores any dates the request carried.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesCurrentlyOutOfSpecificationDetailsTile : BaseDetailsTile<SamplesOutOfSpecificationDetailsInputModel>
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

        public SamplesCurrentlyOutOfSpecificationDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request, IEnumerable<FieldModel> fields) :
            base(applicationContext, connectionFactory, request, fields)
        {
            PrepareSql(ParamObject);
        }

        private void PrepareSql(SamplesOutOfSpecificationDetailsInputModel param)
        {
            // The start is the beginning of the UTC day 30 days ago; the end is the last
            // millisecond of today. At 10:00 on day D, the window runs from D-30 00:00:00.000 to D
            // 23:59:59.999.
            param.ViolDateFrom = DateTime.UtcNow.AddDays(-30).Date;
            param.ViolDateTo = DateTime.UtcNow.Date.AddDays(1).AddMilliseconds(-1);
        }

    }
}
