/*
 * Reads analysis data for the current user with Dapper: a single analysis with its special fields
 * and container labels, the most frequent analysis codes in a date range, analysis codes per
 * sample, permission flags and result history. Each public method opens a connection from the
 * injected factory using the application context's connection info, runs one or more queries,
 * closes the connection and returns mapped models. SQL text lives in properties, so ownership
 * fragments, provider-specific syntax and the current-date expression are rebuilt from the context
 * on every read. Oracle SQL comes from ConvertToOracle, from separate Oracle text, or from
 * hand-picked ':' prefixes.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.ResultModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.DirectQuery.Converters;
using Priletor.Online.Models;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.DirectQuery.DirectQueries
{
  public partial class AnalysisQueries : IAnalysisQueries
  {
    /// <summary>
    /// Only the connection factory is stored here; every query method also reads
    /// _applicationContext, which this constructor does not set, so that field must be assigned
    /// before any query runs.
    /// </summary>
    public AnalysisQueries(IConnectionFactory connectionFactory)
    {
      _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Re-evaluated on each access, so the provider check always follows the context's current
    /// connection info.
    /// </summary>
    private bool IsOracle => _applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

    /// <summary>
    /// Produces SQL text for the current date shifted by the context's time-zone offset in minutes,
    /// in the dialect that IsOracle selects.
    /// </summary>
    private string CurrentDateInTimeZone => QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, IsOracle);

    #region SQLs

    /// <summary>
    /// The inner DISTINCT on code, name and sample makes each sample count once per analysis code,
    /// so code X on samples 1, 1 and 2 gets CountResult 2. The ownership fragment limits rows to
    /// analyses the user may see.
    /// </summary>
    protected string SqlTop
    {
      get
      {
        if (_applicationContext.ConnectionInfo.Provider == DbProvider.Oracle)
        {
          // Oracle has no TOP, so the counts are ordered first, numbered with ROWNUM in an outer
          // query and cut at RN <= :Top. The text already uses ':' placeholders, so Top sends it
          // without conversion.
          return @"
SELECT
    *
FROM
    (SELECT
        t1.*, ROWNUM AS RN
    FROM
        (SELECT
            COUNT(*) AS CountResult,
            t0.ACODE as Code,
            t0.ANAME as Name
        FROM
            (SELECT DISTINCT
                a.ACODE, l.ANAME, s.SAMPNO
            FROM
                ANALYSIS a
                JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
                JOIN ANL_LIST l ON a.ACODE = l.ACODE
            WHERE
                s.SUBDATE >= :DateFrom AND s.SUBDATE <= :DateTo
                AND (
" + OwnershipsQGen.GetAnlOwnSql("a", ":UserId") + @"
                )
            ) t0
        GROUP BY
            t0.ACODE, t0.ANAME
        ORDER BY
            COUNT(*) DESC
        ) t1
    ) t2
WHERE
    t2.RN <= :Top
ORDER BY
    t2.CountResult DESC
";
        }

        return @"
SELECT TOP (@Top)
  COUNT(*) AS CountResult,
  t0.ACODE as Code,
  t0.ANAME as Name
FROM
  (SELECT DISTINCT
    a.ACODE, l.ANAME, s.SAMPNO
  FROM
    ANALYSIS a
    JOIN SAMPLE s ON s.SAMPNO = a.SAMPNO
    JOIN ANL_LIST l ON a.ACODE = l.ACODE
  WHERE
    s.SUBDATE >= @DateFrom AND s.SUBDATE <= @DateTo
    AND (
" + OwnershipsQGen.GetAnlOwnSql("a", "@UserId") + @"
    )
  ) t0
GROUP BY t0.ACODE, t0.ANAME
ORDER BY COUNT(*) DESC
";
      }
    }

    private string sqlResultHistory => @"
SELECT
  s.SAMPNO AS sampleId,
  s.COLDATE AS collectedDate,
  r.RESULT AS resultOriginal,
  r.RESULT2 AS secResult,
  r.QUALIFY AS qualifier,
  r.ANALYST AS analyst,
  r.ENDDATE AS endDate
FROM
  SAMPLE s
  JOIN RESULT r ON r.SAMPNO = s.SAMPNO
WHERE
  UPPER(s.LOCCODE) = UPPER(@locationCode)
  AND
  (
" + OwnershipsQGen.GetSmpOwnSql("s", "@userId", true) + @"
  )
  AND UPPER(r.ACODE) = UPPER(@analysisCode)
  AND (UPPER(r.ANALYTE) = UPPER(@analyte) OR @analyte IS NULL AND UPPER(r.ANALYTE) = (SELECT UPPER(ANAME) FROM ANL_LIST WHERE UPPER(ACODE) = UPPER(@analysisCode)))
  AND r.REPLNUM = 0
  AND r.RESULTPART = 'MEAN_AVG'
";
    private string sqlNarrativeResultHistory => @"
SELECT
  s.SAMPNO AS sampleId,
  s.COLDATE AS collectedDate,
  r.NTRESULT AS resultOriginal,
  NULL AS secResult,
  NULL AS qualifier,
  a.ANALYST AS analyst,
  a.AEDATE AS endDate
FROM
  SAMPLE s
  JOIN ANALYSIS a ON s.SAMPNO = a.SAMPNO
  JOIN NTRLTS r ON s.SAMPNO = r.SAMPNO AND a.ACODE = r.ACODE
WHERE
  s.LOCCODE = @locationCode
  AND
  (
" + OwnershipsQGen.GetSmpOwnSql("s", "a", "@userId") + @"
  )
  AND a.ACODE = @analysisCode
";


    private string sqlAnalysesAdditionalDataResultEntry =>
      @"SELECT s.SAMPNO AS SampleId,
a.ACODE AS AnalysisCode,
a.APRICE AS Price,
a.AREF AS MethodReference
FROM SAMPLE s JOIN ANALYSIS a ON a.SAMPNO = s.SAMPNO JOIN ANL_LIST al ON a.ACODE = al.ACODE WHERE s.SAMPNO IN @sampleIds AND a.ACODE IN @analysesCodes";

    #endregion

    /// <summary>
    /// Maps the rows of sqlAnalysis to models and keeps the first, so it returns null when nothing
    /// matches the sample, the analysis and the user's ownership. Special fields and container
    /// labels are loaded only for a found analysis.
    /// </summary>
    public async Task<AnalysisModel> GetById(string sampleId, string analysisId)
    {
      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();

        var analyses = (await connection.QueryAsync<AnalysisWithResultsModel>(
          IsOracle ? sqlAnalysis.ConvertToOracle() : sqlAnalysis,
          new
          {
            sampleId,
            analysisId,
            _applicationContext.UserId,
            ConfigurationConstants.MinValidDate
          })).ToList();

        var analysis = analyses
            .ToAnalysisModel()
            .FirstOrDefault();

        if (analysis != null)
        {
          var specFieldsSql = SpecialFieldsQueries.GetSpecFieldsSql(AnalysisSpec);
          // The prefix is chosen by hand because this SQL never passes through ConvertToOracle.
          // The clause is appended after GetSpecFieldsSql's text, so that text has to end where an
          // AND condition is valid.
          specFieldsSql = specFieldsSql + " AND OBJID = " + (IsOracle ? ":" : "@") + "objectId ORDER BY ls.FIELDNUM";

          // Special fields are keyed by sample and analysis code joined with "_|_", so sample S1
          // and code PH look up OBJID "S1_|_PH".
          var specFields = await connection.QueryAsync<SpecFieldModel>(
            specFieldsSql,
            new
            {
              objectId = sampleId + "_|_" + analysisId
            });

          analysis.SpecFields = specFields;

          // CONCAT is nested because Oracle's CONCAT takes exactly two arguments; each label reads
          // as ID, space, description, for example "C12 Bottle".
          var contIdSql = " select CONCAT(CONT_ID, CONCAT(' ', CONT_DESC)) as CONTIT from CONTAINER_HEADER ch join CONTAINER_ANALYSIS ca on ch.CONT_NO = ca.CONT_NO WHERE ch.OBJID = @SAMPNO AND ca.ACODE = @ACODE  ";

          var contIds = await connection.QueryAsync<string>(
            IsOracle ? contIdSql.ConvertToOracle() : contIdSql,
            new
            {
              SAMPNO = sampleId,
              ACODE = analysisId
            });

          analysis.ContId = contIds;
        }

        // The connection is closed explicitly before return; the using block still disposes it if
        // any query throws.
        connection.Close();

        return analysis;
      }
    }

    /// <summary>
    /// Get top by analysis code for period
    /// </summary>
    /// <param name="from">Date from</param>
    /// <param name="to">Date to</param>
    /// <param name="limit">Count</param>
    /// <returns></returns>
    public async Task<IEnumerable<AnalysisModel>> Top(DateTime from, DateTime to, int limit)
    {
      // The anonymous object's names match SqlTop's placeholders, which bind by name in both
      // dialects.
      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();
        var analyses = await connection.QueryAsync<AnalysisModel>(
          SqlTop,
          new { UserId = _applicationContext.UserId, Top = limit, DateFrom = from, DateTo = to });
        connection.Close();

        return analyses.ToList();
      }
    }

    /// <summary>
    /// Get analysis codes for every sample
    /// </summary>
    /// <param name="sampNo">Sample number</param>
    /// <returns></returns>
    public async Task<IEnumerable<AnalysisSampleLoginModel>> GetAnalysisForSampnoAsync(string sampNo)
    {
      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();
        // GetAnalysisSql is converted for Oracle; its placeholders must be named UserId and SampNo
        // to bind.
        var query = IsOracle ? GetAnalysisSql.ConvertToOracle() : GetAnalysisSql;
        var result = await connection.QueryAsync<AnalysisSampleLoginModel>(
          query,
          new { UserId = _applicationContext.UserId, SampNo = sampNo });
        connection.Close();

        return result;
      }
    }

    /// <summary>
    /// Gets sample numbers and their analysis codes
    /// </summary>
    /// <param name="sampNos">Sample numbers</param>
    /// <returns>
    /// Sample numbers, each with its analysis codes
    /// </returns>
    public async Task<IEnumerable<AnalysisSamplesModel>> GetAnalysisForSamplesAsync(IEnumerable<string> sampNos)
    {
      // A null or empty list returns an empty sequence without opening a connection.
      if (sampNos == null || !sampNos.Any())
      {
        return Enumerable.Empty<AnalysisSamplesModel>();
      }

      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();
        // Oracle uses separate SQL rather than a conversion. Dapper maps each row's two columns to
        // the tuple's sample number and analysis code.
        var result = await connection.QueryAsync<(string SampNo, string AnalysisCode)>(IsOracle
          ? GetAnalysesCodesOracleSql
          : GetAnalysisCodesSql, new { UserId = _applicationContext.UserId, SampNos = sampNos });
        connection.Close();

        // Groups codes by sample: rows (S1,A), (S1,B), (S2,A) become S1 with [A,B] and S2 with
        // [A]. The grouping runs when the caller enumerates, after the connection is closed.
        return result?.GroupBy(x => x.SampNo, x => x.AnalysisCode)
            .Select(y => new AnalysisSamplesModel
            {
              SampNo = y.Key,
              AnalysisCodes = y.ToList()
            });
      }
    }

    #region Analysis Permissions

    /// <summary>
    /// Nested subqueries build one permission row: t1 gathers the user's roles from groups and
    /// direct assignments, t2 keeps the highest access type per UI item across roles (access 2 from
    /// a group and 3 from a direct role gives 3), t3 keeps the three analyses items, t4 spreads
    /// each into its own column, and t5's MAX collapses them. Being an aggregate without GROUP BY,
    /// t5 always has one row, so the final LEFT JOIN yields one row per matching analysis, or one
    /// with AnalysisExists 0 when none match.
    /// </summary>
    private string SqlAnalysisPermissions => @"
SELECT
  t5.*,
  a.SAMPNO AS SampleId,
  a.ACODE as AnalysisCode,
  CASE WHEN a.ACODE IS NOT NULL THEN 1 ELSE 0 END AS AnalysisExists,
  CASE WHEN a.ASTATUS = 0 THEN 1 ELSE 0 END AS AnalysisStatusIsZero,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_ACTIVE') AS AnalysisOwnershipActive,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') AS AnalysisOwnershipPessimistic,
  CASE WHEN 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSuperOwner,
  CASE WHEN a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsAnalysisOwner,
  CASE WHEN a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsAnalysisReadOwner,
  CASE WHEN (NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0) THEN 1 ELSE 0 END AS UserIsAnalysisOptimisticOwner,

  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.AnalystsFilteringByTest.GetTitle() + @"') AS AnalystByTestIsActive,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.AnalystsFilteringByMethod.GetTitle() + @"') AS AnalystByMethodIsActive,
  CASE WHEN EXISTS (SELECT ats.ACODE FROM ANLTESTS ats WHERE ats.INITIALS = @UserName AND (ats.ACODE = a.ACODE OR ats.ACODE = 'ALLTESTS') AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.AnalystsFilteringByDate.GetTitle() + "' AND SYSMGRBVAL = -1) OR ats.EXPDATE >= " + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle) + @")) THEN 1 ELSE 0 END AS UserIsAnalystByTest,
  CASE WHEN EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = @UserName AND STATUS = 1) OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.AnalystsFilteringByStatus.GetTitle() + @"' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByStatus,
  CASE WHEN EXISTS (SELECT 1 FROM CIM_AnlMethods anlM WHERE anlM.Method IN (SELECT DISTINCT AREF FROM ANALYSIS WHERE SAMPNO = a.SAMPNO AND ACODE = a.ACODE) AND anlM.INITIALS = @UserName AND (NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.AnalystsFilteringByDate.GetTitle() + "' AND SYSMGRBVAL = -1) OR anlM.EXPDATE >= " + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle) + @")) THEN 1 ELSE 0 END AS UserIsAnalystByMethod,
  CASE WHEN NULLIF(a.AREF, '') IS NULL AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '" + SettingsType.FilteringByMethodPessimistic.GetTitle() + @"' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByMethodPessimistic

  --CASE WHEN " + QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle) + @" < (SELECT MAX(EXPDATE) FROM (SELECT FIRST_VALUE(ats.EXPDATE) OVER (ORDER BY CASE WHEN ats.ACODE = 'ALLTESTS' THEN 1 ELSE 0 END) AS EXPDATE FROM ANLTESTS ats WHERE ats.INITIALS = @UserName AND (ats.ACODE = a.ACODE OR ats.ACODE = 'ALLTESTS')) ats1 GROUP BY ats1.EXPDATE) THEN 1 ELSE 0 END AS UserIsAnalystByExpDate
FROM
(
  SELECT
    MAX(t4.RoleAnalysisRead) AS RoleAnalysisRead,
    MAX(t4.RoleAnalysisEdit) AS RoleAnalysisEdit,
    MAX(t4.RoleAnalysisEnter) AS RoleAnalysisEnter
  FROM
  (
    SELECT
      CASE WHEN t3.Name = '" + UserInterfaceItems.AnalysesDetails.GetTitle() + @"' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisRead,
      CASE WHEN t3.Name = '" + UserInterfaceItems.AnalysesEdit.GetTitle() + @"' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisEdit,
      CASE WHEN t3.Name = '" + UserInterfaceItems.AnalysesEnter.GetTitle() + @"' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS RoleAnalysisEnter
    FROM
    (
      SELECT uii.Id, uii.Name, uii.ParentId, uii.UserInterfaceItemTypeId, t2.AccessTypeId FROM
      (
        SELECT p.UserInterfaceItemId, max(p.AccessTypeId) as AccessTypeId FROM
        (
          SELECT ug.UserId, gr.RoleId FROM CIM_UserGroups ug
            LEFT JOIN CIM_GroupRoles gr ON ug.GroupName = gr.GroupName
          WHERE ug.UserId = @UserId
          UNION
          SELECT ur.UserId, ur.RoleId FROM CIM_UserRoles ur WHERE ur.UserId = @UserId
        ) t1
          LEFT JOIN CIM_Permissions p ON t1.RoleId = p.RoleId
        GROUP BY p.UserInterfaceItemId
      ) t2
        LEFT JOIN CIM_UserInterfaceItems uii ON uii.Id = t2.UserInterfaceItemId
      WHERE uii.Name = '" + UserInterfaceItems.AnalysesDetails.GetTitle() + "' OR uii.Name = '" + UserInterfaceItems.AnalysesEdit.GetTitle() + "' OR uii.Name = '" + UserInterfaceItems.AnalysesEnter.GetTitle() +
@"'
    ) t3
  ) t4
) t5
  LEFT JOIN ANALYSIS a ON a.ACODE IN @analysisCodes AND a.SAMPNO = @sampleId
";

    /// <summary>
    /// For some sample id get all analyses permissions
    /// </summary>
    /// <param name="sampleId">Sample id</param>
    /// <param name="analysisCodes">Analyses codes</param>
    /// <returns></returns>
    public async Task<IEnumerable<AnalysisPermissionsModel>> GetAnalysisPermissionsAsync(string sampleId, string[] analysisCodes)
    {
      // Each returned row carries role access levels and 0/1 flags. A SYSMGR value of -1 marks a
      // setting as on. ALLTESTS in ANLTESTS covers every code, and expiry dates count only when
      // date filtering is on. An analysis with no owner or read owner counts as owned when
      // pessimistic ownership is 0.
      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();

        // Besides sampleId and analysisCodes, the SQL needs UserId for group and role lookups and
        // UserName, which is matched against analyst initials.
        var response = await connection.QueryAsync<AnalysisPermissionsModel>(
          IsOracle ? SqlAnalysisPermissions.ConvertToOracle() : SqlAnalysisPermissions,
          new
          {
            sampleId,
            analysisCodes,
            UserId = _applicationContext.UserId,
            UserName = _applicationContext.UserName
          });
        connection.Close();

        return response;
      }
    }

    #endregion

    #region Result history

    /// <summary>
    /// Gets result history filtered by the context
    /// </summary>
    /// <param name="locationCode">LocationCode</param>
    /// <param name="analysisCode">Analysis Code</param>
    /// <param name="analyte">Analyte</param>
    /// <param name="filter">Additional filter</param>
    /// <param name="take">How many</param>
    /// <returns></returns>
    public async Task<IEnumerable<ResultBaseModel>> GetResulHistory(string locationCode, string analysisCode, string analyte, ResultHistoryFilter filter, int take)
    {
      using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
      {
        connection.Open();

        // The analysis type derived from the code picks narrative or numeric results; conversion
        // happens before paging and filtering, so SQL added by those steps is not passed through
        // ConvertToOracle.
        var query = analysisCode.ToAnalysisType() == AnalysisType.Narrative ? sqlNarrativeResultHistory : sqlResultHistory;
        query = IsOracle ? query.ConvertToOracle() : query;

        // Paging orders by collection date, newest first, then by end date, newest first.
        var dict = new Dictionary<string, string>
        {
          { "collectedDate", "DESC" },
          { "endDate", "DESC" }
        };

        query = QueryUtils.WrapPaging(query, dict, IsOracle);

        var dynParams = new DynamicParameters();
        dynParams.Add("locationCode", locationCode);
        dynParams.Add("analysisCode", analysisCode);
        dynParams.Add("analyte", analyte);
        dynParams.Add("userId", _applicationContext.UserId);
        // With offset 0 and limit take, the wrapped query returns the newest take rows under that
        // ordering.
        dynParams.Add("offset", 0);
        dynParams.Add("limit", take);

        // The filter step gets the same parameter bag, so parameters it adds are sent along with
        // the query text it returns.
        query = ApplyContextFilter(query, filter, dynParams);

        var resulHistories = await connection.QueryAsync<ResultBaseModel>(query, dynParams);
        connection.Close();
        return resulHistories;
      }
    }

    #endregion
  }
}
