/*
 * Reads the analysis list for a paged code picker, group membership, per-user training checks and
 * chosen columns per code. Each method builds its SQL either with QBuilder or with
 * QueryUtils.SplitInExpression. The parameters go into one DynamicParameters object, which Dapper
 * then runs on a connection from the factory. IsOracle is read from the application context on
 * each use and picks the dialect for every statement. The three code-based methods drop null,
 * empty and repeated codes first, and return an empty result without querying when none remain.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysesListModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
    /// <summary>
    /// The analysis list (ANL_LIST): its codes, the member codes of group analyses (SGTESTS), the
    /// current user's training for each code, and chosen columns per code.
    /// </summary>
    public class AnalysesListQueries : IAnalysesListQueries
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IApplicationContext _applicationContext;

        public AnalysesListQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
        {
            _applicationContext = applicationContext;
            _connectionFactory = connectionFactory;
        }

        private bool IsOracle => _applicationContext.ConnectionInfo.IsOracle;

        /// <summary>
        /// Codes sorted by code; the filter's text narrows them by likeness and its values to the
        /// chosen codes. Every row carries the count of all matches.
        /// </summary>
        public async Task<IEnumerable<AnalysesListKeyModel>> GetKeysPageAsync(int skip, int take, AnalysesListKeyFilterModel filter)
        {
            // The paging values share one parameter set with the filter values the builder adds,
            // so that single object binds the whole statement.
            var parameters = new DynamicParameters(new { Offset = skip, Limit = take });
            var query = new QBuilder(parameters, IsOracle);
            // The same field object carries the select, the sort and both filters, so all of them
            // refer to ACODE.
            var code = query.AddSource("ANL_LIST", "al").GetField("ACODE", "ACode").Select().Sort();

            // A null filter or an empty ACode adds no LIKE condition, and an empty Values list
            // adds no IN condition.
            if (!string.IsNullOrEmpty(filter?.ACode)) query.GetFilter().AddLike(code, filter.ACode);
            if (filter?.Values != null && filter.Values.Any()) query.GetFilter().AddIn(code, filter.Values.Cast<object>());

            // WrapTotal runs before WrapPaging, so the count is taken over all matching codes
            // rather than over the page.
            var sql = query.WrapTotal().WrapPaging().ToString();

            // The await sits inside the using block, so the connection is disposed only after the
            // rows have been read.
            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AnalysesListKeyModel>(sql, parameters);
            }
        }

        /// <summary>
        /// Each asked code with the member codes of its group; a code that groups nothing has none.
        /// </summary>
        public async Task<IEnumerable<AnalysesListKeyWithSubKeysModel>> GetSubKeysAsync(IEnumerable<string> analysesCodes)
        {
            // A null input becomes an empty list. For example, ["A", "", "A", null, "B"] becomes
            // ["A", "B"].
            var codes = analysesCodes?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!codes.Any())
            {
                return Enumerable.Empty<AnalysesListKeyWithSubKeysModel>();
            }

            var parameters = new DynamicParameters();
            // SplitInExpression adds the codes to parameters and returns the condition text that
            // is placed after WHERE.
            var sql = $"SELECT ACODE AS ACode, SGACODE AS SGACode FROM SGTESTS WHERE {QueryUtils.SplitInExpression("ACODE", "aCode", codes, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                // The rows are read into a list once, so the per-code matching below works in
                // memory.
                var members = (await connection.QueryAsync<AnalysesListKeyWithSubKeysQueryModel>(sql, parameters)).ToList();
                // The result follows the order of the de-duplicated input. A code with no SGTESTS
                // rows gets an empty SubKeys list, whether or not it exists. For example, codes
                // ["#G", "X"] and rows (#G, A) and (#G, B) give #G: [A, B] and X: [].
                return codes.Select(code => new AnalysesListKeyWithSubKeysModel
                {
                    ACode = code,
                    SubKeys = members.Where(m => m.ACode == code).Select(m => m.SGACode).ToList()
                }).ToList();
            }
        }

        /// <summary>
        /// The training rules as they would stand for a new analysis of each code: the site's
        /// filtering options, and whether the current user is trained for the test, is an active
        /// analyst and holds the list's default method.
        /// </summary>
        public async Task<IEnumerable<AnalysisPersonnelTrainingRulesModel>> GetAnalysesPersonnelTrainingRules(IEnumerable<string> aCodes)
        {
            var codes = aCodes?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!codes.Any())
            {
                return Enumerable.Empty<AnalysisPersonnelTrainingRulesModel>();
            }

            var parameters = new DynamicParameters();
            // Param returns the placeholder text for the dialect, and that text is reused in every
            // subquery, so one parameter binds them all.
            var userName = parameters.Param("UserName", _applicationContext.UserName, IsOracle);
            // The result is SQL expression text for the current time in the connection's time
            // zone, embedded in the statement rather than bound.
            var now = _applicationContext.ConnectionInfo.TimeZoneInMinutes.GetCurrentDateInTimezone(IsOracle);
            // byDate holds when no SYSMGR row for the by-date option has SYSMGRBVAL -1. In that
            // case each expiry check passes regardless of EXPDATE.
            var byDate = $"NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByDate.GetTitle()}' AND SYSMGRBVAL = -1)";
            // Each column is 1 or 0, except that the two option columns are NULL when SYSMGR has
            // no row for the option. A training row for 'ALLTESTS' counts for every code. The
            // status flag is 1 when the user is active or when the status option is not set to -1.
            // The pessimistic flag is 1 only when AREF is null or empty and that option is not set
            // to -1. Asked codes that are absent from ANL_LIST produce no row.
            var sql = $@"SELECT
  al.ACODE AS AnalysisCode,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByTest.GetTitle()}') AS AnalystByTestIsActive,
  (SELECT CASE WHEN SYSMGRBVAL = -1 THEN 1 ELSE 0 END FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByMethod.GetTitle()}') AS AnalystByMethodIsActive,
  CASE WHEN EXISTS (SELECT 1 FROM ANLTESTS ats WHERE ats.INITIALS = {userName} AND (ats.ACODE = al.ACODE OR ats.ACODE = 'ALLTESTS') AND ({byDate} OR ats.EXPDATE >= {now})) THEN 1 ELSE 0 END AS UserIsAnalystByTest,
  CASE WHEN EXISTS (SELECT 1 FROM ANALYSTS WHERE INITIALS = {userName} AND STATUS = 1) OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.AnalystsFilteringByStatus.GetTitle()}' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByStatus,
  CASE WHEN EXISTS (SELECT 1 FROM CIM_AnlMethods anlM WHERE anlM.Method = al.AREF AND anlM.INITIALS = {userName} AND ({byDate} OR anlM.EXPDATE >= {now})) THEN 1 ELSE 0 END AS UserIsAnalystByMethod,
  CASE WHEN NULLIF(al.AREF, '') IS NULL AND NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = '{SettingsType.FilteringByMethodPessimistic.GetTitle()}' AND SYSMGRBVAL = -1) THEN 1 ELSE 0 END AS UserIsAnalystByMethodPessimistic
FROM ANL_LIST al
WHERE {QueryUtils.SplitInExpression("al.ACODE", "aCode", codes, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                return await connection.QueryAsync<AnalysisPersonnelTrainingRulesModel>(sql, parameters);
            }
        }

        /// <summary>
        /// One row per code, keyed by the query aliases of the asked fields; the code itself is
        /// always included. Keys are matched without regard to case.
        /// </summary>
        public async Task<IEnumerable<IDictionary<string, object>>> GetAnalysisListDataByCodesAsync(IEnumerable<string> analysesCodes, IEnumerable<AnlListField> fields)
        {
            var codes = analysesCodes?.Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            if (!codes.Any())
            {
                return Enumerable.Empty<IDictionary<string, object>>();
            }

            // Acode comes first, and Union drops a repeated Acode from fields, so the code column
            // appears once.
            var columns = new[] { AnlListField.Acode }.Union(fields ?? Enumerable.Empty<AnlListField>())
                .Select(field => AnlListMapping.Map[field])
                .Select(map => $"al.{map.ColumnName} AS {map.QueryAlias}");
            var parameters = new DynamicParameters();
            var sql = $"SELECT {string.Join(", ", columns)} FROM ANL_LIST al WHERE {QueryUtils.SplitInExpression("al.ACODE", "aCode", codes, parameters, IsOracle)}";

            using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
            {
                var rows = await connection.QueryAsync(sql, parameters);
                // Each Dapper row is copied into a case-insensitive dictionary, so lookups by
                // alias work whatever case the database returns the aliases in.
                return rows.Select(row => (IDictionary<string, object>)new Dictionary<string, object>((IDictionary<string, object>)row, StringComparer.OrdinalIgnoreCase)).ToList();
            }
        }
    }
}
