/*
 * Provides the inner SQL for a details tile that lists the samples the current user viewed most
 * recently, newest first, cut to @MaxSamples rows. The query text is fixed when the instance is
 * created and InnerSql returns it unchanged.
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
    // LastViewedSamplesDetails
    public class LastViewedSamplesDetailsTile : BaseDetailsTile<LastViewedSamplesDetailsInputModel>
    {
        public LastViewedSamplesDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
        }

        protected override string InnerSql => this.innerSql;

        private readonly string innerSql = $@"
SELECT
  recent.*
FROM
  (
    SELECT
      lst.ObjectStringId AS SampNo,
      lst.ObjectId AS ObjectId,
      lst.ObjectStringId AS ObjectStringId,
      lst.ViewedOn AS ViewedOn,
      ROW_NUMBER() OVER (ORDER BY lst.ViewedOn DESC) AS RN
    FROM
      CIM_LastViewedObjects lst
      INNER JOIN SAMPLE s ON s.SAMPNO = lst.ObjectStringId
    WHERE
      (lst.ObjectType = 'Sample')
      AND (
{OwnershipsQGen.GetSmpOwnSql("lst", "@UserId").Replace("lst.SAMPNO", "lst.ObjectStringId").Replace("lst.OWNER", "lst.SOWNER")}
      )
      AND (lst.UserId = @USERID)
  ) recent
WHERE
(recent.RN <= @MaxSamples)
";
    }
}
