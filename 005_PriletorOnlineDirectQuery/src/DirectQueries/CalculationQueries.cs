/*
 * Reads calculation definitions with their input parameters and joins them to either one sample's
 * analyses and results or to the analysis list, returning both shapes as AnalysisCalculationModel
 * rows. Each public method wraps the fixed SQL strings as derived tables in a QBuilder query, adds
 * a filter whose values go into DynamicParameters, and runs it on a new connection from the
 * factory. The two joined SQL strings give the same column names, so the same model maps both.
 */
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models.CalculationModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    public class CalculationQueries : ICalculationQueries
    {
        private readonly IApplicationContext _applicationContext;
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// RIGHT JOIN keeps every CALCDEFS row, so calculations without any CALCPARAMS still appear
        /// with a null InVar.
        /// </summary>
        private readonly string getCalculationsFormulas = @"
SELECT
  cd.ACODE AS AnalysisCode,
  cp.INVAR AS InVar,
  cp.INVAR_INDEX AS InVarIndex,
  cd.CFUNCT AS CalcFunction,
  cd.KEYTEST AS KeyTest,
  cd.NNOPTION AS NonNumOption,
  cd.CALCMDL AS CalcMdl
FROM CALCPARAMS cp
  RIGHT JOIN CALCDEFS cd ON cp.ACODE = cd.ACODE
";

        /// <summary>
        /// ReCalc is 1 only when the RECALC option in SYSMGR is -1. The XLPARAMS subqueries are
        /// grouped to remove duplicate parameter rows. xlExtra adds, for the same calculation, the
        /// parameters of type 0. Analytes join only for codes starting with '$'. A result counts
        /// only for replicate 0 and the MEAN_AVG part, and IsResult tells rows that have one from
        /// rows that don't.
        /// </summary>
        private readonly string getSampleResults = @"
SELECT
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'RECALC') = -1 THEN 1 ELSE 0 END AS ReCalc,
  xl.XlCalcCode,
  xlHead.XLCALCDESC AS XlCalcDesc,
  xlHead.XLSNAME AS XlWbName,
  xlHead.WSNAME AS XlWsName,
  xlExtra.XlACode AS ExtraXlACode,
  xlExtra.XlParamType AS ExtraXlParamType,
  xl.XlACode,
  xl.XlParamType,
  s.SAMPNO AS SampleId,
  a.ACODE AS SampleAnalysisCode,
  a.ASTATUS AS SampleAnalysisStatus,
  COALESCE(r.ANALYTE,an.ANLNAME) AS Analyte,
  CASE WHEN r.SAMPNO IS NULL THEN 0 ELSE 1 END AS IsResult,
  r.RESULT AS Result
FROM SAMPLE s
  LEFT JOIN ANALYSIS a ON a.SAMPNO = s.SAMPNO
  LEFT JOIN (SELECT xl.XLCALCCODE AS XlCalcCode,xl.ACODE As XlACode,xl.PARAMTYPE AS XlParamType FROM XLPARAMS xl GROUP BY xl.XLCALCCODE, xl.ACODE, xl.PARAMTYPE) xl ON xl.XlACode = a.ACODE
  LEFT JOIN XLCALCHEAD xlHead ON xl.XlCalcCode = xlHead.XLCALCCODE
  LEFT JOIN (SELECT xl.XLCALCCODE AS XlCalcCode,xl.ACODE As XlACode,xl.PARAMTYPE AS XlParamType FROM XLPARAMS xl GROUP BY xl.XLCALCCODE, xl.ACODE, xl.PARAMTYPE) xlExtra ON xlExtra.XlCalcCode = xlHead.XLCALCCODE AND xlExtra.XlParamType = 0
  LEFT JOIN ANALYTES an ON a.ACODE LIKE '$%' AND a.ACODE = an.ACODE
  LEFT JOIN RESULT r ON r.SAMPNO = s.SAMPNO AND r.ACODE = a.ACODE AND (an.ANLNAME = r.ANALYTE OR an.ANLNAME IS NULL) AND r.REPLNUM = 0 AND r.RESULTPART = 'MEAN_AVG'
