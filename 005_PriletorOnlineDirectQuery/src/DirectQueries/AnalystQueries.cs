/*
 * Builds paged lists of users with their analyst data, optionally cut down by training rules, and
 * reads them with Dapper. Both GetAsync overloads start one DynamicParameters holding Offset and
 * Limit. They pass it to QueryAsync with a list of WHERE conditions, and the training-rules
 * overload fills that list first. QueryAsync adds the filter's own conditions to the same list and
 * parameter set. It then builds the SELECT, wraps it for a total and for paging by Name, and runs
 * it on a fresh connection.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// Analysts are the users of USERHEAD (with the photo of their user extension), marked with
    /// their ANALYSTS row; a page is sorted by name and every row carries the count of all matches.
    /// </summary>
    public class AnalystQueries : IAnalystQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public AnalystQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Read from the connection info on every use; it picks the SQL dialect for parameter
        /// placeholders and for string concatenation.
        /// </summary>
        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        public Task<IEnumerable<AnalystQueryModel>> GetAsync(PageRequest<AnalystFilter> request)
        {
            var parameters = new DynamicParameters(new { Offset = request.Skip, Limit = request.Take });
            // An empty list means the only conditions are the ones QueryAsync derives from the
            // filter.
            return QueryAsync(request.Filter, parameters, new List<string>());
        }

        /// <summary>
        /// Keeps the analysts that the training rules allow for every sample/analysis pair, as the
        /// access rights read them: an active analyst (when filtering by status), trained for the
        /// test or holding the method (the filter's, else the analysis's), when those rules are on.
        /// With USE_ANALYST set only users listed in ANALYSTS are offered.
        /// </summary>
        public Task<IEnumerable<AnalystQueryModel>> GetAsync(PageRequest<PersonnelTrainingRulesAnalystFilter> request,
            IEnumerable<(string sampleId, string analysisId)> entities, IDictionary<SettingsType, bool> settings)
        {
            var parameters = new DynamicParameters(new { Offset = request.Skip, Limit = request.Take });
            var conditions = new List<string>();
            // A null settings map or a missing key leaves all users in; an.INITIALS is non-null
            // only when the LEFT JOIN found an ANALYSTS row.
            if (settings != null && settings.TryGetValue(SettingsType.USE_ANALYST, out var useAnalyst) && useAnalyst)
            {
                conditions.Add("an.INITIALS IS NOT NULL");
            }

            // Each call inlines its own EXISTS on SYSMGR, so the rule options are read inside the
            // database per query; an option counts as on only when its SYSMGRBVAL is -1.
            string Option(SettingsType option) => $"EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{option.GetTitle()}' AND SYSMGRBVAL = -1)";
            // A date expression for the configured time zone, placed in the SQL as text rather
            // than as a parameter.
            var now = _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle);
            // A format template: the doubled braces leave {0} in place, and string.Format later
            // fills it with a table alias. For example, "ats" gives ats.EXPDATE >= now. When date
            // filtering is off, the whole clause is true.
            var inDate = $"(NOT {Option(SettingsType.AnalystsFilteringByDate)} OR {{0}}.EXPDATE >= {now})";
            // The literal NULL makes the COALESCE below fall through to the analysis's own method
            // reference.
            var method = string.IsNullOrEmpty(request.Filter?.MethodReference) ? "NULL" : parameters.Param("method", request.Filter.MethodReference, IsOracle);
            // A null sequence adds no rule conditions. Each pair adds its own condition and
            // conditions are joined with AND, so an analyst must qualify for every pair.
            foreach (var (sampleId, analysisId) in entities ?? Enumerable.Empty<(string, string)>())
            {
                var sample = parameters.Param("sampleId", sampleId, IsOracle);
                var code = parameters.Param("analysisId", analysisId, IsOracle);
                // The filter's method comes first, then the largest non-empty AREF of that
                // sample's analysis, then the catalogue's AREF for the code. NULLIF turns '' into
                // NULL so MAX and COALESCE skip empty references.
                var aref = $"COALESCE({method}, (SELECT MAX(NULLIF(a.AREF, '')) FROM ANALYSIS a WHERE a.SAMPNO = {sample} AND a.ACODE = {code}), (SELECT MAX(NULLIF(al.AREF, '')) FROM ANL_LIST al WHERE al.ACODE = {code}))";
                // Status is checked only when status filtering is on. With both test and method
                // filtering off, anyone passes. With test filtering on, the analyst needs an
                // ANLTESTS row for this code or 'ALLTESTS' that has not expired, when dates are
                // checked. With method filtering on, an unresolved method passes unless
                // pessimistic mode is on; otherwise the analyst needs a matching CIM_AnlMethods
                // row. Because AND binds before OR, the method check reads (unresolved and not
                // pessimistic) OR has-method.
                conditions.Add($@"(EXISTS (SELECT 1 FROM ANALYSTS st WHERE st.INITIALS = uh.INITIALS AND st.STATUS = 1) OR NOT {Option(SettingsType.AnalystsFilteringByStatus)})
  AND ((NOT {Option(SettingsType.AnalystsFilteringByTest)} AND NOT {Option(SettingsType.AnalystsFilteringByMethod)})
    OR ({Option(SettingsType.AnalystsFilteringByTest)} AND EXISTS (SELECT 1 FROM ANLTESTS ats WHERE ats.INITIALS = uh.INITIALS AND (ats.ACODE = {code} OR ats.ACODE = 'ALLTESTS') AND {string.Format(inDate, "ats")}))
    OR ({Option(SettingsType.AnalystsFilteringByMethod)} AND ({aref} IS NULL AND NOT {Option(SettingsType.FilteringByMethodPessimistic)}
      OR EXISTS (SELECT 1 FROM CIM_AnlMethods anlM WHERE anlM.Method = {aref} AND anlM.INITIALS = uh.INITIALS AND {string.Format(inDate, "anlM")}))))");
            }

            // The training-rules filter is passed as an AnalystFilter, so its name, team, state
            // and include fields are applied too.
            return QueryAsync(request.Filter, parameters, conditions);
        }

        private async Task<IEnumerable<AnalystQueryModel>> QueryAsync(AnalystFilter filter, DynamicParameters parameters, List<string> conditions)
        {
            // Trimming stops a missing first or last name from leaving a stray space. The same
            // expression is the selected Name, the name filter's target and the sort key.
            var name = $"LTRIM(RTRIM({QueryUtils.Concat(IsOracle, "uh.FIRSTNAME", "' '", "uh.LASTNAME")}))";
            // Both sides are upper-cased, so "ann" matches "Joanna"; the value is wrapped in '%'
            // wildcards for a contains match.
            string Like(string expression, string paramName, string value) =>
                $"UPPER({expression}) LIKE {QueryUtils.Concat(IsOracle, "'%'", parameters.Param(paramName, value.ToUpperInvariant(), IsOracle), "'%'")}";

            if (!string.IsNullOrEmpty(filter?.Initials)) conditions.Add(Like("uh.INITIALS", "initials", filter.Initials));
            if (!string.IsNullOrEmpty(filter?.Name)) conditions.Add(Like(name, "name", filter.Name));
            if (!string.IsNullOrEmpty(filter?.Teamname)) conditions.Add(Like("an.TEAMNAME", "teamname", filter.Teamname));
            // NULL <> 'ACTIVE' is unknown in SQL, so the inactive branch names NULL states
            // explicitly.
            if (filter?.CurrentStateIsActive != null) conditions.Add(filter.CurrentStateIsActive.Value ? "uh.CURRENT_STATE = 'ACTIVE'" : "(uh.CURRENT_STATE IS NULL OR uh.CURRENT_STATE <> 'ACTIVE')");
            // Only an explicit false removes the caller; null keeps them.
            if (filter?.IncludeCurrentUser == false) conditions.Add($"uh.UNUMBER <> {parameters.Param("userId", _applicationContext.UserId, IsOracle)}");
            // When both lists are given, both IN conditions apply, so only initials found in both
            // lists remain.
            if (filter?.CheckedAnalysts != null && filter.CheckedAnalysts.Any()) conditions.Add(QueryUtils.SplitInExpression("uh.INITIALS", "checked", filter.CheckedAnalysts, parameters, IsOracle));
            if (filter?.IncludeUsers != null && filter.IncludeUsers.Any()) conditions.Add(QueryUtils.SplitInExpression("uh.INITIALS", "include", filter.IncludeUsers, parameters, IsOracle));

            // The LEFT JOINs keep users who have no ANALYSTS, extension or upload row, and those
            // columns come back null. Users with null or empty initials are always dropped. Each
            // collected condition is appended on its own line with AND.
            var sql = $@"SELECT uh.UNUMBER AS Id, uh.INITIALS AS Initials, {name} AS Name, ue.DefaultPhoto AS DefaultPhoto, up.Path AS Path, uh.CURRENT_STATE AS CurrentState,
  CASE WHEN uh.CURRENT_STATE = 'ACTIVE' THEN 1 ELSE 0 END AS CurrentStateIsActive, CASE WHEN an.INITIALS IS NULL THEN 0 ELSE 1 END AS IsAnalyst, an.TEAMNAME AS Teamname, COALESCE(an.STATUS, 0) AS Status
FROM USERHEAD uh
LEFT JOIN ANALYSTS an ON an.INITIALS = uh.INITIALS
LEFT JOIN CIM_UserExtensions ue ON uh.UNUMBER = ue.Id
LEFT JOIN CIM_Uploads up ON ue.UploadId = up.Id
WHERE NULLIF(uh.INITIALS, '') IS NOT NULL{string.Concat(conditions.Select(c => $"{System.Environment.NewLine}  AND {c}"))}";
            // The total is wrapped in first and paging is applied around it, ordered by Name
            // ascending.
            sql = QueryUtils.WrapPaging(QueryUtils.WrapTotal(sql), new Dictionary<string, string> { { "Name", "ASC" } }, IsOracle);

            // The query is awaited inside the using block, so the connection is disposed only
            // after Dapper has read the rows.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AnalystQueryModel>(sql, parameters);
            }
        }
    }
}
