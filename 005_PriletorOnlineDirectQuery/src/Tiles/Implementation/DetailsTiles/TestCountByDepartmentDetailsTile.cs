/*
 * Provides the inner SQL for a details tile that lists samples with a non-empty entry in RESULT or
 * NTRLTS modified between @FromDate and @ToDate. The entry must belong to an analysis whose
 * department is in @Departments, and rows are filtered by analysis ownership.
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
    // TestCountByDepartmentDetails
    public class TestCountByDepartmentDetailsTile : BaseDetailsTile<TestCountByDepartmentDetailsInputModel>
    {
        public TestCountByDepartmentDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {

        }

        private string innerSql => $@"
select DISTINCT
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
    (
      SELECT DISTINCT a.SAMPNO, a.ACODE, UPPER(RTRIM(a.ADEPT)) as ADEPT, a.AOWNER, a.AREADOWNER FROM
      (
        SELECT r.SAMPNO, r.ACODE FROM RESULT r WHERE LEN(r.RESULT) > 0 AND r.RMODDATE BETWEEN @FromDate AND @ToDate
        UNION ALL
        SELECT nt.SAMPNO, nt.ACODE FROM NTRLTS nt WHERE nt.NTRESULT IS NOT NULL {(IsOracle ? "" : "AND datalength(nt.NTRESULT) > 0")} AND nt.RMODDATE BETWEEN @FromDate AND @ToDate
      ) t1
      JOIN ANALYSIS a ON a.SAMPNO = t1.SAMPNO AND a.ACODE = t1.ACODE
        AND UPPER(RTRIM(a.ADEPT)) IN @Departments
    ) t
    JOIN SAMPLE s ON t.SAMPNO = s.SAMPNO
WHERE
    -- if a sample contains at least one analysis and ANALYSIS_OWNERSHIP_ACTIVE = disabled then we should include the sample into the result.
{OwnershipsQGen.GetAnlOwnSql("t", "@UserId")}
";

        protected override string InnerSql => innerSql;
    }
}
