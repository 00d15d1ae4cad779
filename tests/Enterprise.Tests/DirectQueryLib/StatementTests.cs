/*
 * Checks the statement builders QUpdater, QRemover and QBulk and the QueryUtils helpers. These
 * cover merge, identity insert, delete, Oracle bulk blocks, SQL Server to Oracle rewriting, LIKE
 * escaping and clone scripts, with SQL Server and Oracle compared where both are produced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.Common.Filters;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.DirectQueryLib.Utils;
using Xunit;

namespace Enterprise.Tests.DirectQueryLib
{
	public class StatementTests
	{
		private static string OneLine(string sql)
		{
			return Regex.Replace(sql, @"\s+", " ").Trim();
		}

		/// <summary>
		/// SAMPNO, added with the last flag true, is the key: it goes into the WHERE or ON test and
		/// never into SET. LOGUSER, added with the third flag true, is written on insert only.
		/// </summary>
		private static QUpdater SampleUpdater(bool isOracle)
		{
			var updater = new QUpdater(new DynamicParameters(), isOracle, "SAMPLES");
			updater.AddChange("SAMPNO", "S1", false, true);
			updater.AddChange("LOCCODE", "L1");
			updater.AddChange("LOGUSER", "ME", true);
			return updater;
		}

		[Fact]
		public void MergeUpdatesAllButTheKeyAndInsertsEveryColumn()
		{
			// SQL Server checks with IF EXISTS; Oracle uses MERGE over a one-row DUAL source.
			Assert.Equal("IF EXISTS(SELECT * FROM SAMPLES WHERE SAMPNO = @SAMPNO) UPDATE SAMPLES SET LOCCODE = @LOCCODE WHERE SAMPNO = @SAMPNO"
				+ " ELSE INSERT INTO SAMPLES (SAMPNO, LOCCODE, LOGUSER) VALUES (@SAMPNO, @LOCCODE, @LOGUSER)", OneLine(SampleUpdater(false).ToString()));
			Assert.Equal("MERGE INTO SAMPLES t1 USING (SELECT :SAMPNO AS SAMPNO FROM DUAL) t2 ON (t1.SAMPNO = t2.SAMPNO) WHEN MATCHED THEN UPDATE SET LOCCODE = :LOCCODE"
				+ " WHEN NOT MATCHED THEN INSERT (SAMPNO, LOCCODE, LOGUSER) VALUES (:SAMPNO, :LOCCODE, :LOGUSER)", OneLine(SampleUpdater(true).ToString()));
		}

		[Fact]
		public void IdentityKeyTurnsTheStatementIntoAnInsertReturningTheKey()
		{
			// With an identity column the statement becomes an INSERT that returns the new key:
			// OUTPUT INSERTED on SQL Server, RETURNING INTO a bound :ID on Oracle.
			var sql = new QUpdater(new DynamicParameters(), false, "RESULT", MergeType.Update, "ID");
			sql.AddChange("RESULT", "5");
			var oracle = new QUpdater(new DynamicParameters(), true, "RESULT", MergeType.Update, "ID");
			oracle.AddChange("RESULT", "5");

			Assert.Equal("INSERT INTO RESULT (RESULT) OUTPUT INSERTED.[ID] VALUES (@RESULT)", OneLine(sql.ToString()));
			Assert.Equal("INSERT INTO RESULT (RESULT) VALUES (:RESULT) RETURNING ID INTO :ID", OneLine(oracle.ToString()));
		}

		[Fact]
		public void DeleteKeepsAnInListWithEmptyValuesInsideTheKeys()
		{
			var remover = new QRemover(new DynamicParameters(), false, "RESULT");
			remover.AddKey("SAMPNO", "S1");
			remover.AddIn("ANALYTE", new[] { "PH", "" });

			// The empty value adds a null-or-empty branch, wrapped in parentheses so the AND with
			// the key still applies to both branches.
			Assert.Equal("DELETE FROM RESULT WHERE SAMPNO = @SAMPNO AND (NULLIF(ANALYTE, '') IS NULL OR ANALYTE IN @ANALYTE)", OneLine(remover.ToString()));
		}

		[Fact]
		public void OracleBulkChunksRunInsideAnonymousBlocks()
		{
			// With true the bulk is built for Oracle.
			var bulk = new QBulk(true);
			bulk.Add("DELETE FROM A");
			// A statement made only of whitespace is dropped and does not count toward a chunk.
			bulk.Add(" ");
			bulk.AddRange(new[] { "DELETE FROM B", "DELETE FROM C" });

			// A chunk size of 2 gives A and B in the first block and C in the second; each
			// statement ends with a semicolon inside BEGIN ... END;.
			Assert.Equal(new[] { "BEGIN DELETE FROM A; DELETE FROM B; END;", "BEGIN DELETE FROM C; END;" },
				bulk.GetChunkedQueries(2).Select(OneLine).ToArray());
		}

		[Fact]
		public void ConvertToOracleRewritesSqlServerSyntax()
		{
			string oracle = QueryUtils.ConvertToOracle("SELECT ISNULL(LEN([NAME]), 0), SUBSTRING(x, 1, 2) FROM dbo.T WHERE D < DATEADD(MINUTE,-60,GETUTCDATE()) AND C = @C ORDER BY A ASC, B DESC");

			// ISNULL, LEN, SUBSTRING and GETUTCDATE arithmetic become NVL, LENGTH, SUBSTR and an
			// INTERVAL expression. Brackets and dbo. are removed, @ becomes :, ASC gets NULLS
			// FIRST and DESC gets NULLS LAST.
			Assert.Equal("SELECT NVL(LENGTH(NAME), 0), SUBSTR(x, 1, 2) FROM T WHERE D < SYS_EXTRACT_UTC(SYSTIMESTAMP) + INTERVAL '-60' MINUTE  AND C = :C"
				+ " ORDER BY A ASC NULLS FIRST, B DESC NULLS LAST", oracle);
		}

		/// <summary>
		/// The pattern is upper-cased, wrapped in %, and its quotes are doubled. On SQL Server, %,
		/// _ and [ are escaped with ! under ESCAPE '!', while Oracle leaves [ alone. Text outside
		/// Latin-1 gives 1 = 0, which matches no row.
		/// </summary>
		[Theory]
		[InlineData("50%_a", false, "UPPER(t.NAME) LIKE '%50!%!_A%' ESCAPE '!'")]
		[InlineData("[x]", false, "UPPER(t.NAME) LIKE '%![X]%' ESCAPE '!'")]
		[InlineData("[x]", true, "UPPER(t.NAME) LIKE '%[X]%'")]
		[InlineData("O'Neil", false, "UPPER(t.NAME) LIKE '%O''NEIL%'")]
		[InlineData("\u4e2d", false, "1 = 0")]
		public void LikeEscapesWildcardsAndRefusesTextOutsideLatin1(string pattern, bool isOracle, string expected)
		{
			Assert.Equal(expected, QueryUtils.Like("t.NAME", pattern, isOracle).Trim());
		}

		[Fact]
		public void CloneScriptCopiesTheFilteredRowsWithTheChangedValues()
		{
			var parameters = new DynamicParameters();
			var filters = new Dictionary<string, FilterEntry>
			{
				{ "SAMPNO", new FilterEntry { FilterType = FilterType.Equal, EqualOrLikeFilterValue = "S1" } },
				{ "ACODE", new FilterEntry { FilterType = FilterType.Like, EqualOrLikeFilterValue = "PH" } }
			};

			// The changed SAMPNO value is bound and selected as a constant beside the copied
			// columns, which come from the rows that match the filters.
			string sql = QueryUtils.GenerateCloneScript(parameters, false, "results", new Dictionary<string, object> { { "SAMPNO", "S2" } },
				new[] { "ACODE", "RESULT" }, filters);

			// The parameter names are generated, so they are read back: the first holds the new
			// value and the second the filter value.
			var names = parameters.ParameterNames.ToList();
			Assert.Equal(2, names.Count);
			Assert.Equal("INSERT INTO RESULTS (SAMPNO, ACODE, RESULT) SELECT @" + names[0] + " AS SAMPNO, t.* FROM (SELECT ACODE, RESULT FROM RESULTS WHERE SAMPNO = @" + names[1] + ") t", sql);
			Assert.Equal("S2", parameters.Get<string>(names[0]));
			Assert.Equal("S1", parameters.Get<string>(names[1]));
		}
	}
}
