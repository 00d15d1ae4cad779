/*
 * Provides the inner SQL for a details tile that lists samples with any log entry in a state from
 * @Statuses between @ChangedOnFrom and @ChangedOnTo, filtered by sample ownership.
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
    // TodaysWorkOverview
    public class TodaysWorkOverviewDetailsTile : BaseDetailsTile<TodaysWorkOverviewDetailsInputModel>
    {
        public TodaysWorkOverviewDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {

        }

        /// <summary>
        /// The state test applies to each log entry, not to the sample's current state. A sample
        /// moved into a listed state at 10:00 and out of it at 11:00 still appears. DISTINCT keeps
        /// one SampleId when several entries match, and the INNER JOIN drops log entries with no
        /// SAMPLE row.
        /// </summary>
        private readonly string innerSql = $@"
SELECT DISTINCT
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
        AND CurrentState IN @Statuses
    ) cs
    INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
";

        protected override string InnerSql => innerSql;
    }
}