";

        /// <summary>
        /// Has the same columns as getSampleResults, with NULL or 0 in the sample-specific columns,
        /// so rows from either query fit the model.
        /// </summary>
        private readonly string getXlParams = @"
SELECT
  CASE WHEN (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'RECALC') = -1 THEN 1 ELSE 0 END AS ReCalc,
  xl.XlCalcCode,
  xlHead.XLCALCDESC AS XlCalcDesc,
  xlHead.XLSNAME AS XlWbName,
  xlHead.WSNAME AS XlWsName,
  xlExtra.XlACode AS ExtraXlACode,
  xlExtra.XlParamType AS ExtraXlParamType,
  xl.XlACode,
  xl.XlParamType,
  NULL AS SampleId,
  al.ACODE AS SampleAnalysisCode,
  NULL AS SampleAnalysisStatus,
  an.ANLNAME AS Analyte,
  0 AS IsResult,
  NULL AS Result
FROM
  ANL_LIST al
  LEFT JOIN (SELECT xl.XLCALCCODE AS XlCalcCode,xl.ACODE As XlACode,xl.PARAMTYPE AS XlParamType FROM XLPARAMS xl GROUP BY xl.XLCALCCODE, xl.ACODE, xl.PARAMTYPE) xl ON xl.XlACode = al.ACODE
  LEFT JOIN XLCALCHEAD xlHead ON xl.XlCalcCode = xlHead.XLCALCCODE
  LEFT JOIN (SELECT xl.XLCALCCODE AS XlCalcCode,xl.ACODE As XlACode,xl.PARAMTYPE AS XlParamType FROM XLPARAMS xl GROUP BY xl.XLCALCCODE, xl.ACODE, xl.PARAMTYPE) xlExtra ON xlExtra.XlCalcCode = xlHead.XLCALCCODE AND xlExtra.XlParamType = 0
  LEFT JOIN ANALYTES an ON an.ACODE LIKE '$%' AND al.ACODE = an.ACODE
";

        public CalculationQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }


        public async Task<IEnumerable<AnalysisCalculationModel>> GetCalculationsBySampleAsync(string sampleId)
        {
            var parameters = new DynamicParameters();
            // ConnectionInfo.IsOracle lets the builder write SQL for Oracle or for SQL Server.
            var query = new QBuilder(parameters, _applicationContext.ConnectionInfo.IsOracle);

            query.AddSource($"({getCalculationsFormulas})", "calc");
            // The inner join keeps only calculations whose analysis code is present on the
            // sample's analyses.
            var results = query.AddSource(QJoin.Inner, $"({getSampleResults})", "sam",
                "calc.AnalysisCode = sam.SampleAnalysisCode");

            query.GetFilter().AddEqual(results.GetField("SampleId"), sampleId);

            query.AddSelect("calc.*, sam.*");

            var sql = query.ToString();
            // The query is awaited inside the using block, so the connection stays open until
            // Dapper has read all rows.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                return await connection.QueryAsync<AnalysisCalculationModel>(sql, parameters);
            }
        }

        public async Task<IEnumerable<AnalysisCalculationModel>> GetCalculationsByAnalysisCodesAsync(string[] analysisCodes)
        {
            // A null or empty array returns an empty result without running any query.
            if (analysisCodes == null || analysisCodes.Length == 0)
                return Enumerable.Empty<AnalysisCalculationModel>();

            var parameters = new DynamicParameters();
            var query = new QBuilder(parameters, _applicationContext.ConnectionInfo.IsOracle);

            var calc = query.AddSource($"({getCalculationsFormulas})", "calc");
            var xlp = query.AddSource(QJoin.Inner, $"({getXlParams})", "xlp",
                "calc.AnalysisCode = xlp.SampleAnalysisCode");

            // A row is kept when either the calculation code or the analysis-list code is in the
            // given list.
            var where = query.GetFilter().AddFilter(QJumper.Or);
            where.AddIn(calc.GetField("AnalysisCode"), analysisCodes);
            where.AddIn(xlp.GetField("SampleAnalysisCode"), analysisCodes);

            query.AddSelect("calc.*, xlp.*");

            var sql = query.ToString();
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                return await connection.QueryAsync<AnalysisCalculationModel>(sql, parameters);
            }
        }
    }
}
