/*
 * Builds and runs paged SQL queries that return the distinct values of one field as Id, Value and
 * a total row count, so a filter pick-list can be filled on Oracle or SQL Server. A field title
 * selects a base query template. Its <filterString> placeholder is then replaced either by a text
 * or blank filter (GetQueryFromBase) or by an exact-value list (ApplyInclusionFilter). The
 * <fromDual> placeholder is resolved for the provider, and the SQL is placed into the <InnerSql>
 * slot of OraclePaging or SqlPaging before Dapper runs it with Limit and Offset. Each call opens
 * its own connection from connectionFactory, using the connection info and user id held by
 * applicationContext.
 */
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Utils;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Enums;
using Priletor.Online.Models.SampleModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Priletor.Online.DirectQuery.DirectQueries
{
	public class FieldValueQueries : IFieldValueQueries
	{
		/// <summary>
		/// Supplies the connection info that decides the provider and the current UserId that
		/// ownership-restricted templates need.
		/// </summary>
		private readonly IApplicationContext applicationContext;
		private readonly IConnectionFactory connectionFactory;

		/// <summary>
		/// Evaluated on every access, so it follows whatever ConnectionInfo the context holds at
		/// call time. It selects the paging template, the &lt;fromDual&gt; text, the Oracle SQL
		/// conversion and the provider flag passed to the LIKE and IN builders.
		/// </summary>
		private bool IsOracle => applicationContext.ConnectionInfo.Provider == DbProvider.Oracle;

		public FieldValueQueries(IApplicationContext applicationContext, IConnectionFactory connectionFactory)
		{
			this.applicationContext = applicationContext;
			this.connectionFactory = connectionFactory;
		}

		private readonly string sqlDepartments = $@"
SELECT DISTINCT t.Id as Id, t.Department as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    d.Id,
    d.Department
  FROM
    CIM_DepartmentGroups g
    JOIN CIM_Departments d ON g.DepartmentId = d.Id
  WHERE
{OwnershipsQGen.GetDeptOwnSql("g", "@UserId")}
  UNION ALL SELECT NULL, NULL <fromDual>
) t
<filterString>
GROUP BY t.Id, t.Department
ORDER BY t.department ASC
";

		/// <summary>
		/// Shared pattern of most templates: the inner query lists values plus one extra NULL row
		/// from UNION ALL, so a blank option exists. GROUP BY merges duplicates, and COUNT(*)
		/// OVER() is evaluated after grouping, giving every row the group count before paging.
		/// Example: codes A and B plus the added NULL give three rows, each with Total 3.
		/// </summary>
		private const string sqlLocationCode = @"
SELECT DISTINCT t.LocationCode as Id, t.LocationCode as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    clc.LocationCode AS LocationCode
  FROM CIM_LocationCodes clc
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.LocationCode
ORDER BY t.LocationCode ASC
";

		/// <summary>
		/// Empty LOGBATCH strings are turned into NULL, so they join real NULLs and the added NULL
		/// row in one group. For example, values '', NULL and 'X' yield just two entries: NULL and
		/// X.
		/// </summary>
		private const string sqlLogBatch = @"
SELECT DISTINCT t.logBatch as Id, t.logBatch AS Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    CASE WHEN s.LOGBATCH = '' THEN NULL ELSE s.LOGBATCH END AS logBatch
  FROM SAMPLE s
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.logBatch
ORDER BY t.logBatch ASC
";

		/// <summary>
		/// Adds GRPID values from GROUPHEADER into the same logBatch column. Batch names from both
		/// tables therefore share one list, and a name present in both collapses into one entry in
		/// the GROUP BY.
		/// </summary>
		private const string sqlExtendedLogBatch = @"
SELECT DISTINCT t.logBatch as Id, t.logBatch AS Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    CASE WHEN s.LOGBATCH = '' THEN NULL ELSE s.LOGBATCH END AS logBatch
  FROM SAMPLE s
  UNION ALL
  SELECT DISTINCT
    CASE WHEN gh.GRPID = '' THEN NULL ELSE gh.GRPID END
  FROM GROUPHEADER gh
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.logBatch
ORDER BY t.logBatch ASC
";

		private const string sqlQaQcBatch = @"
SELECT DISTINCT t.qaqcBatch as Id, t.qaqcBatch as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    CASE WHEN bs.BATNAME = '' THEN NULL ELSE bs.BATNAME END AS qaqcBatch
  FROM BATHEAD bs
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.qaqcBatch
ORDER BY t.qaqcBatch ASC
";

		private const string sqlUsers = @"
SELECT DISTINCT t.userName as Id, t.userName as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    CASE WHEN uh.INITIALS = '' THEN NULL ELSE uh.INITIALS END AS userName
  FROM USERHEAD uh
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.userName
ORDER BY t.userName ASC
";

		private const string sqlGroups = @"
SELECT DISTINCT t.groupName as Id, t.groupName as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    CASE WHEN cug.GroupName = '' THEN NULL ELSE cug.GroupName END AS groupName
  FROM CIM_UserGroups cug
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.groupName
ORDER BY t.groupName ASC
";

		/// <summary>
		/// No NULL row is added here, which is why the callers pass withNull false for analysis
		/// codes.
		/// </summary>
		private const string sqlAnalysisCodes = @"
SELECT DISTINCT t.aCode as Id, t.aCode as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    cac.ACode AS aCode
  FROM CIM_AggrACode cac
) t
<filterString>
GROUP BY t.aCode
ORDER BY t.aCode ASC
";

		/// <summary>
		/// The inner query has no DISTINCT; the outer GROUP BY removes repeated sample numbers.
		/// There is no blank row, and the field is searched with withNull false.
		/// </summary>
		private const string sqlSampleId = @"
