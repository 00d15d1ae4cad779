/*
 * Exercises AnalysisQueries through the SQL text and Dapper parameters it produces, with no
 * database behind it. Each test builds AnalysisQueries over the fixed Context. Some tests inspect
 * a script returned directly. Others pass a ResultEntryJobTests.Recorder, which captures every
 * command sent and answers it with a prepared DataTable chosen by the command's SQL. OneLine
 * collapses layout so that assertions can match fragments of multi-line scripts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Paging;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models.Filters.SampleLogin;
using Enterprise.Tests.BusinessLogic;
using Priletor.Online.Models.ResultModels;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// Scripts the analysis queries build before anything reaches a database.
	/// </summary>
	public class AnalysisQueriesTests
	{
		/// <summary>
		/// Fixed user for every query here, with the MsSql provider, so parameters appear with the
		/// @ prefix in the asserted SQL.
		/// </summary>
		private class Context : IApplicationContext
		{
			public int? UserId { get; set; } = 5;
			public string UserName { get; set; } = "ANNA";
			public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo { Provider = DbProvider.MsSql };
			/// <summary>
			/// The insert test expects this Hsec value (9) as the HSEC parameter, not the
			/// analysis_hsec value from the field dictionary.
			/// </summary>
			public long Hsec { get; set; } = 9;
			public bool IsMobile { get; set; }
			public string AppDataPath { get; set; }
		}

		private static AnalysisQueries Queries()
		{
			return new AnalysisQueries(new ConnectionFactory(), new Context(), null);
		}

		/// <summary>
		/// Turns every run of whitespace, including newlines and tabs, into one space and trims the
		/// ends, so a formatted script compares as a single line.
		/// </summary>
		private static string OneLine(string sql)
		{
			return Regex.Replace(sql, @"\s+", " ").Trim();
		}

		[Fact]
		public void NewAnalysisTakesTheDefaultsItLacksFromTheAnalysisListAndTheNextNumber()
		{
			var parameters = new DynamicParameters();
			// With both trailing flags true the script comes out as an INSERT; the key "unmapped"
			// matches no column and must add nothing.
			var sql = OneLine(Queries().GenerateUpdateScript(parameters, "S1", "CU",
				new Dictionary<string, object> { { "analysis_aprice", 12.5 }, { "analysis_hsec", 1 }, { "unmapped", 2 } }, true, true));

			Assert.StartsWith("INSERT INTO ANALYSIS", sql);
			// Columns the dictionary does not supply are filled by subselects from ANL_LIST for
			// the same ACODE, while APRICE, which was supplied, is bound as a parameter instead.
			Assert.Contains("(SELECT ADEPT FROM ANL_LIST WHERE ACODE = @ACODE)", sql);
			Assert.Contains("(SELECT RLT_TYPE FROM ANL_LIST WHERE ACODE = @ACODE)", sql);
			Assert.DoesNotContain("SELECT APRICE FROM ANL_LIST", sql);
			// ANUM is one past the highest number already used for the sample; COALESCE to 0 makes
			// the first analysis of a sample get 1.
			Assert.Contains("(SELECT COALESCE(MAX(ANUM),0)+1 FROM ANALYSIS WHERE SAMPNO = @SAMPNO)", sql);
			Assert.Equal(12.5, parameters.Get<double>("APRICE"));
			// The context's Hsec wins over the value 1 passed in the dictionary.
			Assert.Equal(9L, parameters.Get<long>("HSEC"));
		}

		[Fact]
		public void EditOfAnAnalysisClearsTheApprovalAndSkipsNamesThatAreNotEditable()
		{
			var parameters = new DynamicParameters();
			// With both flags false the script is an UPDATE; "code" is not an editable name, so
			// its value XX must not reach the SQL.
			var sql = OneLine(Queries().GenerateUpdateScript(parameters, "S1", "CU",
				new Dictionary<string, object> { { "analyst", "AB" }, { "code", "XX" } }, false, false));

			Assert.StartsWith("UPDATE ANALYSIS SET", sql);
			// Editing writes AVALDATE, and the null AVALUSER checked below shows the approval user
			// being cleared.
			Assert.Contains("AVALDATE = @AVALDATE", sql);
			Assert.Contains("ANALYST = @ANALYST", sql);
			Assert.DoesNotContain("XX", sql);
			Assert.EndsWith("WHERE SAMPNO = @SAMPNO AND ACODE = @ACODE", sql);
			Assert.Null(parameters.Get<object>("AVALUSER"));
		}

		[Fact]
		public void SpecificationColumnsReadTextOrNumberByTheSpecType()
		{
			var sql = OneLine(Queries().SqlSampleDynamicSpecificationResult(new[]
			{
				new SpecMasterModel { SpecName = "Low", SpecType = "RANGE", FieldName = "lowSpec" },
				new SpecMasterModel { SpecName = "O'K", SpecType = "ISCONTAINED", FieldName = "okSpec" }
			}, false));

			// Each spec column is selected by its FieldName, with empty strings turned into NULL.
			Assert.Contains("NULLIF(lowSpec, '') AS lowSpec,NULLIF(okSpec, '') AS okSpec", sql);
			// A RANGE spec reads NUMVALUE1 and an ISCONTAINED spec reads TEXTVALUE; spec names are
			// upper-cased and embedded as literals, so "O'K" becomes 'O''K' with the quote
			// doubled.
			Assert.Contains("CASE WHEN RS.SPECNAME = 'LOW' THEN FIRST_VALUE(RS.NUMVALUE1)", sql);
			Assert.Contains("CASE WHEN RS.SPECNAME = 'O''K' THEN FIRST_VALUE(RS.TEXTVALUE)", sql);
			// In this call no AnalysisCode column is selected.
			Assert.DoesNotContain("ANALYSISCODE as AnalysisCode", sql);
		}

		[Fact]
		public void AnalysesListsAnAnalysisWithoutAModifiedDate()
		{
			var table = new DataTable();
			table.Columns.Add("code", typeof(string));
			table.Columns.Add("modified", typeof(DateTime));
			table.Rows.Add("PH", DBNull.Value);
			table.Rows.Add("CU", new DateTime(2026, 1, 2, 10, 0, 0));

			// The specification query (SPECMASTER) gets null and the page query gets the table, so
			// the run has no specification columns.
			var recorder = new ResultEntryJobTests.Recorder { Answer = sql => sql.Contains("SPECMASTER") ? null : table };
			var rows = new AnalysisQueries(recorder, new Context(), null).GetAnalysesTask(new PageRequest<AnalysesFilter> { Take = 10 }).Result.ToList();

			// The DBNull date becomes a JSON null token instead of failing conversion, and a real
			// date in the next row still reads back unchanged.
			Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, rows[0]["modified"].Type);
			Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0), rows[1]["modified"].ToObject<DateTime>());
		}

		[Fact]
		public void AnalysesWithSpecificationsTakeSpecificationsWithoutADescription()
		{
			var specs = new DataTable();
			specs.Columns.Add("SPECNAME", typeof(string));
			specs.Columns.Add("UIDESCRIPTION", typeof(string));
			specs.Columns.Add("VIOLTYPE", typeof(int));
			// Neither spec has a usable description (one DBNull, one empty), yet both must be
			// returned; their field names join the lower-cased SPECNAME and VIOLTYPE, for example
			// LSPEC with 1 gives lspec1.
			specs.Rows.Add("LSPEC", DBNull.Value, 1);
			specs.Rows.Add("USPEC", "", 2);
			var table = new DataTable();
			table.Columns.Add("code", typeof(string));
			table.Columns.Add("lspec1", typeof(string));
			table.Columns.Add("uspec2", typeof(string));
			table.Rows.Add("PH", "2", "10");

			var recorder = new ResultEntryJobTests.Recorder { Answer = sql => sql.Contains("SPECMASTER") ? specs : table };
			var queries = new AnalysisQueries(recorder, new Context(), null);
			var rows = queries.GetAnalysesTask(new PageRequest<AnalysesFilter> { Take = 10, Filter = new AnalysesFilter { UseSpecifications = true } }).Result.ToList();

			Assert.Equal(new[] { "lspec1", "uspec2" }, queries.GetSpecTask().Result.Select(s => s.FieldName));
			Assert.Equal("PH", rows.Single()["code"].ToString());
			Assert.Single(rows[0]["specifications"]);
		}

		[Fact]
		public void ResultHistoryFiltersByTheAnalystColumnOfTheHistoryQuery()
		{
			var recorder = new ResultEntryJobTests.Recorder();
			new AnalysisQueries(recorder, new Context(), null).GetResulHistory("L1", "PH", null, new ResultHistoryFilter { Analyst = "AB" }, 10).Wait();

			// The history query exposes the analyst as an alias, and the analyst filter must use
			// that alias on the derived table t1, because an outer query over a derived table sees
			// only its aliases.
			Assert.Contains("r.ANALYST AS analyst", recorder.Commands[0].Sql);
			Assert.Matches(@"AND \S*t1\.analyst\b", recorder.Commands[0].Sql);
		}
	}
}
