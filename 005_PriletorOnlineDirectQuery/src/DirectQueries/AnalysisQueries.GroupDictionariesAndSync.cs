/*
 * Reads analysis data for the group and sync screens by building SQL with QBuilder and running it
 * through Dapper. Group dictionaries join SGTESTS members to ANL_LIST, are narrowed by
 * AddAvailableAnalysesCodesClause, and are returned as JSON objects keyed by group code. Sync rows
 * come from ANALYSIS and are restricted by the ownership expression for the current user. Each
 * query builder shares one DynamicParameters object with the clauses added to it, so parameters
 * bind in a single call. On Oracle, upper-cased column keys are either renamed back to their
 * mapped titles or read through case-insensitive dictionaries.
 */
using Dapper;
using Priletor.Online.Common;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.SampleModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	public partial class AnalysisQueries : IAnalysisQueries
	{
		/// <summary>
		/// Returns the member analyses of each group, keyed by group code. With no codes given,
		/// every SGTESTS code beginning with '#' is matched. The code filter sits in the LEFT JOIN
		/// condition, not in a WHERE clause.
		/// </summary>
		public async Task<IDictionary<string, List<JObject>>> GetAvailableGroupAnalyseDictionariesTask(IEnumerable<string> groupAnalysisCodes)
		{
			var parameters = new DynamicParameters();
			var query = new QBuilder(parameters, IsOracle);
			var clause = "";

			if (groupAnalysisCodes != null && groupAnalysisCodes.Any())
			{
				// Any code that is not a group code throws before a query is built.
				if (groupAnalysisCodes.Any(groupAnalysisCode => StringExtensions.ToAnalysisType(groupAnalysisCode) != AnalysisType.Groups))
				{
					throw new ArgumentException("Only group analyses allowed for this query.");
				}

				// Dapper expands the list into an IN list with one parameter per code.
				parameters.Add("groupAnalysisCodes", groupAnalysisCodes);
				clause = "IN @groupAnalysisCodes";
			}
			else
			{
				clause = "LIKE ('#%')";
			}

			var sgTestsSource = query.AddSource("SGTESTS", "s");
			var analysesSource = query.AddSource(QJoin.Left, "ANL_LIST", "a", string.Format("s.SGACODE = a.ACODE AND s.ACODE  {0}", clause));

			var fields = _analysisFieldsMap.Keys.ToList();
			foreach (var field in fields)
			{
				if (field == AnalysesFields.Reportable)
				{
					// A stored 0 is selected as 1 and any other value as 0, and the loop near the
					// end turns this into a boolean.
					query.AddSelect(string.Format("(CASE WHEN {0} = 0 THEN 1 ELSE 0 END) AS {1}", 
						_analysisFieldsMap[field],
						AnalysesFields.Reportable.GetTitle()));
					continue;
				}
				if (field == AnalysesFields.Invoicable)
				{
					query.AddSelect(string.Format("(CASE WHEN {0} = 0 THEN 1 ELSE 0 END) AS {1}",
						_analysisFieldsMap[field],
						AnalysesFields.Invoicable.GetTitle()));
					continue;
				}

				analysesSource.GetField(_analysisFieldsMap[field], field.GetTitle(), false, false)
							  .Select();
			}

			// Passing the shared parameters lets userId bind with the main query. Since matrices
			// is null, no matrix join is added, while code limiting and state filtering stay on.
			await AddAvailableAnalysesCodesClause(query, parameters, null, false, false);

			sgTestsSource.GetField("ACODE", "groupCode", false, false)
						 .Select();

			// SGANUM is only sorted, not selected, so each group's list keeps its members in
			// stored order after the GroupBy.
			sgTestsSource.GetField("SGANUM", null, false, false)
			   .Sort("ASC");

			// Oracle upper-cases the unquoted groupCode alias, so the grouping key must match that
			// casing.
			var groupBy = IsOracle ? "GROUPCODE" : "groupCode";

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var dictionaries = (await connection.QueryAsync(query.ToString(), parameters))
				.ToList()
				.Select(x => (JObject)JToken.FromObject(x))
				.ToList()
				.GroupBy(j => j[groupBy])
				.ToDictionary(x => x.Key.ToString(), x => x.ToList());

				foreach (var analysesCollection in dictionaries)
				{
					if (IsOracle)
					{
						foreach (var analysis in analysesCollection.Value)
						{
							foreach (var field in fields.Select(x => x.GetTitle()))
							{
								// A title already in mapped casing is kept, and only its
								// upper-cased copy is renamed, so the JSON keys match SQL
								// Server's.
								if (analysis.ContainsKey(field)) continue;
								if (analysis.ContainsKey(field.ToUpperInvariant()))
								{
									analysis.Add(field, analysis[field.ToUpperInvariant()]);
									analysis.Remove(field.ToUpperInvariant());
								}
							}
						}
					}

					foreach (var analysis in analysesCollection.Value)
					{
						analysis.Add("analysisType", 
							analysis[AnalysisMapping.Map[AnalysisField.Acode].WebName].ToString()
								.ToAnalysisType()
								.GetTitle());
						foreach (var field in new[] {AnalysesFields.Reportable, AnalysesFields.Invoicable})
						{
							if (!analysis.ContainsKey(field.GetTitle())) continue;
							var val = analysis[field.GetTitle()].ToString();
							// "0" becomes false, and any other text becomes true.
							analysis[field.GetTitle()] = val != null ? val != "0" : (bool?)null;
						}
					}
				}

				return dictionaries;
			}
		}

		/// <summary>
		/// Every mapped analysis column, under its query alias, for the analyses of the given
		/// samples, or for exactly the given sample and analysis pairs when they are passed. Only
		/// analyses the user may see are read.
		/// </summary>
		public async Task<IEnumerable<IDictionary<string, object>>> GetAnalysesSyncInfoAsync(
			IEnumerable<string> sampleIds, SampleSyncFilter sampleSyncFilter = null,
			IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId = null)
		{
			var parameters = new DynamicParameters();
			var query = new QBuilder(parameters, IsOracle);
			var source = query.AddSource("ANALYSIS", "a");

			// Every mapped column except Comment is selected under its query alias.
			foreach (var fieldMap in AnalysisMapping.Map.Where(x => x.Key != AnalysisField.Comment))
			{
				source.GetField(fieldMap.Value.ColumnName, fieldMap.Value.QueryAlias).Select();
			}

			if (sampleAnalysisId != null)
			{
				// An empty pair list returns at once with no query. A null pair list falls back to
				// the sampleIds filter.
				if (!sampleAnalysisId.Any())
				{
					return Enumerable.Empty<IDictionary<string, object>>();
				}

				query.GetFilter().AddExpression(GenerateWhereStatement(parameters, sampleAnalysisId, "a"));
			}
			else
			{
				query.GetFilter().AddIn(source.GetField("SAMPNO"), sampleIds);
			}

			// The expression refers to alias "a" and @UserId, which match the source alias and the
			// parameter added below.
			query.GetFilter().AddExpression(OwnershipsQGen.GetAnlOwnSql("a", "@UserId"));
			parameters.Add("@UserId", _applicationContext.UserId);

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var sql = query.ToString();
				var rows = await connection.QueryAsync(IsOracle ? sql.ConvertToOracle() : sql, parameters);

				if (IsOracle)
					return rows.Select(s => (IDictionary<string, object>)NormalizeRecord((IDictionary<string, object>)s)).ToArray();

				return rows.Select(k => (IDictionary<string, object>)k).ToArray();
			}
		}

		/// <summary>
		/// Appends the available-analyses template to the query's filter after filling its three
		/// placeholders.
		/// </summary>
		private async Task AddAvailableAnalysesCodesClause(QBuilder query, DynamicParameters dynamicParameters, IEnumerable<string> matrices = null, bool disableAcodeLimiting = false, bool disableStateFiltering = false)
		{
			var sqlBase = getAvailableAnalysesCodesQuery;
			// Requires a user id, since .Value throws when UserId has no value.
			dynamicParameters.Add("userId", _applicationContext.UserId.Value);

			// Keeps analyses whose current state is an active ANALYSIS state. Every state passes
			// when no SYSMGR row turns state management on.
			var stateClause = disableStateFiltering ? string.Empty : "AND (a.CURRENT_STATE IN (SELECT StateName FROM StateMaster WHERE ObjectType = 'ANALYSIS' AND Active = -1) OR NOT EXISTS (SELECT 1 FROM SYSMGR WHERE SYSMGROPT = 'STATE_MGMT_ON' AND SYSMGRBVAL = -1))";
			var matrixClause = string.Empty;
			var aCodeLimitingClause = string.Empty;

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				if (!disableAcodeLimiting)
				{
					var aCodeLimitingSetting = await connection.ExecuteScalarAsync<string>($"SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SL_ACODE_LIMITING'");
					// The setting is a comma list of prefixes. "AB, CD" yields two clauses, ACODE
					// NOT LIKE 'AB%' and ACODE NOT LIKE 'CD%'.
					var limitingAcodes = string.IsNullOrEmpty(aCodeLimitingSetting) ? Enumerable.Empty<string>() : aCodeLimitingSetting.Split(',').Select(x => x.Trim());

					foreach (var aCode in limitingAcodes)
					{
						aCodeLimitingClause += $" AND a.ACODE NOT LIKE '{QueryUtils.EscapeSymbolsForVarchar(aCode)}%'";
					}
				}

				if (matrices != null && matrices.Any())
				{
					// The matrix join and filter are added only when matrices are given and the
					// FILTER_BY_MATRIX value is nonzero.
					var matrixSetting = await connection.ExecuteScalarAsync<int>("SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'FILTER_BY_MATRIX'");

					if (matrixSetting != 0)
					{
						query.AddSource(QJoin.Left, "ANL_MATRIX", "am", $"a.ACODE = am.ACODE");
						dynamicParameters.Add("matrices", matrices);
						matrixClause = " AND am.MATRIX IN @matrices";
					}
				}
			}

			// Each placeholder is replaced even with an empty string, so no literal placeholder
			// reaches the SQL.
			sqlBase = sqlBase.Replace("{stateClause}", stateClause);
			sqlBase = sqlBase.Replace("{matrixClause}", matrixClause);
			sqlBase = sqlBase.Replace("{aCodeLimitingClause}", aCodeLimitingClause);

			// Conversion runs after all replacements so the inserted clauses are converted too.
			sqlBase = IsOracle ? QueryUtils.ConvertToOracle(sqlBase) : sqlBase;
			query.GetFilter().AddExpression(sqlBase);
		}

		private Dictionary<string, object> NormalizeRecord(IDictionary<string, object> record)
		{
			// Values are normalized with the connection's time-zone offset in minutes, then copied
			// into a case-insensitive dictionary.
			return new Dictionary<string, object>(record.Normalize(_applicationContext.ConnectionInfo.TimeZoneInMinutes), StringComparer.InvariantCultureIgnoreCase);
		}
	}
}
