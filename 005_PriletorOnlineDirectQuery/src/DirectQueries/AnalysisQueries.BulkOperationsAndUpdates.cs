/*
 * Builds and runs SQL for analysis rows: bulk invalidate, reorder and scratch operations,
 * single-analysis updates, code lookups and paged pick lists. The bulk methods execute nothing
 * themselves. They queue statements in a caller-owned QBulk and add their parameters to its shared
 * DynamicParameters, and GenerateWhereStatement supplies the OR-joined sample/analysis predicate
 * that each queued statement reuses. The Generate...Script methods likewise only return SQL text
 * and fill the caller's parameters; UpdateAsync is what runs GenerateUpdateScript. The remaining
 * methods open their own connection per call and switch the SQL to Oracle syntax when IsOracle is
 * set.
 */
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models;
using Priletor.Online.Models.AnalysisModels;
using Priletor.Online.Models.Enums;
using Priletor.Online.Models.Filters.SampleLogin;
using Priletor.Online.Models.PickListModels;
using Priletor.Online.Models.ResultModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ConfigurationConstants = Priletor.Online.Common.Utils.ConfigurationConstants;
using System.Linq.Expressions;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	public partial class AnalysisQueries : IAnalysisQueries
	{
		/// <summary>
		/// Invalidates Analysis
		/// </summary>
		/// <param name="qBulk">adds queries into this instance</param>
		/// <param name="sampleAnalysisId">list of sample ids and the analysis ids</param>
		public void BulkOperationInvalidate(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId)
		{
			// An empty or null sequence returns before anything is queued, so qBulk gains no
			// statement and no parameter. The sequence is enumerated several times here and in
			// GenerateWhereStatement, so it must yield the same pairs on every pass.
			if (sampleAnalysisId is null || !sampleAnalysisId.Any())
			{
				return;
			}

			// Building the predicate also adds its sampleId/analysisId values to
			// qBulk.DynamicParameters. The query text and its values therefore end up in the same
			// shared parameter set.
			var qAnal = SqlBulkOperationInvalidate
								 + GenerateWhereStatement(qBulk.DynamicParameters, sampleAnalysisId);

			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			// The current user name is added to the shared parameters as userName2 for the
			// statements queued in qBulk.
			qBulk.DynamicParameters.AddDynamicParams(new { userName2 = _applicationContext.UserName });
		}

		/// <summary>
		/// Re-order analysis
		/// </summary>
		/// <param name="qBulk">adds queries into this instance</param>
		/// <param name="sampleAnalysisId">list of sample ids and the analysis ids</param>
		public void BulkOperationReorder(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId)
		{
			if (sampleAnalysisId is null || !sampleAnalysisId.Any())
			{
				return;
			}

			// The predicate is built once and reused by all four queued statements. They therefore
			// share one set of sampleId/analysisId parameters instead of adding a new set per
			// statement.
			var whereStatements = GenerateWhereStatement(qBulk.DynamicParameters, sampleAnalysisId);

			var qAnal = SqlBulkOperationReorder + whereStatements;

			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			// Unlike the scratch and invalidate operations, the reorder operation also supplies
			// the current Hsec value, as hSec1.
			qBulk.DynamicParameters.AddDynamicParams(new { userName2 = _applicationContext.UserName, hSec1 = _applicationContext.Hsec });

			// After the reorder statement, the dependent rows for the same pairs are deleted from
			// RESULT, NTRLTS and REPLICATEGRAPHCONFIG, in that queued order. The predicate uses
			// bare SAMPNO and ACODE, so each of these tables is matched on those columns.
			qAnal = $@"DELETE FROM RESULT WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			qAnal = $@"DELETE FROM NTRLTS WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			qAnal = $@"DELETE FROM REPLICATEGRAPHCONFIG WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);
		}

		/// <summary>
		/// Queues the scratch statement and the same three dependent-row deletes as
		/// BulkOperationReorder, but supplies only userName2.
		/// </summary>
		public void BulkOperationScratch(QBulk qBulk, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId)
		{
			if (sampleAnalysisId is null || !sampleAnalysisId.Any())
			{
				return;
			}

			var whereStatements = GenerateWhereStatement(qBulk.DynamicParameters, sampleAnalysisId);

			var qAnal = SqlBulkOperationScratch + whereStatements;

			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			qBulk.DynamicParameters.AddDynamicParams(new { userName2 = _applicationContext.UserName });

			qAnal = $@"DELETE FROM RESULT WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			qAnal = $@"DELETE FROM NTRLTS WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);

			qAnal = $@"DELETE FROM REPLICATEGRAPHCONFIG WHERE {whereStatements}";
			qBulk.Add(IsOracle ? QueryUtils.ConvertToOracle(qAnal) : qAnal);
		}

		/// <summary>
		/// Gets query parameters to make '... WHERE SAMPNO = ... AND ACODE = ... OR ...' statement
		/// </summary>
		/// <param name="params">Adds here parameters to append to the given 'WHEER ...' statement</param>
		/// <param name="sampleAnalysisId">list of sample ids and the analysis ids</param>
		/// <param name="analysisAlias">Analysis table alias eg. a.SAMPNO, a.ACODE</param>
		private string GenerateWhereStatement(DynamicParameters @params, IEnumerable<(string sampleId, string analysisId)> sampleAnalysisId, string analysisAlias = null)
		{
			// With an alias such as "a", the predicate reads "a.SAMPNO = ... AND a.ACODE = ...". A
			// null or empty alias leaves the column names bare.
			if (!string.IsNullOrEmpty(analysisAlias))
			{
				analysisAlias += ".";
			}

			var sb = new StringBuilder();
			foreach (var pair in sampleAnalysisId)
			{
				// QueryUtils.Param stores each value in @params and returns the placeholder text,
				// in the database's syntax, that is written into the predicate.
				var paramSampleId = QueryUtils.Param(@params, "sampleId", pair.sampleId, IsOracle);
				var paramAnalysisId = QueryUtils.Param(@params, "analysisId", pair.analysisId, IsOracle);

				sb.AppendLine($@"{analysisAlias}SAMPNO = {paramSampleId} AND {analysisAlias}ACODE = {paramAnalysisId}");
				// Every pair except the final one is followed by OR. Two pairs give "SAMPNO = p1
				// AND ACODE = p2 OR SAMPNO = p3 AND ACODE = p4". Because AND binds tighter than OR
				// in SQL, each line matches one sample-analysis row. Last() walks the sequence
				// again on every iteration.
				if (pair != sampleAnalysisId.Last())
				{
					sb.AppendLine("OR");
				}
			}

			// An empty sequence yields an empty string, which is why the bulk callers return early
			// on empty input.
			return sb.ToString();
		}

		/// <summary>
		/// Gets the origin analysis data
		/// </summary>
		/// <param name="sampleId"></param>
		/// <param name="analysisId"></param>
		/// <param name="addFields">code of field to add to resulted object, available values are listed in <see cref="NtrResultField"/></param>
		/// <returns>analysisOrigin object</returns>
		public async Task<IDictionary<string, object>> GetOriginAsync(string sampleId, string analysisId, IEnumerable<string> addFields = null)
		{
			// The origin record is read by GetInfoAsync, with the same time-zone normalising.
			return await GetInfoAsync(addFields, analysisId, sampleId);
		}

		/// <summary>
		/// A date earlier than ConfigurationConstants.MinValidDate is replaced with null. A missing
		/// key or a null value leaves the dictionary untouched. Any other non-null value is cast to
		/// DateTime, so a value of a different type throws InvalidCastException.
		/// </summary>
		private void AlignDate(IDictionary<string, object> dict, string fieldName)
		{
			if (dict.ContainsKey(fieldName) && dict[fieldName] != null && (DateTime)dict[fieldName] < ConfigurationConstants.MinValidDate)
			{
				dict[fieldName] = null;
			}
		}

		/// <summary>
		/// Returns an INSERT when isNew is true and an UPDATE otherwise, both targeting the
		/// analysis table, with every value bound through dynamicParameters. useMapping chooses how
		/// the keys of fieldValues are read: as query aliases of AnalysisMapping, or as titles of
		/// AnalysisEditableField.
		/// </summary>
		public string GenerateUpdateScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, IDictionary<string, object> fieldValues,
			bool isNew, bool useMapping)
		{
			var builder = new QUpdater(dynamicParameters, IsOracle, ExplorerTable.Analysis.GetTitle(), isNew ? MergeType.Insert : MergeType.Update);

			// The Hsec, modifying user and modification date are set before any caller field. The
			// date is a database expression in the connection's time zone, not a bound value.
			builder.AddChange(AnalysisMapping.Map[AnalysisField.Hsec].ColumnName, _applicationContext.Hsec, false);
			builder.AddChange(AnalysisMapping.Map[AnalysisField.Amoduser].ColumnName, _applicationContext.UserName, false);
			builder.AddExpression(AnalysisMapping.Map[AnalysisField.Amoddate].ColumnName,
			QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));

			// The parameter names returned for the keys are reused later, inside the ANL_LIST and
			// ANUM sub-selects.
			var paramSampleId = builder.AddKey(AnalysisMapping.Map[AnalysisField.Sampno].ColumnName, sampleId);
			var paramAnalysisId = builder.AddKey(AnalysisMapping.Map[AnalysisField.Acode].ColumnName, analysisId);

			// The key columns are also set as changed values, so an INSERT writes SAMPNO and ACODE
			// into the new row.
			builder.AddChange(AnalysisMapping.Map[AnalysisField.Sampno].ColumnName, sampleId, false);
			builder.AddChange(AnalysisMapping.Map[AnalysisField.Acode].ColumnName, analysisId, false);

			if (useMapping)
			{
				var mapping = new FieldMapping<AnalysisField>(FieldMapType.QueryAlias, FieldMapType.ColumnName, AnalysisMapping.Map);

				var analysisFields = new List<AnalysisField>
				{
					AnalysisField.Hsec,
					AnalysisField.Amoduser,
					AnalysisField.Amoddate,
				};

				// Keys with no mapping are skipped. Keys that map to the three audit fields are
				// also skipped, so the values set above cannot be overridden by fieldValues.
				foreach (var field in fieldValues)
				{
					var mappingField = mapping[field.Key];
					if (!mappingField.HasValue || analysisFields.Contains(mappingField.Value))
					{
						continue;
					}

					builder.AddChange(AnalysisMapping.Map[mappingField.Value].ColumnName, field.Value, false);
				}

				// For a new row, each of the six listed columns that the caller did not supply is
				// copied from the ANL_LIST entry with the same ACODE, through a sub-select.
				if (isNew)
				{
					var analysisListRequestTables = new List<AnalysisField>
					{
						AnalysisField.Adept,
						AnalysisField.Price,
						AnalysisField.RltType,
						AnalysisField.Rlt2Type,
						AnalysisField.QualType,
						AnalysisField.Siform,
					};

					foreach (var analysisField in analysisListRequestTables)
					{
						if (!fieldValues.ContainsKey(AnalysisMapping.Map[analysisField].QueryAlias))
						{
							builder.AddExpression(AnalysisMapping.Map[analysisField].ColumnName, $"(SELECT {AnalysisMapping.Map[analysisField].ColumnName} FROM ANL_LIST WHERE ACODE = {paramAnalysisId})", false);
						}
					}

					// If ANUM is not supplied, it becomes one more than the sample's highest ANUM.
					// Existing values 1, 2 and 3 give 4. A sample with no analyses gives
					// COALESCE(NULL, 0) + 1 = 1.
					if (!fieldValues.ContainsKey(AnalysisMapping.Map[AnalysisField.Anum].QueryAlias))
					{
						builder.AddExpression(AnalysisMapping.Map[AnalysisField.Anum].ColumnName, $"(SELECT COALESCE(MAX(ANUM),0)+1 FROM ANALYSIS WHERE SAMPNO = {paramSampleId})", false);
					}
				}
			}
			else
			{
				// On this path every update also clears the validation date and validation user.
				// Each key of fieldValues is looked up by title in AnalysisEditableField; unknown
				// or UNKNOWN keys are skipped, and matching keys are written to the column named
				// by GetTitle2.
				builder.AddChange(AnalysisMapping.Map[AnalysisField.Avaldate].ColumnName, null);
				builder.AddChange(AnalysisMapping.Map[AnalysisField.Avaluser].ColumnName, null);

				foreach (var field in fieldValues)
				{
					if (!EnumUtils.TryGetByTitle<AnalysisEditableField>(field.Key, out var analysisField)
						|| analysisField == AnalysisEditableField.UNKNOWN)
					{
						continue;
					}

					builder.AddChange(analysisField.GetTitle2(), field.Value);
				}
			}

			return builder.ToString();
		}

		public async Task UpdateAsync(string sampleId, string analysisId, IDictionary<string, object> fieldValues)
		{
			// A null or empty input becomes an empty dictionary, so the script can still be
			// generated. The update then only sets the audit columns and clears the validation
			// columns.
			if (fieldValues == null || fieldValues.Count == 0)
			{
				fieldValues = new Dictionary<string, object>();
			}

			var qParams = new DynamicParameters();

			// isNew is false and useMapping is false, so this is an UPDATE that goes through the
			// AnalysisEditableField path.
			var sql = GenerateUpdateScript(qParams, sampleId, analysisId, fieldValues, false, false);

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();
				await connection.ExecuteAsync(sql, qParams);
				connection.Close();
			}
		}

		public string GenerateUpdateStatusScript(DynamicParameters dynamicParameters, string sampleId, string analysisId, AnalysisStatus analysisStatus)
		{
			// Sets only the status (stored as its integer value), the modification date and the
			// modifying user for one SAMPNO/ACODE key. The SQL is returned for the caller to run
			// with dynamicParameters.
			var builder = new QUpdater(dynamicParameters, IsOracle, "ANALYSIS", MergeType.Update);

			builder.AddChange("ASTATUS", (int)analysisStatus, false);
			builder.AddExpression("AMODDATE", QueryUtils.GetCurrentDateInTimezone(_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle));
			builder.AddChange("AMODUSER", _applicationContext.UserName, false);

			builder.AddKey("SAMPNO", sampleId);
			builder.AddKey("ACODE", analysisId);

			return builder.ToString();
		}

		/// <summary>
		/// Updates status for an analysis
		/// </summary>
		public async Task UpdateStatusAsync(string sampleId, string analysisId, AnalysisStatus status)
		{
			using (IDbConnection connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();

				// The two branches differ only in the parameter prefix, ":" for Oracle and "@"
				// otherwise. The modification date is inlined as a database expression in both.
				if (IsOracle)
				{
					await connection.ExecuteAsync($@"UPDATE ANALYSIS SET ASTATUS = :status, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(
						_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = :userName WHERE SAMPNO = :sampleId AND ACODE = :analysisId", new
						{
							sampleId,
							analysisId,
							status = (int)status,
							userName = _applicationContext.UserName,
						});
				}
				else
				{
					await connection.ExecuteAsync($@"UPDATE ANALYSIS SET ASTATUS = @status, AMODDATE = {QueryUtils.GetCurrentDateInTimezone(
						_applicationContext.ConnectionInfo.TimeZoneInMinutes, _applicationContext.ConnectionInfo.IsOracle)}, AMODUSER = @userName WHERE SAMPNO = @sampleId AND ACODE = @analysisId", new
						{
							sampleId,
							analysisId,
							status = (int)status,
							userName = _applicationContext.UserName,
						});
				}

				connection.Close();
			}
		}

		public async Task<PickListTypeModel> GetRltOrQualTypeAsync(string aCode)
		{
			using (IDbConnection connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				// The column aliases match the PickListTypeModel properties. An ACODE with no
				// ANL_LIST row yields the type's default value.
				var sql = @"SELECT RLT_TYPE AS Result, RLT2_TYPE AS SecondaryResult, QUAL_TYPE AS Qualifier FROM ANL_LIST WHERE ACODE = @aCode";

				sql = _applicationContext.ConnectionInfo.IsOracle
					? QueryUtils.ConvertToOracle(sql) : sql;
				connection.Open();

				return await connection.QueryFirstOrDefaultAsync<PickListTypeModel>(sql, new { aCode });
			}
		}

		/// <summary>
		/// The WHEN branches are tested in order, so a '#' code returns 0 before any RLT_TYPE
		/// check. For a plain code, an empty or null RLT_TYPE gives 1, 'PICKLIST-INC...' gives 1,
		/// and 'PICKLIST' gives 0.
		/// </summary>
		private string isFreeInputAnalysisQuery => @"
