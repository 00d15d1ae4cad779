/*
 * Provides the inner SQL for a details tile that lists either all samples queued for analysis in a
 * time window or only those not yet completed. Both query texts are built when the instance is
 * created. The constructor picks one of them from the Remain flag, and that choice stays fixed.
 * Each query applies the sample ownership clause itself.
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
    // TodaysWorkQueuedVsCompletedDetails
    public class TodaysWorkQueuedVsCompletedDetailsTile : BaseDetailsTile<TodaysWorkQueuedVsCompletedDetailsInputModel>
    {
        public TodaysWorkQueuedVsCompletedDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
            // Field initializers run before the base constructor, so both query strings are
            // already set here. ParamObject must already be available from the base.
            innerSql = ParamObject.Remain ? queryRemainSql : queryTotalSql;
        }

        protected override string InnerSql => this.innerSql;

        /// <summary>
        /// Set to true because whichever query is chosen already contains the sample ownership
        /// clause.
        /// </summary>
        protected override bool SkipOwnerships => true;

        private readonly string innerSql;

        /// <summary>
        /// Lists every SAMP_ANALYSIS_PENDING entry in the window. This subquery has no DISTINCT, so
        /// a sample queued twice in the window yields two rows.
        /// </summary>
        private readonly string queryTotalSql = $@"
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
    (SELECT 
        SampleId
    FROM
        CIM_SAMPLELOG
    WHERE 
        CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
        AND CurrentState = 'SAMP_ANALYSIS_PENDING'
    ) cs
    INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
";

        /// <summary>
        /// Keeps queued samples that have no completion in the same window, using a LEFT JOIN
        /// followed by the completed.SampleId IS NULL test. Completion means reaching a RETIRED
        /// sample state from StateMaster other than SAMP_DELETED. Example: sample A, queued and
        /// then retired, is dropped; sample B, queued only, is kept; sample C, queued and then
        /// deleted, is also kept.
        /// </summary>
        private readonly string queryRemainSql = $@"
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
    (SELECT
        queued.SampleId
    FROM
        (SELECT DISTINCT
            SampleId
        FROM
            CIM_SAMPLELOG
        WHERE
            CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
            AND CurrentState = 'SAMP_ANALYSIS_PENDING'
        ) queued
        LEFT JOIN (
        SELECT DISTINCT
            SampleId
        FROM
            CIM_SAMPLELOG
        WHERE 
            CHANGEDON BETWEEN @ChangedOnFrom AND @ChangedOnTo
            AND CurrentState IN (SELECT StateName FROM StateMaster WHERE StateType = 'RETIRED' AND ObjectType = 'SAMPLE')
            AND CurrentState <> 'SAMP_DELETED'
        ) completed ON queued.SampleId = completed.SampleId
    WHERE
        completed.SampleId IS NULL
    ) cs
    INNER JOIN SAMPLE s ON cs.SAMPLEID = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
";


    }
}
