/*
 * Answers, in one SQL round trip, which rights the current user has on each pair of an asked
 * sample id and an asked analysis code. GetSamplesAnalysesAccessRights cleans the two lists, turns
 * each value into a one-row SELECT joined by UNION ALL, and hands both row sets to SqlPermissions.
 * That method wraps them in one statement that cross joins them with a single row of the user's
 * role rights and left joins sample, analysis, analysis list and location data. The small helpers
 * return SQL fragments spliced into that text. The statement is written in SQL Server form with @
 * parameters and goes through ConvertToOracle when the connection is Oracle.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Sample and analysis permissions of the current user for every asked sample and analysis code
    /// pair, in one row each: the role rights, the ownership and training flags of the single
    /// sample and analysis permission queries, and the settings that the entry checks read.
    /// </summary>
    public class AccessRightQueries : IAccessRightQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public AccessRightQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// SYSMGRBVAL -1 counts as on and gives 1, and any other value gives 0. When there is no
        /// SYSMGR row for the option, the subquery gives NULL, not 0.
        /// </summary>
        private static string Option(string option) => $"(SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = '{option}')";

        /// <summary>
        /// Each column holds an AccessTypeId only on the row whose item name matches and is NULL on
        /// the others. t3 has one row per item, so the window returns that row's own value, and the
        /// MAX in t4 folds the rows into one. For example, rows (SamplesDetails, 2) and
        /// (AnalysesEdit, 3) become RoleSampleRead 2 and RoleAnalysisEdit 3.
        /// </summary>
        private static string Role(UserInterfaceItems item, string alias) =>
            $"CASE WHEN t3.Name = '{item.GetTitle()}' THEN FIRST_VALUE(t3.AccessTypeId) OVER (PARTITION BY Id ORDER BY Id DESC) END AS {alias}";

        /// <summary>
        /// Reads one flag column of the LWObjects row whose upper-cased Object_Name matches; the
        /// names passed in are already upper case, and a missing row gives NULL.
        /// </summary>
        private static string AuditObject(string column, string objectName) =>
            $"(SELECT {column} FROM LWObjects obj WHERE UPPER(obj.Object_Name) = '{objectName}')";

        /// <summary>
        /// SQL text for the current date in the user's time zone, built for the current provider.
        /// </summary>
        private string Now => _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle);

        /// <summary>
        /// Leaves its first parenthesis open. Each use appends " OR &lt;expiry date&gt; &gt;=
        /// {Now})", so the check reads "date filtering off, or the row has not expired", and the
        /// next parenthesis then ends the EXISTS. Changing either side alone unbalances the SQL.
        /// </summary>
        private string ByDate => $"(NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByDate.GetTitle()}' AND SYSMGRBVAL = -1)";

        /// <summary>
        /// The statement returns one row per asked sample and code pair, so 2 ids and 3 codes give
        /// 6 rows. t5 is an aggregate without GROUP BY, so it always has exactly one row; for a
        /// user with no roles, its role columns are NULL, and no pair is dropped. For each item,
        /// the highest AccessTypeId from group and direct roles wins. ASCII(UPPER(DUEOPT)) gives
        /// the code of the first character, so 'd' gives 68. AnalysisName falls back to the code
        /// when ANAME is empty or missing.
        /// </summary>
        private string SqlPermissions(string sampleIds, string analysisCodes) => $@"
SELECT
  r.SAMPNO AS SampleId,
  c.ACODE AS AnalysisCode,
  s.LOCCODE AS LocationCode,
  t5.*,
  CASE WHEN s.SAMPNO IS NOT NULL THEN 1 ELSE 0 END AS SampleExists,
  {Option("SAMPLE_OWNERSHIP_ACTIVE")} AS SampleOwnershipActive,
  {Option("SAMPLE_OWNERSHIP_PESSIMISTIC")} AS SampleOwnershipPessimistic,
  CASE WHEN 'SUPER_OWNER' IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSuperOwner,
  CASE WHEN s.OWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleOwner,
  CASE WHEN s.SREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsSampleReadOwner,
  CASE WHEN (NULLIF(RTRIM(s.OWNER), '') IS NULL AND NULLIF(RTRIM(s.SREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'SAMPLE_OWNERSHIP_PESSIMISTIC') = 0) THEN 1 ELSE 0 END AS UserIsSampleOptimisticOwner,
  COALESCE(NULLIF(al.ANAME, ''), c.ACODE) AS AnalysisName,
  CASE WHEN a.ACODE IS NOT NULL THEN 1 ELSE 0 END AS AnalysisExists,
  CASE WHEN a.ASTATUS = 0 THEN 1 ELSE 0 END AS AnalysisStatusIsZero,
  {Option("ANALYSIS_OWNERSHIP_ACTIVE")} AS AnalysisOwnershipActive,
  {Option("ANALYSIS_OWNERSHIP_PESSIMISTIC")} AS AnalysisOwnershipPessimistic,
  CASE WHEN a.AOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsAnalysisOwner,
  CASE WHEN a.AREADOWNER IN (SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = @UserId) THEN 1 ELSE 0 END AS UserIsAnalysisReadOwner,
  CASE WHEN (NULLIF(RTRIM(a.AOWNER), '') IS NULL AND NULLIF(RTRIM(a.AREADOWNER), '') IS NULL AND (SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'ANALYSIS_OWNERSHIP_PESSIMISTIC') = 0) THEN 1 ELSE 0 END AS UserIsAnalysisOptimisticOwner,
  {Option(SettingsType.AnalystsFilteringByTest.GetTitle())} AS AnalystByTestIsActive,
  {Option(SettingsType.AnalystsFilteringByMethod.GetTitle())} AS AnalystByMethodIsActive,
  CASE WHEN EXISTS (SELECT 1 FROM ANLTESTS ats WHERE ats.INITIALS = @UserName AND (ats.ACODE = c.ACODE OR ats.ACODE = 'ALLTESTS') AND {ByDate} OR ats.EXPDATE >= {Now})) THEN 1 ELSE 0 END AS UserIsAnalystByTest,
  CASE WHEN EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = @UserName AND STATUS = 1) OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByStatus.GetTitle()}' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByStatus,
  CASE WHEN EXISTS (SELECT 1 FROM CIM_AnlMethods anlM WHERE anlM.Method = a.AREF AND anlM.INITIALS = @UserName AND {ByDate} OR anlM.EXPDATE >= {Now})) THEN 1 ELSE 0 END AS UserIsAnalystByMethod,
  CASE WHEN NULLIF(a.AREF, '') IS NULL AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.FilteringByMethodPessimistic.GetTitle()}' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByMethodPessimistic,
  al.REPALL AS RepAll,
  al.ADDCOMPS AS AddComps,
  {Option("ALLOW_RAW_RESULT_MANUAL_ENTRY")} AS AllowRawResultManualEntry,
  ASCII(UPPER(l.DUEOPT)) AS DueDateOption,
  al.CHOLDMINS AS ContractualHoldMinutes,
  al.RHOLDMINS AS RegulatoryHoldMinutes,
  {Option("AUDITON")} AS RequiredGlobal,
  {Option("ALLOW_CUSTOM_REASON")} AS AllowCustomReason,
  {Option("ALLOW_PREVIOUS_REASON")} AS AllowPreviousReason,
  {Option("SAVE_CUSTOM_REASON")} AS SaveCustomReason,
  {AuditObject("Is_Audit_Trail_Required", "SAMPLE")} AS RequiredSampleAuditTrail,
  {AuditObject("Is_Audit_From_Null_Transaction", "SAMPLE")} AS RequiredAuditTrailForNewSample,
  {AuditObject("Is_Audit_Trail_Required", "ANALYSIS")} AS RequiredAnalysisAuditTrail,
  {AuditObject("Is_Audit_From_Null_Transaction", "ANALYSIS")} AS RequiredAuditTrailForNewAnalysis,
  {AuditObject("Is_Audit_Trail_Required", "LABOBJOBJECTS")} AS RequiredLabobjobjectAuditTrail,
  {AuditObject("Is_Audit_From_Null_Transaction", "LABOBJOBJECTS")} AS RequiredAuditTrailForNewLabobjobject
FROM
(
  SELECT
    MAX(t4.RoleSampleEnter) AS RoleSampleEnter,
    MAX(t4.RoleSampleRead) AS RoleSampleRead,
    MAX(t4.RoleSampleEdit) AS RoleSampleEdit,
    MAX(t4.RoleAnalysisRead) AS RoleAnalysisRead,
    MAX(t4.RoleAnalysisEdit) AS RoleAnalysisEdit,
    MAX(t4.RoleAnalysisEnter) AS RoleAnalysisEnter
  FROM
  (
    SELECT
      {Role(UserInterfaceItems.SampleLogin, "RoleSampleEnter")},
      {Role(UserInterfaceItems.SamplesDetails, "RoleSampleRead")},
      {Role(UserInterfaceItems.SamplesEdit, "RoleSampleEdit")},
      {Role(UserInterfaceItems.AnalysesDetails, "RoleAnalysisRead")},
      {Role(UserInterfaceItems.AnalysesEdit, "RoleAnalysisEdit")},
      {Role(UserInterfaceItems.AnalysesEnter, "RoleAnalysisEnter")}
    FROM
    (
      SELECT uii.Id, uii.Name, t2.AccessTypeId FROM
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
    ) t3
  ) t4
) t5
  CROSS JOIN ({sampleIds}) r
  CROSS JOIN ({analysisCodes}) c
  LEFT JOIN SAMPLE s ON s.SAMPNO = r.SAMPNO
  LEFT JOIN ANALYSIS a ON a.SAMPNO = r.SAMPNO AND a.ACODE = c.ACODE
  LEFT JOIN ANL_LIST al ON al.ACODE = c.ACODE
  LEFT JOIN LOCLIST l ON l.LOCCODE = s.LOCCODE
";

        /// <summary>
        /// The asked ids and codes become rows of their own, so a sample or analysis that is not
        /// stored yet still gets its row, with SampleExists or AnalysisExists at 0. Nothing asked on
        /// either side gives no rows.
        /// </summary>
        public async Task<IEnumerable<SamplesAnalysesPermissionsModel>> GetSamplesAnalysesAccessRights(IEnumerable<string> samples, IEnumerable<string> analyses)
        {
            // Nulls and empty strings are dropped and duplicates removed, so ["S1", "", "S1",
            // null] becomes ["S1"], and a null list becomes empty. UNION ALL keeps duplicates, so
            // this step is what keeps one row per id.
            var sampleIds = samples?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            var analysisCodes = analyses?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            // Returns before any connection is opened; an empty side would also leave empty
            // parentheses after CROSS JOIN and break the SQL.
            if (!sampleIds.Any() || !analysisCodes.Any())
            {
                return Enumerable.Empty<SamplesAnalysesPermissionsModel>();
            }

            var parameters = new DynamicParameters();
            parameters.Add("UserId", _applicationContext.UserId);
            parameters.Add("UserName", _applicationContext.UserName);
            // Oracle needs a FROM clause on a SELECT of a single value, so each row is selected
            // FROM DUAL; SQL Server needs none.
            var dual = IsOracle ? " FROM DUAL" : "";
            // Each id and code goes through parameters.Param, and the returned text stands in its
            // SELECT. For example, two samples on SQL Server give "SELECT <p> AS SAMPNO UNION ALL
            // SELECT <p> AS SAMPNO".
            var sql = SqlPermissions(
                string.Join(" UNION ALL ", sampleIds.Select(id => $"SELECT {parameters.Param("sampleId", id, false)} AS SAMPNO{dual}")),
                string.Join(" UNION ALL ", analysisCodes.Select(code => $"SELECT {parameters.Param("aCode", code, false)} AS ACODE{dual}")));

            // The query is awaited inside the using block, so the connection is disposed only
            // after the rows are read.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // Dapper maps columns to model properties by name, so the SQL aliases must keep
                // the model's property names.
                return await connection.QueryAsync<SamplesAnalysesPermissionsModel>(IsOracle ? sql.ConvertToOracle() : sql, parameters);
            }
        }
    }
}