SELECT DISTINCT t.SampleId as Id, t.SampleId as Value, COUNT(*) OVER() AS Total FROM (
  SELECT
    s.SAMPNO AS SampleId
  FROM SAMPLE s
) t
<filterString>
GROUP BY t.SampleId
ORDER BY t.SampleId ASC
";

		private const string sqlResultMethod = @"
SELECT DISTINCT t.aRef as Id, t.aRef as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    r.AREF as aRef
  FROM RESULT r
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.aRef
ORDER BY t.aRef ASC
";

		private const string sqlSampleARef = @"
SELECT DISTINCT t.aRef as Id, t.aRef as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    r.AREF as aRef
  FROM ANALYSIS r
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.aRef
ORDER BY t.aRef ASC
";

		private const string sqlSampleRRef = @"
SELECT DISTINCT t.rRef as Id, t.rRef as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    r.AREF as rRef
  FROM RESULT r
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
GROUP BY t.rRef
ORDER BY t.rRef ASC
";

		/// <summary>
		/// With neither GROUP BY nor DISTINCT, every collection group row and the added NULL row
		/// are returned and counted as they are.
		/// </summary>
		private const string sqlCollectionGroupId = @"
SELECT t.Id as Id, t.Id as Value, COUNT(*) OVER() AS Total FROM (
  SELECT
    cg.Id as Id
  FROM CIM_CollectionGroups cg
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
ORDER BY t.Id ASC
";

		private const string sqlCollectionGroupName = @"
SELECT DISTINCT t.Name as Id, t.Name as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    cg.Name as Name
  FROM CIM_CollectionGroups cg
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
ORDER BY t.Name ASC
";

		/// <summary>
		/// Lists only pre-login groups whose STATUS is NULL or an empty string.
		/// </summary>
		private const string sqlPreLoginGroupName = @"
SELECT
t.PreLogGroupName as Id, t.PreLogGroupName as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    cg.PreLogGroupName as PreLogGroupName
  FROM SAMPRELOGINGRP cg
  WHERE NULLIF(STATUS,'') IS NULL
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
ORDER BY t.PreLogGroupName ASC";

		private const string sqlPreLoginGroupCategory = @"
SELECT
t.PreLogGroupCategory as Id, t.PreLogGroupCategory as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT
    cg.PreLogGroupCategory as PreLogGroupCategory
  FROM SAMPRELOGINGRP cg
  UNION ALL SELECT NULL <fromDual>
) t
<filterString>
ORDER BY t.PreLogGroupCategory ASC";

		/// <summary>
		/// Lists picklist items with PLNAME 'PSDEPT' and a non-zero PLITEMNO. No NULL row is added,
		/// so no blank entry appears unless PLITEM itself is blank.
		/// </summary>
		private const string sqlSampleDepartments = @"
SELECT DISTINCT
    t.PLITEM as Id,
    t.PLITEM as Value,
    COUNT(*) OVER() AS Total
FROM
    (SELECT PLITEM
    FROM PICKLISTS
    WHERE PLITEMNO <> 0 AND PLNAME = 'PSDEPT') t
<filterString>
ORDER BY t.PLITEM ASC
";

		private readonly string sqlDepartmentsWqm = $@"
