/*
 * Reads and writes result specification limits (lower and upper specification, lower and upper
 * warning, target) stored in RESULTSPECS, and gathers per-analysis metadata such as MDL, PQL,
 * unit, method and free-input flags. Each query method opens its own connection from the factory
 * and fills a Dapper DynamicParameters set. It passes the SQL through QueryUtils.ConvertToOracle
 * when the provider is Oracle, then maps the rows to models or to case-insensitive dictionaries.
 * Overlapping SAMPLE, LOCATION and ANALYSIS specification rows are resolved by ordering OBJECTTYPE
 * descending, so a sample-level value beats a location-level one, which beats an analysis-level
 * one. Several SQL texts are templates whose literal markers are replaced by string substitution
 * before execution, so that text must stay in step with the code that replaces it.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Holds no state besides its three injected services and its fixed SQL texts, so calls are
    /// independent; each query method opens and disposes its own connection.
    /// </summary>
    public class ResultSpecificationQueries : IResultSpecificationQueries
    {
        /// <summary>
        /// Supplies a fresh connection for every query method, built from the current application
        /// context's connection info.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;
        private readonly IAnalysisQueries _analysisQueries;

        public ResultSpecificationQueries(
            IConnectionFactory connectionFactory,
            IApplicationContext applicationContext,
            IAnalysisQueries analysisQueries)
        {
            _connectionFactory = connectionFactory;
            _applicationContext = applicationContext;
            _analysisQueries = analysisQueries;
        }

        /// <summary>
        /// Builds the text of up to five RESULTSPECS inserts for one sample, analyte and analysis
        /// code, one per non-null limit in the model, separated by ';'. Nothing is executed here.
        /// dynamicParameters is handed to every QueryUtils.Insert call, so the caller runs the
        /// returned text with that same parameter set. Example: only LowerSpecification and Target
        /// set gives two inserts, "LSPEC" then "TARGET", joined by one ';'.
        /// </summary>
        public static string GenerateSampleTypeResultSpecsQuery(string sampleId, string analysisCode, string analyte, ResultSpecificationModel model, DynamicParameters dynamicParameters, IApplicationContext applicationContext)
        {
            // Returns a new dictionary on every call, so each spec row starts from the six shared
            // columns without keys left over from the previous spec name. Reusing one dictionary
            // would make the second Add of NumValue1 throw on the duplicate key.
            IDictionary<string, object> GetCommonFields() =>
                new Dictionary<string, object>
                {
                    { ResultSpecsFields.AnalysisCode.GetTitle(), analysisCode },
                    { ResultSpecsFields.ObjectType.GetTitle(), "SAMPLE" },
                    { ResultSpecsFields.ObjectId.GetTitle(), sampleId },
                    { ResultSpecsFields.AnalyteName.GetTitle(), analyte },
                    { ResultSpecsFields.Hsec.GetTitle(), applicationContext.Hsec },
                    { ResultSpecsFields.ResultPart.GetTitle(), "INDVALUE" },
                };

            // Each non-null limit appends its insert plus a trailing ';'. The final ';' is removed
            // at the end.
            var result = string.Empty;
            var parameters = GetCommonFields();
            // The value and spec name are added even when the value is null. The null check below
            // only decides whether the insert is appended.
            parameters.Add(ResultSpecsFields.NumValue1.GetTitle(), model.LowerSpecification);
            parameters.Add(ResultSpecsFields.SpecName.GetTitle(), "LSPEC");
            if (model.LowerSpecification != null)
            {
                result += $"{QueryUtils.Insert("RESULTSPECS", parameters, dynamicParameters, applicationContext.ConnectionInfo.IsOracle)};";
            }
            parameters = GetCommonFields();
            parameters.Add(ResultSpecsFields.NumValue1.GetTitle(), model.LowerWarning);
            parameters.Add(ResultSpecsFields.SpecName.GetTitle(), "LWARN");
            if (model.LowerWarning != null)
            {
                result += $"{QueryUtils.Insert("RESULTSPECS", parameters, dynamicParameters, applicationContext.ConnectionInfo.IsOracle)};";
            }
            parameters = GetCommonFields();
            // TARGET is stored in the text column, while the four numeric limits go to NumValue1.
            parameters.Add(ResultSpecsFields.TextValue.GetTitle(), model.Target);
            parameters.Add(ResultSpecsFields.SpecName.GetTitle(), "TARGET");
            if (model.Target != null)
            {
                result += $"{QueryUtils.Insert("RESULTSPECS", parameters, dynamicParameters, applicationContext.ConnectionInfo.IsOracle)};";
            }
            parameters = GetCommonFields();
            parameters.Add(ResultSpecsFields.NumValue1.GetTitle(), model.UpperWarning);
            parameters.Add(ResultSpecsFields.SpecName.GetTitle(), "UWARN");
            if (model.UpperWarning != null)
            {
                result += $"{QueryUtils.Insert("RESULTSPECS", parameters, dynamicParameters, applicationContext.ConnectionInfo.IsOracle)};";
            }
            parameters = GetCommonFields();
            parameters.Add(ResultSpecsFields.NumValue1.GetTitle(), model.UpperSpecification);
            parameters.Add(ResultSpecsFields.SpecName.GetTitle(), "USPEC");
            if (model.UpperSpecification != null)
            {
                result += $"{QueryUtils.Insert("RESULTSPECS", parameters, dynamicParameters, applicationContext.ConnectionInfo.IsOracle)};";
            }
            // With every limit null, the result is the empty string. Otherwise the last ';' is cut
            // so statements are separated but not terminated.
            return !string.IsNullOrEmpty(result) ? result.Remove(result.Length - 1, 1) : result;
        }

        /// <summary>
        /// Chooses the SQL dialect for all instance methods. The static generator above reads
        /// ConnectionInfo.IsOracle instead.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

        #region GetResultSpecification

        /// <summary>
        /// Returns one row of the five limits for a sample, analyte and analysis code. The inner
        /// query picks, per spec name, the first value ordered by OBJECTTYPE descending, so SAMPLE
        /// beats LOCATION and LOCATION beats ANALYSIS. Each inner row fills only the column for its
        /// own spec name. MAX then collapses the rows into one, and NULLIF turns empty strings into
        /// NULL. Location and analysis rows take part only when the SYSMGR option SAMP_SPEC_SOURCE
        /// is absent or not SAMP_SPEC_TABLE_ONLY, or when the sample has no ANALYSIS row for the
        /// code.
        /// </summary>
        private readonly string sqlSampleSpecification =
@"
SELECT
  NULLIF(RS.LowerSpecification, '') AS LowerSpecification,
  NULLIF(RS.LowerWarning, '') AS LowerWarning,
  NULLIF(RS.UpperSpecification, '') AS UpperSpecification,
  NULLIF(RS.UpperWarning, '') AS UpperWarning,
  NULLIF(RS.Target, '') AS Target
FROM
  (
    SELECT DISTINCT
      RS.ANALYTENAME,
      RS.ANALYSISCODE,
      MAX(RS.LowerSpecification) AS LowerSpecification,
      MAX(RS.LowerWarning) AS LowerWarning,
      MAX(RS.UpperSpecification) AS UpperSpecification,
      MAX(RS.UpperWarning) AS UpperWarning,
      MAX(RS.Target) AS Target
    FROM
      (
        SELECT DISTINCT
          RS.ANALYTENAME,
          RS.ANALYSISCODE,
          RS.SPECNAME,
          CASE WHEN RS.SPECNAME = 'LSPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerSpecification,
          CASE WHEN RS.SPECNAME = 'LWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerWarning,
          CASE WHEN RS.SPECNAME = 'USPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperSpecification,
          CASE WHEN RS.SPECNAME = 'UWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperWarning,
          CASE WHEN RS.SPECNAME = 'TARGET' THEN FIRST_VALUE(RS.TEXTVALUE) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS Target
        FROM RESULTSPECS RS
        WHERE
          RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = @sampleId OR
          (COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' OR NOT EXISTS (SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampleId AND ACODE = @analysisCode)) AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = @locationCode OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
      ) RS
    WHERE RS.ANALYTENAME = @analyte AND RS.ANALYSISCODE = @analysisCode
    GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
  ) RS
";
        private readonly string sqlSpecification =
        @"
SELECT
  RS.LowerSpecification,
  RS.LowerWarning,
  RS.UpperSpecification,
  RS.UpperWarning,
  RS.Target
FROM
  (
    SELECT DISTINCT
      RS.ANALYTENAME,
      RS.ANALYSISCODE,
      MAX(RS.LowerSpecification) AS LowerSpecification,
      MAX(RS.LowerWarning) AS LowerWarning,
      MAX(RS.UpperSpecification) AS UpperSpecification,
      MAX(RS.UpperWarning) AS UpperWarning,
      MAX(RS.Target) AS Target
    FROM
      (
        SELECT DISTINCT
          RS.ANALYTENAME,
          RS.ANALYSISCODE,
          RS.SPECNAME,
          CASE WHEN RS.SPECNAME = 'LSPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerSpecification,
          CASE WHEN RS.SPECNAME = 'LWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerWarning,
          CASE WHEN RS.SPECNAME = 'USPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperSpecification,
          CASE WHEN RS.SPECNAME = 'UWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperWarning,
          CASE WHEN RS.SPECNAME = 'TARGET' THEN FIRST_VALUE(RS.TEXTVALUE) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS Target
        FROM RESULTSPECS RS
        WHERE
          RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = @locationCode
          OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS'
      ) RS
    WHERE RS.ANALYTENAME = @analyte AND RS.ANALYSISCODE = @analysisCode
    GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
  ) RS
";
        /// <summary>
        /// Returns null when no specification row matches, because the GROUP BY then yields no rows
        /// and FirstOrDefault gives the default.
        /// </summary>
        public async Task<ResultSpecificationModel> GetResultSpecificationAsync(string locationCode, string analysisCode, string analyte)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                parameters.Add("locationCode", locationCode);
                parameters.Add("analysisCode", analysisCode);
                parameters.Add("analyte", analyte);

                // The query text is kept in its non-Oracle form and converted only when the
                // provider is Oracle.
                string sql = IsOracle ? QueryUtils.ConvertToOracle(sqlSpecification) : sqlSpecification;
                var result = (await connection.QueryAsync<ResultSpecificationModel>(sql, parameters)).FirstOrDefault();

                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// Sample-aware overload. sampleId feeds both the SAMPLE-level match and the
        /// SAMP_SPEC_TABLE_ONLY check against the ANALYSIS table.
        /// </summary>
        public async Task<ResultSpecificationModel> GetResultSpecificationAsync(string sampleId, string locationCode, string analysisCode, string analyte)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                parameters.Add("sampleId", sampleId);
                parameters.Add("locationCode", locationCode);
                parameters.Add("analysisCode", analysisCode);
                parameters.Add("analyte", analyte);

                // Uses the sample query, so a limit stored on the sample overrides location or
                // analysis defaults for the same spec name.
                string sql = IsOracle ? QueryUtils.ConvertToOracle(sqlSampleSpecification) : sqlSampleSpecification;
                var result = (await connection.QueryAsync<ResultSpecificationModel>(sql, parameters)).FirstOrDefault();

                connection.Close();
                return result;
            }
        }

        #endregion GetResultSpecification

        #region GetAnalysesSpecifications

        /// <summary>
        /// Rebuilt on every read because the row-limit syntax depends on IsOracle. Non-Oracle gets
        /// TOP(1) and Oracle gets a ROWNUM = 1 filter.
        /// </summary>
        private string analysesSpecificationsSingleRequest
        {
            get
            {
                // For each ANL_LIST row whose code and name are in the given lists, Mdl, Pql, Unit
                // and MethodReference are each taken as one row from a UNION. One side is the
                // sample's replicate-0 RESULT row; the other is the analyte default, with an empty
                // analyte value falling back to the analysis value. The free-input CASE
                // expressions stop at the first match. Example: a code starting with '$' gives 1
                // whatever its type, and a code starting with '#' gives 0.
                return $@"SELECT 
      m.AnalysisCode,
      m.AnalysisName,
      m.Mdl,
      m.Pql,
      m.Unit,
      m.MethodReference,
      m.FreeInputResult,
      m.FreeInputSecondaryResult,
      m.FreeInputQualifier,
      m.SpecialInformationForm
      --RS.*
    FROM 
    (
        SELECT a.ACODE AS AnalysisCode, a.ANAME AS AnalysisName,
        (SELECT {(IsOracle ? string.Empty : "TOP(1)")} Mdl
            FROM 
            (
                SELECT MDL AS Mdl FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = a.ACODE AND ANALYTE = a.ANAME AND REPLNUM = 0
                UNION
                SELECT COALESCE(NULLIF(ANLMDL, ''), AMDL) FROM ANALYTES analytes JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE WHERE anllst.ACODE = a.ACODE AND ANLNAME = a.ANAME
            ) t
            {(IsOracle ? "WHERE ROWNUM = 1" : string.Empty)}
        ) Mdl,
        (SELECT {(IsOracle ? string.Empty : "TOP(1)")} Pql
            FROM 
            (
                SELECT PQL AS Pql FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = a.ACODE AND ANALYTE = a.ANAME AND REPLNUM = 0
                UNION
                SELECT ANLPQL FROM ANALYTES analytes JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE WHERE anllst.ACODE = a.ACODE AND ANLNAME = a.ANAME
            ) t
            {(IsOracle ? "WHERE ROWNUM = 1" : string.Empty)}
        ) Pql,
        (SELECT {(IsOracle ? string.Empty : "TOP(1)")} Unit
            FROM 
            (
                SELECT RLTUNIT AS Unit FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = a.ACODE AND ANALYTE = a.ANAME AND REPLNUM = 0
                UNION
                SELECT COALESCE(NULLIF(ANLUNIT, ''), AUNIT) FROM ANALYTES analytes JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE WHERE anllst.ACODE = a.ACODE AND ANLNAME = a.ANAME
            ) t
            {(IsOracle ? "WHERE ROWNUM = 1" : string.Empty)}
        ) Unit,
        (SELECT {(IsOracle ? string.Empty : "TOP(1)")} MethodReference
            FROM 
            (
                SELECT AREF AS MethodReference FROM RESULT WHERE SAMPNO = @sampleId AND ACODE = a.ACODE AND ANALYTE = a.ANAME AND REPLNUM = 0
                UNION
                SELECT COALESCE(NULLIF(analytes.AREF, ''), anllst.AREF) FROM ANALYTES analytes JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE WHERE anllst.ACODE = a.ACODE AND ANLNAME = a.ANAME
            ) t
            {(IsOracle ? "WHERE ROWNUM = 1" : string.Empty)}
        ) MethodReference,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.RLT_TYPE, '') IS NULL OR a.RLT_TYPE LIKE 'PICKLIST-INC%' OR a.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputResult,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.RLT2_TYPE, '') IS NULL OR a.RLT2_TYPE LIKE 'PICKLIST-INC%' OR a.RLT2_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputSecondaryResult,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.QUAL_TYPE, '') IS NULL OR a.QUAL_TYPE LIKE 'PICKLIST-INC%' OR a.QUAL_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputQualifier,
        a.SIFORM AS SpecialInformationForm
        FROM ANL_LIST a            
        WHERE a.ACODE IN @analysesIds AND a.ANAME IN @analytes
    ) m
    --LEFT JOIN
    --(  @sampleDynamicSpecSql
    --        WHERE
    --          RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = @sampleId OR
    --          (COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' OR NOT EXISTS (SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampleId AND ACODE = RS.ANALYSISCODE)) AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = @location OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
    --      ) RS
    --    GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
    --) RS) RS ON RS.ANALYSISCODE = m.AnalysisCode AND RS.ANALYTENAME = m.AnalysisName
";
            }
        }

        /// <summary>
        /// Returns an empty list without opening a connection when no analyses are given. Otherwise
        /// it yields one case-insensitive dictionary per matching ANL_LIST row.
        /// </summary>
        public async Task<IEnumerable<Dictionary<string, object>>> GetAnalysesSpecificationsSingleAsync(string sampleId, string location, IEnumerable<AnalysisBaseModel> analyses)
        {
            if (!analyses.Any())
            {
                return new List<Dictionary<string, object>>();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                // Dapper expands these sequences into IN lists. Codes and names are filtered
                // independently, so a row matches when its code is anywhere in the code list and
                // its name is anywhere in the name list, not only as a given pair.
                parameters.Add("analysesIds", analyses.Select(x => x.AnalysisCode));
                parameters.Add("analytes", analyses.Select(x => x.AnalysisName));
                parameters.Add("sampleId", sampleId);
                parameters.Add("location", location);
                var sql = analysesSpecificationsSingleRequest;

                string query = IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;
                // Each dynamic row is copied into a dictionary with a case-insensitive comparer,
                // so callers can read columns regardless of the case the provider returns.
                return (await connection.QueryAsync(query, parameters))?
                                               .Cast<IDictionary<string, object>>()
                                               .Select(x => new Dictionary<string, object>(x, StringComparer.InvariantCultureIgnoreCase));
            }
        }

        private string analysesSpecificationsFullRequest
        {
            get
            {
                // @sampleDynamicSpecSql is replaced by a fragment from IAnalysisQueries. The
                // WHERE, GROUP BY and closing parentheses after it complete that fragment, so the
                // fragment and this text must keep matching structure. Because OUTER APPLY keeps
                // outer rows with no match, a sample with no matching analysis still returns one
                // row with null analysis columns.
                return $@"
SELECT s.SAMPNO AS SampleId, t.*
FROM SAMPLE s
OUTER APPLY(
    SELECT 
      m.*,
      RS.*
    FROM 
    (
        SELECT a.ACODE AS AnalysisCode,
        a.ANAME AS AnalysisName,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.RLT_TYPE, '') IS NULL OR a.RLT_TYPE LIKE 'PICKLIST-INC%' OR a.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputResult,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.RLT2_TYPE, '') IS NULL OR a.RLT2_TYPE LIKE 'PICKLIST-INC%' OR a.RLT2_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputSecondaryResult,
        CASE
            WHEN a.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
            WHEN a.ACODE LIKE '$%' OR a.ACODE LIKE '@%' OR a.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
            WHEN NULLIF(a.QUAL_TYPE, '') IS NULL OR a.QUAL_TYPE LIKE 'PICKLIST-INC%' OR a.QUAL_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
            ELSE 0 -- single analysis, not allow free input
        END AS FreeInputQualifier,
        a.SIFORM AS SpecialInformationForm,
        d.*
        FROM ANL_LIST a
        OUTER APPLY
        (
            SELECT {(IsOracle ? string.Empty : "TOP(1)")} Mdl, Pql, Unit, MethodReference
            FROM 
            (
                SELECT MDL AS Mdl, PQL AS Pql, RLTUNIT AS Unit, AREF AS MethodReference FROM RESULT WHERE SAMPNO = s.SAMPNO AND ACODE = a.ACODE AND ANALYTE = a.ANAME AND REPLNUM = 0
                UNION
                SELECT COALESCE(NULLIF(ANLMDL,''), AMDL), ANLPQL, COALESCE(NULLIF(ANLUNIT,''), AUNIT), COALESCE(NULLIF(analytes.AREF,''), anllst.AREF) FROM ANALYTES analytes JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE WHERE anllst.ACODE = a.ACODE AND ANLNAME = a.ANAME
            ) t
            {(IsOracle ? "WHERE ROWNUM = 1" : string.Empty)}
        ) d
        WHERE a.ACODE IN @analysesIds AND a.ANAME IN @analytes
    ) m
    OUTER APPLY
         ( 
         @sampleDynamicSpecSql
            WHERE
              (RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = s.SAMPNO OR
              (COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' OR NOT EXISTS (SELECT 1 FROM ANALYSIS WHERE SAMPNO = s.SAMPNO AND ACODE = RS.ANALYSISCODE)) AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = s.LOCCODE OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
              ) AND RS.ANALYSISCODE = m.AnalysisCode AND RS.ANALYTENAME = m.AnalysisName
          ) RS
        GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
    ) RS) RS
) t
WHERE s.SAMPNO IN @sampleIds";
            }
        }

        /// <summary>
        /// Returns an empty dictionary when either list is empty. Otherwise it returns the rows
        /// grouped by sample number, each row a case-insensitive dictionary of analysis metadata
        /// and resolved limits.
        /// </summary>
        public async Task<Dictionary<string, List<Dictionary<string, object>>>> GetAnalysesSpecificationsFullAsync(IEnumerable<string> sampleIds, IEnumerable<AnalysisBaseModel> analyses)
        {
            if (!analyses.Any() || !sampleIds.Any())
            {
                return new Dictionary<string, List<Dictionary<string, object>>>();
            }

            // The specification list is loaded first because the SQL fragment below is generated
            // from it.
            var specs = await _analysisQueries.GetSpecTask();
            // Produces the text that replaces @sampleDynamicSpecSql in the template.
            var sqlSpec = _analysisQueries.SqlSampleDynamicSpecificationResult(specs, false);
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();
                var parameters = new DynamicParameters();
                parameters.Add("sampleIds", sampleIds);
                // The Replace targets must match the template text exactly. If the template
                // wording changes, the substitution silently does nothing and the literal IN @name
                // stays in the SQL. SplitInExpression registers its values in the same parameter
                // set that is passed to the query.
                var sql = analysesSpecificationsFullRequest.Replace(
                    "a.ACODE IN @analysesIds",
                    QueryUtils.SplitInExpression("a.ACODE", "analysesIds", analyses.Select(x => x.AnalysisCode), parameters, IsOracle))
                    .Replace(
                    "a.ANAME IN @analytes",
                    QueryUtils.SplitInExpression("a.ANAME", "analytes", analyses.Select(x => x.AnalysisName), parameters, IsOracle))
                    .Replace("@sampleDynamicSpecSql", sqlSpec);

                string query = IsOracle ? QueryUtils.ConvertToOracle(sql) : sql;
                // Rows are grouped by the SampleId column, read through the case-insensitive
                // dictionary, and the key is converted to a string for the result map.
                return (await connection.QueryAsync(query, parameters))?
                                               .Cast<IDictionary<string, object>>()
                                               .Select(x => new Dictionary<string, object>(x, StringComparer.InvariantCultureIgnoreCase))
                                               .GroupBy(x => x["SampleId"])
                                               .ToDictionary(x => x.Key.ToString(), x => x.ToList());
            }
        }

        #endregion GetAnalysesSpecifications

        #region GetSpecifications

        /// <summary>
        /// Adds a SampleId property to the extended specification model.
        /// </summary>
        private class ResultSpecificationIntermediateExtendedModel : ResultSpecificationModelExtended
        {
            public string SampleId { get; set; }
        }

        /// <summary>
        /// Unions three row sources into one result shape of 31 positional columns, so every branch
        /// must keep the same column order and count. The first branch holds stored results, with
        /// empty MDL, PQL, unit and method filled from the analyte. The second holds narrative
        /// results from NTRLTS as NTRESULT text. The third holds placeholder rows for analytes of
        /// scheduled analyses that have no replicate-0 MEAN_AVG result.
        /// </summary>
        private string ResultsWithAnalytesQuery
        {
            get
            {
                // In the third branch, a '$' code needs a result for that exact analyte, while any
                // other code is covered by any result for the code and sample. Example: '$MET'
                // with a Cu result but no Zn result yields a placeholder only for Zn.
                return
@"
SELECT r0.SAMPNO, r0.ACODE, r0.ANALYTE, r0.RESULT, r0.RESULT2, r0.QUALIFY, NULL AS NTRESULT, COALESCE(NULLIF(r0.MDL,''), ant0.ANLMDL) AS MDL, r0.VIOLTYPE, r0.VIOLVALUE, r0.VIOLDATE, r0.VIOLUSER, r0.RLTNUM, r0.RMODDATE, r0.RMODUSER, r0.DILFACTOR, r0.RAWRESULT, r0.STARTDATE, r0.ENDDATE, r0.ANALYST, COALESCE(NULLIF(r0.PQL,''), ant0.ANLPQL) AS PQL, r0.RAWMDL, r0.RAWPQL, COALESCE(NULLIF(r0.RLTUNIT,''), ant0.ANLUNIT) AS RLTUNIT, r0.RLTSOURCE AS RLTSOURCE, r0.REPLNUM, r0.RESULTPART, r0.hSec, r0.RESULTCHECKSUM, r0.CHECKSUMVERSION, COALESCE(NULLIF(r0.AREF,''), ant0.AREF) AS AREF
FROM
    RESULT r0
    LEFT JOIN ANALYTES ant0 ON r0.ANALYTE = ant0.ANLNAME and r0.ACODE = ant0.ACODE
UNION
SELECT SAMPNO, ACODE, NULL, NULL, NULL, NULL, CONVERT(VARCHAR(2000), NTRESULT), NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, hSec, RESULTCHECKSUM, CHECKSUMVERSION, AREF FROM NTRLTS
UNION
SELECT a0.SAMPNO, a0.ACODE, ant1.ANLNAME, NULL, NULL, NULL, NULL, ant1.ANLMDL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, ant1.ANLPQL, NULL, NULL, ant1.ANLUNIT, NULL, NULL, NULL, NULL, NULL, NULL, NULL
FROM
    ANALYSIS a0
    JOIN ANALYTES ant1 ON a0.ACODE = ant1.ACODE
    LEFT JOIN RESULT r1 ON ant1.ACODE = r1.ACODE AND (ant1.ANLNAME = r1.ANALYTE OR ant1.ACODE NOT LIKE '$%') AND a0.SAMPNO = r1.SAMPNO AND REPLNUM = 0 AND RESULTPART = 'MEAN_AVG'
WHERE
    r1.SAMPNO IS NULL
";
            }
        }

        /// <summary>
        /// Wraps the generated key rows in a derived table and enriches them with location, SI form
        /// and analyte or analysis defaults. FromSpec is 1 only when the analyte exists in
        /// ANALYTES. Analyte falls back to the ANL_LIST name, then to the analysis code, when the
        /// key's analyte is empty. The ANALYTES join still uses the key's raw analyte.
        /// </summary>
        private string specificationsByResultsKeys
        {
            get
            {
                // [ResultsKeysUnionPlaceHolder] is replaced by GenerateBaseSpecificationQuery. The
                // outer parentheses let the whole text be added as a source.
                return @"(
SELECT
    tResultsKeys.FromUser,
    CASE WHEN AN.ACODE IS NULL THEN 0 ELSE 1 END AS FromSpec,
    tResultsKeys.SampleId,
    tResultsKeys.AnalysisCode,
    COALESCE(NULLIF(tResultsKeys.Analyte,''),AL.ANAME,tResultsKeys.AnalysisCode) AS Analyte,
    tResultsKeys.ResultPart,
    tResultsKeys.ReplNum,
    S.LOCCODE AS LocationCode,
    AL.SIFORM AS SIForm,
    COALESCE(NULLIF(AN.ANLMDL, ''), AL.AMDL) AS Mdl,
    COALESCE(NULLIF(AN.ANLUNIT, ''), AL.AUNIT) AS Unit,
    COALESCE(NULLIF(AN.AREF, ''), AL.AREF) AS Method,
    NULLIF(AN.ANLPQL,'') AS Pql
FROM
(
[ResultsKeysUnionPlaceHolder]
) tResultsKeys
LEFT JOIN ANL_LIST AL ON tResultsKeys.AnalysisCode = AL.ACODE
LEFT JOIN ANALYTES AN ON tResultsKeys.AnalysisCode = AN.ACODE AND tResultsKeys.Analyte = AN.ANLNAME
LEFT JOIN SAMPLE S ON tResultsKeys.SampleId = S.SAMPNO
)";
            }
        }

        /// <summary>
        /// Returns an empty array without a connection when no keys are given. Otherwise it returns
        /// one row per distinct key, with every limit resolved and mapped to TSpec.
        /// </summary>
        public async Task<IEnumerable<TSpec>> GetSpecificationsAsync<TSpec>(IEnumerable<ResultKeyModel> resultsKeys)
            where TSpec : TotalSpecModel
        {
            // GenerateBaseSpecificationQuery is only reached with at least one key, which it needs
            // to produce any union lines.
            if (!resultsKeys.Any())
            {
                return Array.Empty<TSpec>();
            }

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var parameters = new DynamicParameters();
                // The query builder writes its parameters into the same set later passed to
                // QueryAsync.
                var queryDataset = new QBuilder(parameters, IsOracle);
                queryDataset.UseDistinct();
                // The keys are materialised once with ToArray, because
                // GenerateBaseSpecificationQuery groups and enumerates them.
                queryDataset.AddSource(GenerateBaseSpecificationQuery(parameters, resultsKeys.ToArray(), IsOracle), "t");
                queryDataset.AddSelect("t.*");
                // The left join keeps keys with no spec rows, whose limits then come out null.
                // LOCATION and ANALYSIS rows join only when SAMP_SPEC_SOURCE is absent or not
                // SAMP_SPEC_TABLE_ONLY. Here ANALYSIS rows are not filtered by OBJECTID.
                queryDataset.AddSource(QJoin.Left, "RESULTSPECS", "rs",
                    @"
                    (rs.OBJECTTYPE = 'SAMPLE' AND t.SampleId = rs.OBJECTID OR
                    COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' AND (rs.OBJECTTYPE = 'LOCATION' AND t.LocationCode = rs.OBJECTID OR rs.OBJECTTYPE = 'ANALYSIS')
                    ) AND t.AnalysisCode = rs.ANALYSISCODE AND t.Analyte = rs.ANALYTENAME");
                // The join gives one row per spec row, so each limit is a window value over the
                // key. The CASE in ORDER BY puts rows of the wanted spec name first, then
                // OBJECTTYPE DESC prefers SAMPLE over LOCATION over ANALYSIS. Example: LSPEC 5 on
                // the sample and 3 on the location resolves to 5. Every row of a key gets the same
                // values, and DISTINCT merges them.
                queryDataset.AddSelect("FIRST_VALUE(CASE rs.SPECNAME WHEN 'LSPEC' THEN rs.NUMVALUE1 END) OVER(PARTITION BY t.SampleId, rs.ANALYTENAME, rs.ANALYSISCODE ORDER BY CASE rs.SPECNAME WHEN 'LSPEC' THEN 1 ELSE 0 END DESC, OBJECTTYPE DESC) AS LowerSpecification");
                queryDataset.AddSelect("FIRST_VALUE(CASE rs.SPECNAME WHEN 'LWARN' THEN rs.NUMVALUE1 END) OVER(PARTITION BY t.SampleId, rs.ANALYTENAME, rs.ANALYSISCODE ORDER BY CASE rs.SPECNAME WHEN 'LWARN' THEN 1 ELSE 0 END DESC, OBJECTTYPE DESC) AS LowerWarning");
                queryDataset.AddSelect("FIRST_VALUE(CASE rs.SPECNAME WHEN 'TARGET' THEN rs.TEXTVALUE END) OVER(PARTITION BY t.SampleId, rs.ANALYTENAME, rs.ANALYSISCODE ORDER BY CASE rs.SPECNAME WHEN 'TARGET' THEN 1 ELSE 0 END DESC, OBJECTTYPE DESC) AS Target");
                queryDataset.AddSelect("FIRST_VALUE(CASE rs.SPECNAME WHEN 'UWARN' THEN rs.NUMVALUE1 END) OVER(PARTITION BY t.SampleId, rs.ANALYTENAME, rs.ANALYSISCODE ORDER BY CASE rs.SPECNAME WHEN 'UWARN' THEN 1 ELSE 0 END DESC, OBJECTTYPE DESC) AS UpperWarning");
                queryDataset.AddSelect("FIRST_VALUE(CASE rs.SPECNAME WHEN 'USPEC' THEN rs.NUMVALUE1 END) OVER(PARTITION BY t.SampleId, rs.ANALYTENAME, rs.ANALYSISCODE ORDER BY CASE rs.SPECNAME WHEN 'USPEC' THEN 1 ELSE 0 END DESC, OBJECTTYPE DESC) AS UpperSpecification");
                string sql = queryDataset.ToString();

                // The builder output is converted for Oracle before execution, like the fixed SQL
                // texts.
                return await connection.QueryAsync<TSpec>(IsOracle ? QueryUtils.ConvertToOracle(sql) : sql, parameters);
            }
        }

        #endregion GetSpecifications

        #region GetAnalysisData

        /// <summary>
        /// Lists every analyte of one analysis code, joined to its resolved limits for the sample
        /// and to the sample's own details. The FULL OUTER JOIN keeps analytes without an ANL_LIST
        /// row and analyses without analytes; Code and Name fall back between the two tables. Here
        /// MDL, unit and method use COALESCE without NULLIF, so an empty analyte value is kept
        /// rather than replaced.
        /// </summary>
        private string getMulticomponentAnalysisMetadataRequest
        {
            get
            {
                // The final join ON 1 = 1 attaches the single SAMPLE row for @sampleId to every
                // analyte row, or null columns when the sample does not exist.
                return
$@"
SELECT * FROM
(
  SELECT
    1 AS FromSpecification,
    1.0 AS DilutionFactor,
    0 AS Status,
    anllst.REPALL AS REPALL,
    anllst.ADDCOMPS AS ADDCOMPS,
    anllst.AMDL AS DEFAULTMDL,
    anllst.AUNIT AS DEFAULTUNIT,
    anllst.AREF AS DEFAULTMETHOD,
    COALESCE(anllst.ACODE, analytes.ACODE) AS Code,
    COALESCE(anllst.AName, analytes.AnlName) AS Name,
    analytes.CASNUMB AS CasNumber,
    analytes.ANLNAME AS Analyte,
    COALESCE(ANLMDL, AMDL) AS Mdl,
    ANLPQL AS Pql,
    COALESCE(ANLUNIT, AUNIT) AS Unit,
    COALESCE(analytes.AREF, anllst.AREF) AS Method,
    CASE
      WHEN anllst.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
      WHEN anllst.ACODE LIKE '$%' OR anllst.ACODE LIKE '@%' OR anllst.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
      WHEN NULLIF(anllst.RLT_TYPE, '') IS NULL OR anllst.RLT_TYPE LIKE 'PICKLIST-INC%' OR anllst.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
      ELSE 0 -- single analysis, not allow free input
    END AS FreeInputResult,
    CASE
      WHEN anllst.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
      WHEN anllst.ACODE LIKE '$%' OR anllst.ACODE LIKE '@%' OR anllst.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
      WHEN NULLIF(anllst.RLT2_TYPE, '') IS NULL OR anllst.RLT2_TYPE LIKE 'PICKLIST-INC%' OR anllst.RLT2_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
      ELSE 0 -- single analysis, not allow free input
    END AS FreeInputSecondary,
    CASE
      WHEN anllst.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
      WHEN anllst.ACODE LIKE '$%' OR anllst.ACODE LIKE '@%' OR anllst.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
      WHEN NULLIF(anllst.QUAL_TYPE, '') IS NULL OR anllst.QUAL_TYPE LIKE 'PICKLIST-INC%' OR anllst.QUAL_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
      ELSE 0 -- single analysis, not allow free input
    END AS FreeInputQualifier
  FROM ANALYTES analytes
    FULL OUTER JOIN ANL_LIST anllst ON anllst.ACODE = analytes.ACODE
  WHERE analytes.ACODE = @analysisCode OR anllst.ACODE = @analysisCode
) a
LEFT JOIN
(
  SELECT DISTINCT
    RS.ANALYSISCODE,
    RS.ANALYTENAME,
    MAX(RS.LowerSpecification) AS LowerSpecification,
    MAX(RS.LowerWarning) AS LowerWarning,
    MAX(RS.UpperSpecification) AS UpperSpecification,
    MAX(RS.UpperWarning) AS UpperWarning,
    MAX(RS.Target) AS Target
  FROM
    (
      SELECT DISTINCT
        RS.ANALYTENAME,
        RS.ANALYSISCODE,
        CASE WHEN RS.SPECNAME = 'LSPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerSpecification,
        CASE WHEN RS.SPECNAME = 'LWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS LowerWarning,
        CASE WHEN RS.SPECNAME = 'USPEC' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperSpecification,
        CASE WHEN RS.SPECNAME = 'UWARN' THEN FIRST_VALUE(RS.NUMVALUE1) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS UpperWarning,
        CASE WHEN RS.SPECNAME = 'TARGET' THEN FIRST_VALUE(RS.TEXTVALUE) OVER (PARTITION BY RS.ANALYTENAME, RS.ANALYSISCODE, RS.SPECNAME ORDER BY OBJECTTYPE DESC) END AS Target
      FROM RESULTSPECS RS
          JOIN SAMPLE s ON s.SAMPNO = @sampleId
      WHERE
        RS.OBJECTTYPE = 'SAMPLE' AND RS.OBJECTID = @sampleId OR
        (COALESCE((SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMP_SPEC_SOURCE'), '1') <> 'SAMP_SPEC_TABLE_ONLY' OR NOT EXISTS (SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampleId AND ACODE = RS.ANALYSISCODE)) AND (RS.OBJECTTYPE = 'LOCATION' AND RS.OBJECTID = s.LOCCODE OR RS.OBJECTTYPE = 'ANALYSIS' AND RS.OBJECTID = 'ANALYSIS')
    ) RS
  GROUP BY RS.ANALYTENAME, RS.ANALYSISCODE
) RS ON RS.ANALYSISCODE = a.Code AND RS.ANALYTENAME = a.Analyte
LEFT JOIN
(
  SELECT
    SAMPNO AS SampleId,
    LOGBATCH AS LogBatch,
    LOCCODE AS LocationCode,
    LOCDESCR AS LocationDescription
  FROM SAMPLE
  WHERE SAMPNO = @sampleId
) s ON 1 = 1
";
            }
        }

        /// <summary>
        /// The rows are mapped to AnalysisWithResultsModel and handed to
        /// AnalysisConverter.ToAnalysisModel. The first model it yields is returned, or null if
        /// there is none.
        /// </summary>
        public async Task<AnalysisModel> GetMulticomponentAnalysisDataAsync(string sampleId, string analysisCode)
        {
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                connection.Open();

                var sql = getMulticomponentAnalysisMetadataRequest;
                // Property names of the anonymous object become the @sampleId and @analysisCode
                // parameter names.
                var queryParams = new { sampleId, analysisCode };
                var result = await connection.QueryAsync<AnalysisWithResultsModel>(IsOracle ? QueryUtils.ConvertToOracle(sql) : sql, queryParams);
                return AnalysisConverter.ToAnalysisModel(result.ToList()).FirstOrDefault();
            }
        }

        #endregion GetAnalysisData

        /// <summary>
        /// Builds the UNION ALL rows of result keys that fill the specificationsByResultsKeys
        /// template. Keys are grouped by sample and analysis code. Each key gives a FromUser = 1
        /// row, and each group adds one FromUser = 0 row per remaining analyte of that code, marked
        /// MEAN_AVG and replicate 0. Example: keys (S1, A, Cu) and (S1, A, Zn) give two user rows
        /// plus A's other analytes.
        /// </summary>
        private string GenerateBaseSpecificationQuery(DynamicParameters dynamicParameters, IEnumerable<ResultKeyModel> resultsKeys, bool isOracle)
        {
            StringBuilder result = new StringBuilder();
            // Selecting from the helper table with Id = 1 yields exactly one row per key when that
            // row exists, so each literal set of parameters becomes one union row.
            var queryFormat = "SELECT 1 AS FromUser, {0} AS SampleId, {1} AS AnalysisCode, {2} AS Analyte, {3} AS ResultPart, {4} AS ReplNum FROM CIM_Helpers_10k WHERE Id = 1 UNION ALL";
            // Grouping by an anonymous type compares SampleId and AnalysisCode by value, so each
            // distinct pair is handled once.
            var groupedResultsKeys = resultsKeys.GroupBy(x => new { x.SampleId, x.AnalysisCode });
            foreach (var sampleIdAnalysisCodePairs in groupedResultsKeys)
            {
                // Collects the parameter text of this group's analytes for the NOT IN list. A
                // group always has at least one key, so Aggregate below never runs on an empty
                // list.
                List<string> predefinedAnalytes = new List<string>();
                // The sample and code parameters are registered once per group and reused by every
                // row of that group.
                var sampleIdParam = QueryUtils.Param(dynamicParameters, "SampleId", sampleIdAnalysisCodePairs.Key.SampleId, isOracle, true);
                var analysisCodeParam = QueryUtils.Param(dynamicParameters, "AnalysisCode", sampleIdAnalysisCodePairs.Key.AnalysisCode, isOracle, true);
                foreach (var resultKeyModel in sampleIdAnalysisCodePairs)
                {
                    var analyteParam = QueryUtils.Param(dynamicParameters, "Analyte", resultKeyModel.Analyte, isOracle, true);
                    var resultPartParam = QueryUtils.Param(dynamicParameters, "ResultPart", resultKeyModel.ResultPart, isOracle, true);
                    var replicationNumParam = QueryUtils.Param(dynamicParameters, "ReplNum", resultKeyModel.ReplNum, isOracle, true);
                    // Parameter placeholders, not values, are formatted into the SQL, so the
                    // values themselves travel in dynamicParameters.
                    var preparedString = string.Format(queryFormat, sampleIdParam, analysisCodeParam, analyteParam, resultPartParam, replicationNumParam);
                    result.AppendLine(preparedString);
                    predefinedAnalytes.Add(analyteParam);
                }
                // The NOT IN list excludes the analytes the caller already gave, so no analyte
                // appears both as a user row and as a default row.
                result.AppendLine($"SELECT 0, { sampleIdParam }, { analysisCodeParam }, ANLNAME, 'MEAN_AVG', 0 FROM ANALYTES WHERE ACODE = { analysisCodeParam } AND ANLNAME NOT IN ({predefinedAnalytes.Aggregate((x, y) => $"{ x }, { y }")}) UNION ALL");
            }
            // Drops the trailing " UNION ALL" and line break left by the last appended line, which
            // is 10 characters plus Environment.NewLine. If the query format or the AppendLine
            // call changes, this count must change too, or the SQL will be cut mid-token or keep
            // a dangling UNION ALL.
            result.Length -= 10 + Environment.NewLine.Length;
            // The template replacement must match its marker text exactly, or the placeholder
            // stays in the SQL.
            return specificationsByResultsKeys.Replace("[ResultsKeysUnionPlaceHolder]", result.ToString());
        }
    }
}
