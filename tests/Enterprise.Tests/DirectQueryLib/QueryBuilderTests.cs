/*
 * Exercises QBuilder directly: sources and joins, selected and sorted fields, filters and their
 * parameters, and the paging and total wrappers. A true second constructor argument gives Oracle
 * syntax (colon parameters, NULLS FIRST), as the paging test shows. Parameter names come from the
 * field alias or column and go into the DynamicParameters the builder was given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.Exceptions;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Xunit;

namespace Enterprise.Tests.DirectQueryLib
{
	public class QueryBuilderTests
	{
		private static string OneLine(string sql)
		{
			return Regex.Replace(sql, @"\s+", " ").Trim();
		}

		[Fact]
		public void SelectJoinFilterAndSortMakeOneQueryWithItsParameter()
		{
			var parameters = new DynamicParameters();
			var builder = new QBuilder(parameters, false);
			var samples = builder.AddSource("SAMPLES", "s");
			var results = builder.AddSource(QJoin.Left, "RESULT", "r", "r.SAMPNO = s.SAMPNO");
			// The "SampleId" alias gives AS SampleId, and the LOCCODE filter below takes its
			// parameter name from the alias "Location" as @LOCATION.
			samples.GetField("SAMPNO", "SampleId").Select().Sort("DESC");
			// With no alias the column name is the alias, and nullIfEmpty wraps the column in
			// NULLIF.
			results.GetField("RESULT", nullIfEmpty: true).Select();
			builder.GetFilter().AddEqual(samples.GetField("LOCCODE", "Location"), "LAB1");

			Assert.Equal("SELECT s.SAMPNO AS SampleId, NULLIF(r.RESULT, '') AS RESULT FROM SAMPLES s LEFT OUTER JOIN RESULT r ON r.SAMPNO = s.SAMPNO"
				+ " WHERE (s.LOCCODE = @LOCATION) ORDER BY s.SAMPNO DESC", OneLine(builder.ToString()));
			Assert.Equal("LAB1", parameters.Get<string>("LOCATION"));
		}

		[Fact]
		public void OraclePagingSortsInTheWrapperAndTotalOnlyDropsTheSort()
		{
			var paged = new QBuilder(new DynamicParameters(), true);
			paged.AddSource("SAMPLES", "s").GetField("SAMPNO", "SampleId").Select().Sort();
			string pagedSql = OneLine(paged.WrapPaging().ToString());

			// In Oracle paging the inner sort is removed, and the wrapper orders by the inner1
			// alias and compares row numbers with :Offset.
			Assert.DoesNotContain("s.SAMPNO ASC", pagedSql);
			Assert.Contains("ORDER BY inner1.SampleId ASC NULLS FIRST ) ordered", pagedSql);
			Assert.Contains("numbered.sortValue > :Offset", pagedSql);

			var total = new QBuilder(new DynamicParameters(), false);
			total.AddSource("SAMPLES", "s").GetField("SAMPNO").Select().Sort();
			// The total wrapper drops the ORDER BY; COUNT(*) OVER() puts the same total on every
			// row, and DISTINCT collapses them to one row.
			Assert.Equal("SELECT DISTINCT COUNT(*) OVER() AS Total FROM (SELECT s.SAMPNO AS SAMPNO FROM SAMPLES s ) inner2",
				OneLine(total.WrapTotalOnly().ToString()));
		}

		[Fact]
		public void FilterOnAFieldOfAnotherBuilderIsRejected()
		{
			var parameters = new DynamicParameters();
			var other = new QBuilder(parameters, false);
			var foreignField = other.AddSource("SAMPLES", "s").GetField("SAMPNO");
			var builder = new QBuilder(parameters, false);
			builder.AddSource("SAMPLES", "s");

			// A field from another builder is rejected even with the same table, alias and
			// parameter set.
			Assert.Throws<QueryBuilderException>(() => builder.GetFilter().AddEqual(foreignField, "S1"));
		}

		[Fact]
		public void ParameterNamesAreReusedForTheSameValueAndNumberedForAnother()
		{
			var parameters = new DynamicParameters();
			var builder = new QBuilder(parameters, false);
			var code = builder.AddSource("ANALYSES", "t").GetField("CODE");
			var filter = builder.GetFilter();
			filter.AddEqual(code, "A");
			filter.AddNotEqual(code, "B");
			filter.AddLarger(code, "A");

			// The same value A reuses @CODE, while the different value B gets the numbered name
			// CODE_1_.
			Assert.Equal("(t.CODE = @CODE) AND (t.CODE <> @CODE_1_) AND (t.CODE >= @CODE)", OneLine(filter.ToString()));
			Assert.Equal("B", parameters.Get<string>("CODE_1_"));
		}

		[Fact]
		public void InListsHandleMissingValuesEmptyListsOrGroupsAndSplitAtAThousand()
		{
			var parameters = new DynamicParameters();
			var builder = new QBuilder(parameters, false);
			var source = builder.AddSource("ANALYSES", "t");
			var filter = builder.GetFilter();
			// The null and the empty string in the list turn into an "is null or empty" branch,
			// and only X is bound for the IN.
			filter.AddIn(source.GetField("CODE"), new object[] { "X", null, "" });
			// An empty list becomes IN (NULL), which matches no row.
			filter.AddIn(source.GetField("DEPT"), new object[0]);
			var or = filter.AddFilter(QJumper.Or);
			or.AddEqual(source.GetField("A"), 1);
			or.AddEqual(source.GetField("B"), 2);
			// 1001 ids are split into lists of at most 1000: ID holds 1000 and ID_1_ holds the
			// last one.
			filter.AddIn(source.GetField("ID"), Enumerable.Range(1, 1001));

			// The nested OR group is written after the plain conditions, even though it was added
			// before the ID list.
			Assert.Equal("(NULLIF(t.CODE, '') IS NULL OR ( t.CODE IN @CODE )) AND (t.DEPT IN (NULL)) AND (( t.ID IN @ID OR t.ID IN @ID_1_ ))"
				+ " AND ((t.A = @A) OR (t.B = @B))", OneLine(filter.ToString()));
			Assert.Equal(new object[] { "X" }, parameters.Get<IEnumerable<object>>("CODE"));
			Assert.Equal(1000, parameters.Get<List<int>>("ID").Count);
			Assert.Equal(new[] { 1001 }, parameters.Get<List<int>>("ID_1_"));
		}
	}
}
