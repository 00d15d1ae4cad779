/*
 * Provides the inner SQL for a details tile that lists samples whose latest log state is
 * SAMP_VALIDATE_QUEUE, joined to their SAMPLE rows and filtered by sample ownership.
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
    // SamplesWaitingApprovalDetails
    public class SamplesWaitingApprovalDetailsTile : BaseDetailsTile<SamplesWaitingApprovalDetailsInputModel>
    {
        public SamplesWaitingApprovalDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
        }

        protected override string InnerSql => this.innerSql;

        /// <summary>
        /// Set to true because the inner SQL below already applies the sample ownership clause
        /// itself.
        /// </summary>
        protected override bool SkipOwnerships => true;

        /// <summary>
        /// For each SampleId, both first_value windows pick the log row with the latest ChangedOn,
        /// taking the highest Id on a tie. DISTINCT then folds the repeated window rows to one per
        /// sample. Example: rows (09:00, SAMP_VALIDATE_QUEUE, Id 4) and (10:00, another state, Id
        /// 9) give that other state, so the sample is excluded. The LEFT JOIN keeps log entries
        /// without a SAMPLE row, and the CASE columns show 'N/A' for them.
        /// </summary>
        private readonly string innerSql = $@"
SELECT
    s.SAMPNO,
    s.SAMPNO AS SampleId,
    s.LOGBATCH AS LogBatch,
    s.LOCCODE AS LocationCode,
    s.COLDATE AS Collected,
    s.SUBDATE AS Submitted,
    s.MODDATE AS Modified,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.LOGUSER END AS LoginUser,
    CASE WHEN s.SAMPNO IS NULL THEN 'N/A' ELSE s.SAMPCOL END AS SampleCollector,
    cs.CurrentState AS Status
FROM
    (SELECT
        SampleId, CurrentState
    FROM
        (SELECT DISTINCT
            first_value(CHANGEDON) over (partition by SampleId Order by ChangedOn DESC, Id DESC) as StatusChanged,
            SampleId,
            first_value(CurrentState) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as CurrentState
        FROM
            CIM_SAMPLELOG
        ) lg
    WHERE 
        lg.CurrentState = 'SAMP_VALIDATE_QUEUE'
    ) cs
    LEFT JOIN SAMPLE s ON cs.sampleId = s.SAMPNO
WHERE
{OwnershipsQGen.GetSmpOwnSql("s", "@UserId")}
";
    }
}
