/*
 * Provides the inner SQL for a details tile that lists samples submitted between @SUBDATEFrom and
 * @SUBDATETo that hold a matching analysis, filtered by analysis ownership. The constructor calls
 * PrepareSql once. PrepareSql replaces the <filterString> placeholder with an analysis-code
 * condition built from the input model.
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

namespace Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles
{
    // TopAnalysisDetails
    public class TopAnalysisDetailsTile : BaseDetailsTile<TopAnalysisDetailsInputModel>
    {
        public TopAnalysisDetailsTile(
            IApplicationContext applicationContext,
            IConnectionFactory connectionFactory,
            PageRequest<SampleFilter> request,
            IEnumerable<FieldModel> fields) : base(applicationContext, connectionFactory, request, fields)
        {
            var param = ParamObject;

            PrepareSql(param);
        }

        protected override string InnerSql => this.innerSql;

        /// <summary>
        /// Not readonly because PrepareSql overwrites it. If the placeholder is left unreplaced,
        /// the text is not valid SQL.
        /// </summary>
        private string innerSql = $@"
SELECT DISTINCT
  s.SAMPNO AS SampleId,
  s.LOGBATCH AS LogBatch,
  s.LOCCODE AS LocationCode,
  s.COLDATE AS Collected,
  s.SUBDATE AS Submitted,
  s.MODDATE AS Modified,
  s.LOGUSER AS LoginUser,
  s.SAMPCOL AS SampleCollector,
  s.CURRENT_STATE AS Status, s.SAMPNO
FROM ANALYSIS a
  JOIN (SELECT * FROM SAMPLE WHERE SUBDATE BETWEEN @SUBDATEFrom AND @SUBDATETo) s ON s.SAMPNO = a.SAMPNO
  JOIN ANL_LIST l ON a.ACODE = l.ACODE
  WHERE
    s.SUBDATE >= @SUBDATEFrom AND s.SUBDATE <= @SUBDATETo
    AND <filterString>
    AND (
        -- if a sample contains at least one analysis and ANALYSIS_OWNERSHIP_ACTIVE = disabled then we should include the sample into the result.
{OwnershipsQGen.GetAnlOwnSql("a", "@UserId")}
    )
";

        private void PrepareSql(TopAnalysisDetailsInputModel param)
        {
            if (string.IsNullOrEmpty(param.ACode))
            {
                if (param.Analyses == null || param.Analyses.Length == 0)
                {
                    innerSql = innerSql.Replace("<filterString>", "1 = 2");
                    return;
                }

                innerSql = innerSql.Replace("<filterString>", "a.ACODE IN @Analyses");
                return;
            }

            innerSql = innerSql.Replace("<filterString>", QueryUtils.Like<TopAnalysisDetailsInputModel>(param, p => p.ACode, "a.ACODE", IsOracle));
        }
    }
}
