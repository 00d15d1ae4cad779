/*
 * Builds workload queue SQL with the samples and analyses query builders and checks the paged text
 * and bound parameters. Build defines five SAMPLE fields whose display modes decide how each
 * context filter value is matched. It also passes sample ids, a date and one state, which feed the
 * fixed queue conditions. BuildAnalyses does the same for one ANALYSIS lookup field.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// The workload queue page of samples: the context filter of each field is shaped by the
	/// field's display mode, and the fixed filters limit the queue to live, visible samples.
	/// </summary>
	public class WorkloadQueueQueryBuilderTests
	{
		/// <summary>
		/// FieldModel ties a client field name to a table column and a display mode.
		/// </summary>
		private static FieldModel Field(string column, string name, string displayMode)
		{
			return new FieldModel { TableName = "SAMPLE", ColumnName = column, FieldName = name, DisplayMode = displayMode };
		}

		private static string Build(DynamicParameters parameters, Dictionary<string, object> context, params string[] sampleIds)
		{
			var fields = new[]
			{
				Field("COLDATE", "collected", "date"),
				Field("LOCCODE", "locationCode", "lookup"),
				Field("PROJECT", "project", "plain"),
				Field("PONUMBER", "poNumber", "bool"),
				Field("DUEDATE", "overAllDueDate", "duedate")
			};
			var request = new PageRequest<WorkloadQueueSamplesFilter>
			{
				Take = 20,
				Filter = new WorkloadQueueSamplesFilter { ContextFilter = context, SampleIds = sampleIds }
			};
			var builder = new WorkloadQueueSamplesQueryBuilder(parameters, false, fields, request, false, 5, new DateTime(2024, 1, 1), new[] { "SAMP_RETIRED" });
			return Regex.Replace(builder.WrapPaging().ToString(), @"\s+", " ");
		}

		[Fact]
		public void ContextFilterFollowsTheDisplayModeOfTheField()
		{
			var parameters = new DynamicParameters();
			// A date range becomes BETWEEN with COLLECTEDFROM and COLLECTEDTO. A lookup list
			// becomes IN, and a plain value a contains-match. The bool-mode value "PO1" becomes an
			// exact equality.
			var sql = Build(parameters, new Dictionary<string, object>
			{
				{ "collected", new DateRange { StartDate = new DateTime(2024, 1, 1), EndDate = new DateTime(2024, 2, 1) } },
				{ "locationCode", new List<object> { "L1", "L2" } },
				{ "project", "P" },
				{ "poNumber", "PO1" }
			});

			Assert.Contains("(s.COLDATE BETWEEN @COLLECTEDFROM AND @COLLECTEDTO)", sql);
			Assert.Contains("s.LOCCODE IN @LOCATIONCODE", sql);
			Assert.Contains("(UPPER(s.PROJECT) LIKE '%' + @PROJECT + '%' )", sql);
			Assert.Contains("(s.PONUMBER = @PONUMBER)", sql);
			Assert.Equal(new DateTime(2024, 2, 1), parameters.Get<DateTime>("COLLECTEDTO"));
			Assert.Equal("PO1", parameters.Get<string>("PONUMBER"));
		}

		[Fact]
		public void QueueKeepsLiveVisibleSamplesAndTheRequestedIdsOnce()
		{
			var parameters = new DynamicParameters();
			// The ids hold a duplicate and an empty string; the bound list must be S1 then S2,
			// without the empty id and with each id once.
			var sql = Build(parameters, new Dictionary<string, object>(), "S1", "", "S1", "S2");

			Assert.Contains("(s.DISABLED = @DISABLED)", sql);
			// A sample in an invalid state stays only if it was completed after the retain date,
			// and each invalid state gets a numbered parameter.
			Assert.Contains("((s.CURRENT_STATE NOT IN (@INVALIDSTATE0)) OR (s.COMPLETEDATE > @RETAINDATE))", sql);
			Assert.Contains("s.SAMPNO IN @SAMPNO", sql);
			Assert.Equal(new object[] { "S1", "S2" }, parameters.Get<IEnumerable<object>>("SAMPNO"));
			Assert.Equal("SAMP_RETIRED", parameters.Get<string>("INVALIDSTATE0"));
			// DISABLED is bound to 0, so only samples that are not disabled are listed.
			Assert.Equal(0, parameters.Get<int>("DISABLED"));
		}

		[Fact]
		public void OverallDueDateFilterReadsTheDueDatesOfTheSampleAnalyses()
		{
			var parameters = new DynamicParameters();
			var sql = Build(parameters, new Dictionary<string, object> { { "overAllDueDate", "2024-03-01" } });

			// Due-date mode compares the value with a subquery over the sample's analyses that
			// picks either the sample or the analysis due date; the string is bound as given.
			Assert.Contains("THEN s.DUEDATE ELSE a.ADUEDATE END END) FROM ANALYSIS a WHERE a.SAMPNO = s.SAMPNO) = @OVERALLDUEDATE", sql);
			Assert.Equal("2024-03-01", parameters.Get<string>("OVERALLDUEDATE"));
		}

		[Fact]
		public void PagedQueueSortsByTheStateOrderTheOuterQuerySelects()
		{
			var sql = Build(new DynamicParameters(), new Dictionary<string, object>());

			// The outer query selects the state sort order so the paging wrapper can order by its
			// inner1 alias.
			Assert.Contains("stM.SortOrder as stateSortOrder", sql);
			Assert.Contains("ORDER BY inner1.stateSortOrder ASC", sql);
		}

		private static string BuildAnalyses(WorkloadQueueAnalysesFilter filter)
		{
			var fields = new[] { new FieldModel { TableName = "ANALYSIS", ColumnName = "ACODE", FieldName = "analysisCode", DisplayMode = "lookup" } };
			var request = new PageRequest<WorkloadQueueAnalysesFilter> { Take = 20, Filter = filter };
			return Regex.Replace(new WorkloadQueueAnalysesQueryBuilder(new DynamicParameters(), false, fields, request, 5).WrapPaging().ToString(), @"\s+", " ");
		}

		[Fact]
		public void AnalysesQueueBuildsForARequestWithoutAFilter()
		{
			// A request without a filter must still build, including the dueStatus CASE column.
			Assert.Contains("END as dueStatus", BuildAnalyses(null));
		}

		[Fact]
		public void ASingleLookupValueFiltersTheAnalysesQueue()
		{
			var sql = BuildAnalyses(new WorkloadQueueAnalysesFilter { ContextFilter = new Dictionary<string, object> { { "analysisCode", "CU" } } });

			// A single string in lookup mode still becomes an IN list.
			Assert.Contains("a.ACODE IN @ANALYSISCODE", sql);
		}
	}
}
