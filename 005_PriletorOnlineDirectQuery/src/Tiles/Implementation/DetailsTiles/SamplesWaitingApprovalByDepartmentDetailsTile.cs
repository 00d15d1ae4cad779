/*
 * Lists samples whose latest log state is SAMP_VALIDATE_QUEUE and that have an analysis in one of
 * the requested departments. For each SampleId, first_value ordered by ChangedOn DESC then Id DESC
 * picks the latest entry, with Id settling ties on equal timestamps. The result is then joined to
 * SAMPLE and ANALYSIS and checked against the ownership condition. The constructor upper-cases the
 * department list to match the UPPER(RTRIM(a.ADEPT)) comparison.
 */
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models.PageModels;
using Priletor.Online.Models.Tiles;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    public class SamplesWaitingApprovalByDepartmentDetailsTile : BaseDetailsTile<SamplesWaitingApprovalByDepartmentDetailsInputModel>
    {
        /// <summary>
        /// DISTINCT lists a sample once even when several of its analyses fall in the listed
        /// departments.
        /// </summary>
        private readonly string innerSql = $@"
SELECT DISTINCT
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
            first_value(CHANGEDON) over (partition by SampleId order by ChangedOn DESC, Id DESC) as StatusChanged,
            SampleId,
            first_value(CurrentState) Over (Partition by SampleId Order by ChangedOn DESC, Id DESC) as CurrentState
        FROM
            CIM_SAMPLELOG
        ) lg
    WHERE
        lg.CurrentState = 'SAMP_VALIDATE_QUEUE'
    ) cs
    LEFT JOIN SAMPLE s ON cs.sampleId = s.SAMPNO
    JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
WHERE
    UPPER(RTRIM(a.ADEPT)) IN @Departments
    AND (
{OwnershipsQGen.GetSmpOwnSql("s", "a", "@UserId")}
    )
";

        protected override string InnerSql => innerSql;

        protected override bool SkipOwnerships => true;

        public SamplesWaitingApprovalByDepartmentDetailsTile(IApplicationContext applicationContext, IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) :
            base(applicationContext, connectionFactory, request, fields)
        {
            PrepareDepartments(ParamObject);
        }

        /// <summary>
        /// A null or empty list is left as is; otherwise each name is upper-cased invariantly and
        /// null entries stay null, so ["qc", "Lab"] becomes ["QC", "LAB"].
        /// </summary>
        private void PrepareDepartments(SamplesWaitingApprovalByDepartmentDetailsInputModel param)
        {
            if (param?.Departments != null && param.Departments.Any())
            {
                param.Departments = param.Departments.Select(d => d?.ToUpperInvariant()).ToArray();
            }
        }
    }
}
