/*
 * Provides the inner SQL for a details tile that lists samples which reached a RETIRED sample
 * state between @ChangedOnFrom and @ChangedOnTo, restricted by location code and sample ownership.
 * The constructor calls PrepareSql once. PrepareSql replaces <filterString> with a location
 * condition and may strip nulls from the input model's LocationCodes.
 */
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    // TopLocationCodesByCompletedSamplesDetails
    public class TopLocationCodesByCompletedSamplesDetailsTile : BaseDetailsTile<TopLocationCodesByCompletedSamplesDetailsInputModel>
    {
        protected override string InnerSql => this.innerSql;

        /// <summary>
        /// Set to true because the inner SQL already contains the sample ownership clause.
        /// </summary>
        protected override bool SkipOwnerships => true;

        private readonly string filterByOne = "s.LOCCODE = @LocationCode";
        private readonly string filterByArray = "s.LOCCODE IN @LocationCodes";
        private readonly string filterByNull = "s.LOCCODE IS NULL";

        private string innerSql = $@"
SELECT
    s.SAMPNO AS SampleId,
    s.LOGBATCH AS LogBatch,
    s.LOCCODE AS LocationCode,
    s.COLDATE AS Collected,
    s.SUBDATE AS Submitted,
    s.MODDATE AS Modified,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.LOGUSER END AS LoginUser,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.SAMPCOL END AS SampleCollector,
    s.CURRENT_STATE AS Status, s.SAMPNO
FROM
    (SELECT DISTINCT
        SampleId
    FROM
        CIM_SAMPLELOG
    WHERE
        CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
        AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
    ) cs
    INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
    <filterString>
    AND
      (
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
      )
";

        public TopLocationCodesByCompletedSamplesDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
            PrepareSql(ParamObject);
        }

        private void PrepareSql(TopLocationCodesByCompletedSamplesDetailsInputModel param)
        {
            if (string.IsNullOrEmpty(param.LocationCode))
            {
                if (param.LocationCodes.Any())
                {
                    // SQL IN never matches NULL, so a null entry needs its own IS NULL test. The
                    // nulls are removed and the result is written back onto param, so later reads
                    // of LocationCodes see only real codes. Example: A and null give (s.LOCCODE IN
                    // @LocationCodes OR s.LOCCODE IS NULL) with only A left in the list. A list
                    // holding only null gives (s.LOCCODE IS NULL).
                    if (param.LocationCodes.Contains(null))
                    {
                        param.LocationCodes = param
                            .LocationCodes
                            .Where(lc => lc != null)
                            .ToArray();

                        if (param.LocationCodes.Any())
                        {
                            innerSql = innerSql.Replace("<filterString>", $"({filterByArray} OR {filterByNull})");
                            return;
                        }

                        innerSql = innerSql.Replace("<filterString>", $"({filterByNull})");
                        return;
                    }

                    innerSql = innerSql.Replace("<filterString>", $"({filterByArray})");
                    return;
                }

                innerSql = innerSql.Replace("<filterString>", $"(1 = 0)");
                return;
            }

            innerSql = innerSql.Replace("<filterString>", $"{filterByOne}");
        }
    }
}