SELECT DISTINCT t.aDept as Id, t.aDept as Value, COUNT(*) OVER() AS Total FROM (
  SELECT DISTINCT ADEPT AS aDept FROM ANL_LIST al
  WHERE
{OwnershipsQGen.GetAnlListOwnSql("al", "@UserId")}
) t
<filterString>
ORDER BY t.aDept ASC
";



		/// <summary>
		/// Requests for the WqManagerAnalysis page go to GetDistinctWqm. Every other page reaches
		/// the private four-argument overload, because C# prefers an overload that needs no default
		/// argument over this one.
		/// </summary>
		public async Task<IEnumerable<IdValueModel>> GetDistinct(string field, int skip, int take, FieldValueFilter filter, CustomizablePage page = CustomizablePage.Explorer)
		{
			if (page == CustomizablePage.WqManagerAnalysis)
			{
				return await GetDistinctWqm(field, skip, take, filter);
			}
			else
				return await GetDistinct(field, skip, take, filter);
		}

		/// <summary>
		/// The page argument is not used. The call resolves to the private four-argument overload
		/// for the same reason as in GetDistinct.
		/// </summary>
		public async Task<IEnumerable<IdValueModel>> GetIntersection(string field, int skip, int take, FieldValuesFilter filter, CustomizablePage page = CustomizablePage.Explorer)
		{
			return await GetIntersection(field, skip, take, filter);
		}

		/// <summary>
		/// Maps the field title to a template and a match expression, applies the single text
		/// filter, wraps the SQL in provider paging and returns the page as a list.
		/// </summary>
		private async Task<IEnumerable<IdValueModel>> GetDistinct(string field, int skip, int take, FieldValueFilter filter)
		{
			var result = new List<IdValueModel>();

			ExplorerCustomField fieldEnum = default;
			// The Boolean result of TryGetByTitle is not looked at. The switch works from
			// fieldEnum alone, and any value it does not list throws NotSupportedException.
			EnumUtils.TryGetByTitle<ExplorerCustomField>(field, out fieldEnum);

			using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
			{
				connection.Open();
				try
				{
					var sql = string.Empty;
					var parameters = new DynamicParameters();

					switch (fieldEnum)
					{
						case ExplorerCustomField.LocationCode:
							sql = GetQueryFromBase(parameters, sqlLocationCode, filter.Value, "t.LocationCode", filter.IsNull);
							break;
						case ExplorerCustomField.LogBatch:
							sql = GetQueryFromBase(parameters, sqlLogBatch, filter.Value, "t.logBatch", filter.IsNull);
							break;
						case ExplorerCustomField.ExtendedLogBatch:
							sql = GetQueryFromBase(parameters, sqlExtendedLogBatch, filter.Value, "t.logBatch", filter.IsNull);
							break;
						case ExplorerCustomField.QaqcBatch:
							sql = GetQueryFromBase(parameters, sqlQaQcBatch, filter.Value, "t.qaqcBatch", filter.IsNull);
							break;
						case ExplorerCustomField.SampleCollector:
						case ExplorerCustomField.LoginUser:
						case ExplorerCustomField.ValUser:
						case ExplorerCustomField.ModUser:
						case ExplorerCustomField.PreLoginBy:
							sql = GetQueryFromBase(parameters, sqlUsers, filter.Value, "t.userName", filter.IsNull);
							break;
						case ExplorerCustomField.Owner:
						case ExplorerCustomField.SReadOwner:
							sql = GetQueryFromBase(parameters, sqlGroups, filter.Value, "t.groupName", filter.IsNull);
							break;
						case ExplorerCustomField.AnalysisDepartment:
							// Supplies the @UserId that the ownership condition inside
							// sqlDepartments refers to.
							parameters.Add("UserId", applicationContext.UserId);
							sql = GetQueryFromBase(parameters, sqlDepartments, filter.Value, "t.department", filter.IsNull);
							break;
						case ExplorerCustomField.AnalysisCode:
							// Analysis codes and sample ids pass withNull false, which matches
							// their templates, since neither adds a blank row.
							sql = GetQueryFromBase(parameters, sqlAnalysisCodes, filter.Value, "t.aCode", false);
							break;
						case ExplorerCustomField.SampleId:
							sql = GetQueryFromBase(parameters, sqlSampleId, filter.Value, "t.sampleId", false);
							break;
						case ExplorerCustomField.ResultMethod:
							sql = GetQueryFromBase(parameters, sqlResultMethod, filter.Value, "t.aRef", filter.IsNull);
							break;
						case ExplorerCustomField.SampleARef:
							sql = GetQueryFromBase(parameters, sqlSampleARef, filter.Value, "t.aRef", filter.IsNull);
							break;
						case ExplorerCustomField.SampleRRef:
							sql = GetQueryFromBase(parameters, sqlSampleRRef, filter.Value, "t.rRef", filter.IsNull);
							break;
						case ExplorerCustomField.CollectionGroupId:
							sql = GetQueryFromBase(parameters, sqlCollectionGroupId, filter.Value, "t.Id", filter.IsNull);
							break;
						case ExplorerCustomField.CollectionGroupName:
							// On Oracle the match expression wraps Name in TO_CHAR before the
							// filter condition is built around it.
							sql = GetQueryFromBase(parameters, sqlCollectionGroupName, filter.Value, IsOracle ? "TO_CHAR(t.Name)" : "t.Name", filter.IsNull);
							break;
						case ExplorerCustomField.PreLoginGroupName:
							sql = GetQueryFromBase(parameters, sqlPreLoginGroupName, filter.Value, "t.PreLogGroupName", filter.IsNull);
							break;
						case ExplorerCustomField.PreLoginGroupCategory:
							sql = GetQueryFromBase(parameters, sqlPreLoginGroupCategory, filter.Value, "t.PreLogGroupCategory", filter.IsNull);
							break;
                        case ExplorerCustomField.SampleDepartment:
                            parameters.Add("userId", applicationContext.UserId);
                            sql = GetQueryFromBase(parameters, sqlSampleDepartments, filter.Value, "t.PLITEM", filter.IsNull);
                            break;
						default:
							throw new NotSupportedException();
					}

					if (sql.Length > 0)
					{
						// Oracle needs FROM Dual for the standalone NULL select, while SQL Server
						// takes no FROM there. The filtered query then becomes the inner query of
						// the provider's paging template.
						if (IsOracle)
							sql = OraclePaging.Replace("<InnerSql>", sql.Replace("<fromDual>", "FROM Dual"));
						else
							sql = SqlPaging.Replace("<InnerSql>", sql.Replace("<fromDual>", ""));

						// Example: skip 20 and take 10 return rows 21 to 30. On Oracle this is RN
						// > 20 and RN <= 30; on SQL Server it is OFFSET 20 ROWS FETCH NEXT 10 ROWS
						// ONLY.
						parameters.Add("@Limit", take);
						parameters.Add("@Offset", skip);

						// On Oracle the finished SQL is passed through ConvertToOracle before
						// execution. The same parameter bag carries the filter, user and paging
						// values.
						result = (await connection.QueryAsync<IdValueModel>(IsOracle ? sql.ConvertToOracle() : sql, parameters)).ToList();
					}
				}
				finally
				{
					// Runs even when the query throws; the using block then disposes the
					// connection.
					connection.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Follows the same flow as the private GetDistinct, but the filter is a list of exact
		/// values handled by ApplyInclusionFilter. No withNull flag is passed, because the blank
		/// row is requested by putting null or an empty string in the list.
		/// </summary>
		private async Task<IEnumerable<IdValueModel>> GetIntersection(string field, int skip, int take, FieldValuesFilter filter)
		{
			var result = new List<IdValueModel>();

			ExplorerCustomField fieldEnum = default;
			EnumUtils.TryGetByTitle<ExplorerCustomField>(field, out fieldEnum);

			using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
			{
				connection.Open();
				try
				{
					var sql = string.Empty;
					var parameters = new DynamicParameters();

					switch (fieldEnum)
					{
						case ExplorerCustomField.LocationCode:
							sql = ApplyInclusionFilter(parameters, sqlLocationCode, filter.Values, "t.LocationCode");
							break;
						case ExplorerCustomField.LogBatch:
							sql = ApplyInclusionFilter(parameters, sqlLogBatch, filter.Values, "t.logBatch");
							break;
						case ExplorerCustomField.ExtendedLogBatch:
							sql = ApplyInclusionFilter(parameters, sqlExtendedLogBatch, filter.Values, "t.logBatch");
							break;
						case ExplorerCustomField.QaqcBatch:
							sql = ApplyInclusionFilter(parameters, sqlQaQcBatch, filter.Values, "t.qaqcBatch");
							break;
						case ExplorerCustomField.SampleCollector:
						case ExplorerCustomField.LoginUser:
						case ExplorerCustomField.ValUser:
						case ExplorerCustomField.ModUser:
						case ExplorerCustomField.PreLoginBy:
							sql = ApplyInclusionFilter(parameters, sqlUsers, filter.Values, "t.userName");
							break;
						case ExplorerCustomField.Owner:
						case ExplorerCustomField.SReadOwner:
							sql = ApplyInclusionFilter(parameters, sqlGroups, filter.Values, "t.groupName");
							break;
						case ExplorerCustomField.AnalysisDepartment:
							// Supplies the @UserId used by the ownership condition in
							// sqlDepartments, as in GetDistinct.
							parameters.Add("UserId", applicationContext.UserId);
							sql = ApplyInclusionFilter(parameters, sqlDepartments, filter.Values, "t.department");
							break;
						case ExplorerCustomField.AnalysisCode:
							sql = ApplyInclusionFilter(parameters, sqlAnalysisCodes, filter.Values, "t.aCode");
							break;
						case ExplorerCustomField.SampleId:
							sql = ApplyInclusionFilter(parameters, sqlSampleId, filter.Values, "t.sampleId");
							break;
						case ExplorerCustomField.ResultMethod:
							sql = ApplyInclusionFilter(parameters, sqlResultMethod, filter.Values, "t.aRef");
							break;
						case ExplorerCustomField.SampleARef:
							sql = ApplyInclusionFilter(parameters, sqlSampleARef, filter.Values, "t.aRef");
							break;
						case ExplorerCustomField.SampleRRef:
							sql = ApplyInclusionFilter(parameters, sqlSampleRRef, filter.Values, "t.rRef");
							break;
						case ExplorerCustomField.CollectionGroupId:
							sql = ApplyInclusionFilter(parameters, sqlCollectionGroupId, filter.Values, "t.Id");
							break;
						case ExplorerCustomField.CollectionGroupName:
							// Unlike GetDistinct, the Name column is matched here without TO_CHAR
							// on Oracle.
							sql = ApplyInclusionFilter(parameters, sqlCollectionGroupName, filter.Values, "t.Name");
							break;
						case ExplorerCustomField.PreLoginGroupName:
							sql = ApplyInclusionFilter(parameters, sqlPreLoginGroupName, filter.Values, "t.PreLogGroupName");
							break;
						case ExplorerCustomField.PreLoginGroupCategory:
							sql = ApplyInclusionFilter(parameters, sqlPreLoginGroupCategory, filter.Values, "t.PreLogGroupCategory");
							break;
						case ExplorerCustomField.SampleDepartment:
							parameters.Add("userId", applicationContext.UserId);
							sql = ApplyInclusionFilter(parameters, sqlSampleDepartments, filter.Values, "t.PLITEM");
							break;
						default:
							throw new NotSupportedException();
					}

					if (sql.Length > 0)
					{
						if (IsOracle)
							sql = OraclePaging.Replace("<InnerSql>", sql.Replace("<fromDual>", "FROM Dual"));
						else
							sql = SqlPaging.Replace("<InnerSql>", sql.Replace("<fromDual>", ""));

						parameters.Add("@Limit", take);
						parameters.Add("@Offset", skip);

						result = (await connection.QueryAsync<IdValueModel>(IsOracle ? sql.ConvertToOracle() : sql, parameters)).ToList();
					}
				}
				finally
				{
					connection.Close();
				}
			}

			return result;
		}


		/// <summary>
		/// Resolves the field name through the analysis web-name mapping. Only Adept has a query;
		/// any other mapped field returns an empty list without touching the database.
		/// </summary>
		private async Task<IEnumerable<IdValueModel>> GetDistinctWqm(string field, int skip, int take, FieldValueFilter filter)
		{
			IEnumerable<IdValueModel> _results = new List<IdValueModel>();
			switch ((new FieldMapping<AnalysisField>(FieldMapType.WebName, AnalysisMapping.Map)[field]))
			{
				case AnalysisField.Adept:
					{
						// The connection is not opened here. Dapper opens a closed connection for
						// the query and closes it afterwards, and its default buffered mode reads
						// all rows before the using block disposes the connection.
						using (var connection = connectionFactory.GetConnection(applicationContext.ConnectionInfo))
						{
							var parameters = new DynamicParameters();
							string sql = GetQueryFromBase(parameters, sqlDepartmentsWqm, filter.Value, "t.aDept", filter.IsNull);
							// Added after the template is filled. DynamicParameters are keyed by
							// name, so this order works as long as the value is present before the
							// query runs.
							parameters.Add("UserId", applicationContext.UserId);
							if (IsOracle)
								sql = OraclePaging.Replace("<InnerSql>", sql.Replace("<fromDual>", "FROM Dual"));
							else
								sql = SqlPaging.Replace("<InnerSql>", sql.Replace("<fromDual>", ""));

							parameters.Add("Limit", take);
							parameters.Add("Offset", skip);
							_results = await connection.QueryAsync<IdValueModel>(IsOracle ? sql.ConvertToOracle() : sql, parameters);
						}
					}
					break;
				default:
					return new List<IdValueModel>();
			}

			return _results;
		}


		/// <summary>
		/// Replaces &lt;filterString&gt; in baseQuery according to the filter text and whether the
		/// blank entry should stay visible. matchExpr is the column expression tested in the
		/// condition.
		/// </summary>
		private string GetQueryFromBase(DynamicParameters parameters, string baseQuery, string filter, string matchExpr, bool withNull)
	{
		// With no filter value, withNull true keeps only the blank (NULL or empty) row, and
		// withNull false leaves the query unfiltered.
		if (filter == null)
		{
			return baseQuery.Replace("<filterString>", withNull ? $@"WHERE NULLIF({matchExpr}, '') IS NULL" : "");
		}
		else if (filter == string.Empty)
		{
			// With an empty filter the flag works the other way: withNull true leaves the query
			// unfiltered, and withNull false drops the blank row.
			return baseQuery.Replace("<filterString>", withNull ? "" : $@"WHERE NULLIF({matchExpr}, '') IS NOT NULL");
		}
		else
		{
			// With a non-empty filter, QueryUtils.Like builds the match on parameter @Filter. When
			// withNull is true, the blank row is ORed in so it stays listed; for example, filter
			// AB returns the rows that match plus the blank entry.
			return baseQuery.Replace("<filterString>", $@"WHERE {QueryUtils.Like(parameters, "@Filter", matchExpr, filter, IsOracle, true, true)} {(withNull ? $@"OR NULLIF({matchExpr}, '') IS NULL" : "")}");
		}
	}

		/// <summary>
		/// Turns a list of exact values into the WHERE clause. A null or empty string in the list
		/// stands for the blank row.
		/// </summary>
		private string ApplyInclusionFilter(DynamicParameters parameters, string baseQuery, IEnumerable<string> values, string fieldName)
		{
			string sql = baseQuery;
			string expression;

			// values must not be null, because LINQ Contains throws ArgumentNullException on a
			// null source.
			if (values.Contains(null) || values.Contains(string.Empty))
			{
				// Except returns a set, so duplicate values are also dropped here.
				values = values.Except(new string[] { null, string.Empty });

				if (values.Any())
				{
					// Example: values null, A and B give a NULLIF IS NULL test ORed with an IN
					// expression over A and B. SplitInExpression adds those values to parameters
					// under names based on InclusionFilter.
					expression = $@"NULLIF({fieldName}, '') IS NULL OR {QueryUtils.SplitInExpression(fieldName, "InclusionFilter", values, parameters, IsOracle)}";
				}
				else
				{
					expression = $@"NULLIF({fieldName}, '') IS NULL";
				}
			}
			else
			{
				// Without blanks, the field is wrapped in NULLIF, so empty strings become NULL and
				// never match any listed value.
				expression = QueryUtils.SplitInExpression($@"NULLIF({fieldName}, '')", "InclusionFilter", values, parameters, IsOracle);
			}

			return sql.Replace("<filterString>", $"WHERE {expression}");
		}

		/// <summary>
		/// ROWNUM numbers the rows of the already ordered inner query, so RN follows its ORDER BY.
		/// The outer WHERE then keeps the window from Offset plus one to Offset plus Limit.
		/// </summary>
		public const string OraclePaging = @"
SELECT *
FROM
    (SELECT
        ROWNUM RN,
        inner.*
    FROM
        (<InnerSql>
        ) inner
    ) res
WHERE
    res.RN > :Offset
    AND res.RN <= (:Offset + :Limit)
";

		/// <summary>
		/// OFFSET and FETCH need an ORDER BY in the inner SQL, and every template here ends with
		/// one.
		/// </summary>
		public const string SqlPaging = @"<InnerSql> OFFSET @Offset ROWS FETCH NEXT @Limit ROWS ONLY";
	}
}
