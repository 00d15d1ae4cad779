/*
 * Provides the inner SQL for a details tile that lists the most-viewed samples with their view
 * counts, cut to @MaxSamples rows and filtered by sample ownership.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using System.Collections.Generic;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    // TopViewedSamplesDetails
    public class TopViewedSamplesDetailsTile : BaseDetailsTile<TopViewedSamplesDetailsInputModel>
    {
        public TopViewedSamplesDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
        }

        protected override string InnerSql => this.innerSql;

        private readonly string innerSql = $@"
SELECT
  top2.ObjectStringId AS SampNo,
  top2.ViewsCount
FROM
  (
    SELECT
      ROW_NUMBER() OVER (ORDER BY top1.ViewsCount DESC) AS RN,
      top1.*
    FROM
      CIM_TopViewedObjects top1
      INNER JOIN SAMPLE s ON s.SAMPNO = top1.ObjectStringId
    WHERE
      (top1.ObjectType = 'Sample')
      AND (
{OwnershipsQGen.GetSmpOwnSql("top1", "@UserId").Replace("top1.SAMPNO", "top1.ObjectStringId").Replace("top1.OWNER", "top1.SOWNER")}
      )
  ) top2
WHERE
(top2.RN <= @MaxSamples)
";
    }
}
