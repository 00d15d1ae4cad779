/*
 * Checks the static script generators for samples, analyses and sample user fields. Dictionary
 * keys are client aliases, and only those that map to a column are written. Flags and modification
 * stamps follow fixed rules, and an empty or null field set yields no script.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.DirectQuery.Utils;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// The static script generators of 005: which sample fields an update or insert writes, how
	/// flags are stored, and the user field merge.
	/// </summary>
	public class QueryGeneratorTests
	{
		private static string OneLine(string sql)
		{
			return Regex.Replace(sql, @"\s+", " ").Trim();
		}

		[Fact]
		public void SampleUpdateWritesFieldsByQueryAliasStoresFlagsAsMinusOneAndSetsTheStampItself()
		{
			var parameters = new DynamicParameters();
			var fields = new Dictionary<string, object>
			{
				{ "project", "P1" },
				{ "collected", new DateTime(2020, 1, 2) },
				{ "doInv", true },
				{ "modified", new DateTime(2020, 1, 1) },
				{ "sampleId", "OTHER" },
				{ "notAField", 1 }
			};

			// Arguments after the fields are the HSEC value (7), the user written as MODUSER, a
			// flag, and the minute offset (60) used in the DATEADD stamp.
			var sql = OneLine(SampleQueryGenerator.GenerateUpdateScript(parameters, "S1", fields, 7, "ANNA", false, 60));

			Assert.StartsWith("UPDATE SAMPLE SET", sql);
			Assert.Contains("PROJECT = @PROJECT", sql);
			Assert.Contains("DOINV = @DOINV", sql);
			Assert.Contains("COLDATE = @COLDATE", sql);
			// The passed "modified" value is ignored, and the stamp is taken from the server clock
			// shifted by 60 minutes.
			Assert.Contains("MODDATE = DATEADD(MINUTE,60,GETUTCDATE())", sql);
			Assert.EndsWith("WHERE SAMPNO = @SAMPNO", sql);
			Assert.DoesNotContain("notAField", sql);
			// true is stored as -1, not 1.
			Assert.Equal(-1, parameters.Get<int>("DOINV"));
			// The sampleId key in the dictionary does not change the target row; SAMPNO stays the
			// S1 passed as the key.
			Assert.Equal("S1", parameters.Get<string>("SAMPNO"));
			Assert.Equal(7L, parameters.Get<long>("HSEC"));
			Assert.Equal("ANNA", parameters.Get<string>("MODUSER"));
		}

		[Fact]
		public void SampleInsertWritesTheSampleNumberTakesTheLoginUserFromTheCallerAndNothingFromNoFields()
		{
			var parameters = new DynamicParameters();
			var sql = OneLine(SampleQueryGenerator.GenerateInsertScript(parameters,
				new Dictionary<string, object> { { "sampleId", "S1" }, { "loginUser", "EVE" }, { "doval", false } }, false, 7, "ANNA", false, 0));

			Assert.StartsWith("INSERT INTO SAMPLE", sql);
			Assert.Equal("S1", parameters.Get<string>("SAMPNO"));
			// The loginUser value from the dictionary is overridden by the user passed by the
			// caller.
			Assert.Equal("ANNA", parameters.Get<string>("LOGUSER"));
			// false is stored as 0.
			Assert.Equal(0, parameters.Get<int>("DOVAL"));
			// An empty field dictionary gives a null script instead of an empty INSERT.
			Assert.Null(SampleQueryGenerator.GenerateInsertScript(new DynamicParameters(), new Dictionary<string, object>(), false, 7, "ANNA", false, 0));
		}

		[Fact]
		public void AnalysisInsertSetsTheModificationDateByTheServerClockNotAsAValue()
		{
			var parameters = new DynamicParameters();
			var sql = OneLine(AnalysesQueryGenerator.GenerateInsertScript(parameters, new Dictionary<string, object> { { "price", 12.5 } }, 7, "ANNA", false, 60));

			Assert.StartsWith("INSERT INTO ANALYSIS", sql);
			Assert.Contains("DATEADD(MINUTE,60,GETUTCDATE())", sql);
			// The modification date is a SQL expression, so no AMODDATE parameter is bound, while
			// the price alias maps to APRICE.
			Assert.DoesNotContain("AMODDATE", parameters.ParameterNames);
			Assert.Equal(12.5, parameters.Get<double>("APRICE"));
			Assert.Equal("ANNA", parameters.Get<string>("AMODUSER"));
		}

		[Fact]
		public void UserFieldsAreMergedOnTheSampleOrOnlyInserted()
		{
			var parameters = new DynamicParameters();
			// Without the extra true argument the script updates the row if it exists and inserts
			// it otherwise; with it, the script is a plain INSERT.
			var merge = OneLine(UserFieldsQueryGenerator.GenerateSaveScript(parameters, "S1", new Dictionary<string, object> { { "UF1", "x" } }, 7, false));
			var insert = OneLine(UserFieldsQueryGenerator.GenerateSaveScript(new DynamicParameters(), "S1", new Dictionary<string, object> { { "UF1", "x" } }, 7, false, true));

			Assert.StartsWith("IF EXISTS(SELECT * FROM SUSERFLDS WHERE SAMPNO = @SAMPNO", merge);
			Assert.Contains("ELSE INSERT INTO SUSERFLDS", merge);
			Assert.StartsWith("INSERT INTO SUSERFLDS", insert);
			Assert.Equal("x", parameters.Get<string>("UF1"));
			// A null field dictionary gives a null script.
			Assert.Null(UserFieldsQueryGenerator.GenerateSaveScript(new DynamicParameters(), "S1", null, 7, false));
		}
	}
}