SELECT
  CASE
    WHEN al.ACODE LIKE '#%' THEN 0 -- group analysis, no edit
    WHEN al.ACODE LIKE '$%' OR al.ACODE LIKE '@%' OR al.ACODE LIKE '!%' THEN 1 -- multi, bottle or narrative analysis, always free input
    WHEN NULLIF(al.RLT_TYPE, '') IS NULL OR al.RLT_TYPE LIKE 'PICKLIST-INC%' OR al.RLT_TYPE LIKE 'LIST-INC%' THEN 1 -- single analysis, allow free input
    ELSE 0 -- single analysis, not allow free input
  END AS FreeInputResult
FROM ANL_LIST al
WHERE al.ACODE = @aCode";

		/// <summary>
		/// Returns null when the code has no ANL_LIST row. Otherwise the 0 or 1 produced by the
		/// CASE is read as false or true.
		/// </summary>
		public async Task<bool?> IsFreeInputAnalysis(string aCode)
		{
			using (var connection= _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				return await connection.QueryFirstOrDefaultAsync<bool?>(
					IsOracle ? QueryUtils.ConvertToOracle(isFreeInputAnalysisQuery) : isFreeInputAnalysisQuery,
					new { aCode }
				);
			}
		}

		public async Task<IEnumerable<AnalysisListSyncModel>> GetAnalysisListSyncInfoAsync(DateTime? modified)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				var builder = new StringBuilder();
				builder.AppendLine(
				"SELECT ACODE, ANAME, AUNIT, AMDL, ADEPT, AREF, APRICE, REPALL, RLT_TYPE AS RLTTYPE, RLT2_TYPE AS RLTTYPE2, QUAL_TYPE AS QUALTYPE, MODDATE FROM ANL_LIST ");
				// A null modified returns every ANL_LIST row; otherwise only rows with MODDATE
				// strictly after it are returned. Ordering by MODDATE puts the latest change last.
				if (modified.HasValue)
				{
					builder.AppendLine(" WHERE MODDATE > @modified");
				}
				builder.AppendLine("ORDER BY MODDATE");
				var sql = builder.ToString();

				sql = _applicationContext.ConnectionInfo.IsOracle
					? QueryUtils.ConvertToOracle(sql) : sql;

				connection.Open();

				return await connection.QueryAsync<AnalysisListSyncModel>(sql, new
				{
					modified
				});
			}
		}

		public async Task<IEnumerable<AnalysisBaseModel>> GetBasesByIds(IEnumerable<string> analysisIds)
		{
			// An empty sequence returns without touching the database. A null sequence throws from
			// Any().
			if (!analysisIds.Any())
			{
				return Enumerable.Empty<AnalysisBaseModel>();
			}

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				// HACK around IN because it is limited to 1000 items
				if (analysisIds.Count() <= ConfigurationConstants.MAXIMUM_VALUES_NUMBER_OF_IN_CLAUSE)
				{
					// Dapper expands the analysisIds list parameter into an IN list, one value per
					// element.
					return await connection.QueryAsync<AnalysisBaseModel>(
								IsOracle
									? "SELECT ACODE AS AnalysisCode, ANAME AS AnalysisName, APRICE as AnalysisAprice FROM ANL_LIST WHERE ACODE IN :analysisIds"
									: "SELECT ACODE AS AnalysisCode, ANAME AS AnalysisName, APRICE as AnalysisAprice FROM ANL_LIST WHERE ACODE IN @analysisIds",
								new { analysisIds }
							);
				}
				else
				{
					// Above the limit, QueryUtils.SplitInExpression builds the ACODE predicate,
					// with its values added to qParams, instead of using one list parameter.
					var qParams = new DynamicParameters();
					var sql = "SELECT ACODE AS AnalysisCode, ANAME AS AnalysisName, APRICE as AnalysisAprice FROM ANL_LIST WHERE " + QueryUtils.SplitInExpression("ACODE", "analysisIds", analysisIds.Select(r => (object)r), qParams, IsOracle);

					return await connection.QueryAsync<AnalysisBaseModel>(sql, qParams);
				}
			}
		}

		public async Task<PageResponse<AnalysisCodeModel>> GetAnalysesCodesPageAsync(int skip, int take, AnalysisCodeTypeFilter filter, AnalysisCodeTypeFields? sortField, SortOrder sortOrder)
		{
			var qParams = new DynamicParameters(new { skip, take });
			var qb = new QBuilder(qParams, _applicationContext.ConnectionInfo.IsOracle);

			var source = qb.AddSource("ANL_LIST", "a");
			// Rows are always sorted by ACODE in the given sortOrder.
			var aCodeField = source.GetField("ACODE", "AnalysisCode", nullIfEmpty: false).Select().Sort(sortOrder.GetTitle());

			// Available ACODEs filter
			if (filter is null)
			{
				await AddAvailableAnalysesCodesClause(qb, qParams);
			}
			else
			{
				await AddAvailableAnalysesCodesClause(qb, qParams, filter.Matrices, filter.DisableAcodeLimiting, filter.DisableStateFiltering);
			}

			// Custom filter
			if (!string.IsNullOrEmpty(filter?.AnalysisCode))
			{
				qb.GetFilter().AddLike(aCodeField, filter.AnalysisCode);
			}

			if (filter?.SelectedAnalysisCodes != null
				&& filter.SelectedAnalysisCodes.Any())
			{
				qb.GetFilter().AddIn(aCodeField, filter.SelectedAnalysisCodes);
			}
			
			// Group analyses, whose codes start with '#', are excluded only when a filter is given
			// and IncludeGroupAnalyses is false. A null filter includes them.
			if (filter != null && !filter.IncludeGroupAnalyses)
			{
				qb.GetFilter().AddExpression("a.ACODE NOT LIKE '#%'");
			}

			// Each returned row carries the overall Total, so TotalCount is read from the first
			// row. An empty page reports 0.
			var sql = qb.WrapTotal().WrapPaging().ToString();

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();

				var result = await connection.QueryAsync<AnalysisCodeModel>(sql, qParams);

				return new PageResponse<AnalysisCodeModel>(skip, take)
				{
					TotalCount = result.Any() ? result.First().Total : 0,
					PageItems = result,
				};
			}
		}

		public async Task<PageResponse<DepartmentNameModel>> GetAnalysesDepartmentsPageAsync(int skip, int take, DepartmentNameFilter filter, DepartmentFields? sortField, SortOrder sortOrder)
		{
			var qParams = new DynamicParameters(new { skip, take });
			var qb = new QBuilder(qParams, _applicationContext.ConnectionInfo.IsOracle);

			var source = qb.AddSource("CIM_Departments", "d");
			var nameField = source.GetField("Department", "Name", nullIfEmpty: false).Select().Sort(sortOrder.GetTitle());

			// Custom filter
			if (!string.IsNullOrEmpty(filter?.Name))
			{
				qb.GetFilter().AddLike(nameField, filter.Name);
			}

			if (filter?.SelectedNames != null
				&& filter.SelectedNames.Any())
			{
				qb.GetFilter().AddIn(nameField, filter.SelectedNames);
			}

			// UseDistinct collapses repeated department names before the total and the paging are
			// applied.
			var sql = qb.UseDistinct().WrapTotal().WrapPaging().ToString();

			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{
				connection.Open();

				var result = await connection.QueryAsync<DepartmentNameModel>(sql, qParams);

				return new PageResponse<DepartmentNameModel>(skip, take)
				{
					TotalCount = result.Any() ? result.First().Total : 0,
					PageItems = result,
				};
			}
		}

		public async Task<bool> SampleAnalysisExists(string sampNo, string aCode)
		{
			using (var connection = _connectionFactory.GetConnection(_applicationContext.ConnectionInfo))
			{

				var sql = @"SELECT 1 FROM ANALYSIS WHERE SAMPNO = @sampNo AND ACODE = @aCode";
				sql = _applicationContext.ConnectionInfo.IsOracle
					? QueryUtils.ConvertToOracle(sql) : sql;

				// SELECT 1 maps to true when the row exists. No row gives null, which is turned
				// into false.
				var result = await connection.QueryFirstOrDefaultAsync<bool?>(sql, new { sampNo, aCode });
				return result ?? false;
			}
		}

		public async Task<IEnumerable<JObject>> GetAvailableAnalysesList(PageRequest<AnalysesFilter> request, IEnumerable<SpecMasterModel> specs = null)
		{
			// The available analyses are read by GetAnalysesTask, which loads the specifications
			// itself and applies the availability, ownership and code-limiting clauses.
			return await GetAnalysesTask(request);
		}
	}
}
