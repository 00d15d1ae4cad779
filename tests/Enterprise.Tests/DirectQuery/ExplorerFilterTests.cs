/*
 * Checks how BaseExplorerFilter.AddFilter turns a client-sent value into a condition on
 * SAMPLE.LOCCODE. The shape of the value (plain value, array, From/To object or Value/IsNull
 * object) and the display mode decide the condition. It also checks the two QAQC batch filters and
 * the joins QBuilder adds for user and batch extensions. The helper builds a one-source query with
 * alias s and returns the condition with whitespace collapsed. A caller may pass its own
 * DynamicParameters to inspect the bound values.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dapper;
using Newtonsoft.Json.Linq;
using Priletor.Online.Common.Enums;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries;
using Priletor.Online.DirectQuery.Tiles.Implementation.DetailsTiles.ExplorerQueries.ExplorerFilters;
using Priletor.Online.DirectQueryLib.Enums;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Enums;
using Priletor.Online.Models.Tiles;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// The explorer's column filter: the shape of the value sent by the client, with the field's
	/// display mode, chooses the condition.
	/// </summary>
	public class ExplorerFilterTests
	{
		private static string Filter(DisplayMode displayMode, ColumnType columnType, object value, DynamicParameters parameters = null)
		{
			parameters = parameters ?? new DynamicParameters();
			// The false argument keeps SQL Server syntax, so parameters are written with @.
			var field = new QBuilder(parameters, false).AddSource("SAMPLE", "s").GetField("LOCCODE");
			var filter = new BaseExplorerFilter(parameters, false, QJumper.And);
			filter.AddFilter(field, displayMode, columnType, value);
			return Regex.Replace(filter.ToString(), @"\s+", " ");
		}

		[Fact]
		public void ListMatchesItsValuesOrAnEmptyColumnWhenItHoldsNull()
		{
			var parameters = new DynamicParameters();

			// An array holding null splits into an IN over the non-null values OR an IS NULL test,
			// and only "L1" is bound for the IN.
			Assert.Equal("((( s.LOCCODE IN @LOCCODE )) OR (s.LOCCODE IS NULL))", Filter(DisplayMode.Lookup, ColumnType.Varchar, JArray.Parse("[\"L1\", null]"), parameters));
			Assert.Equal(new object[] { "L1" }, parameters.Get<System.Collections.Generic.IEnumerable<object>>("LOCCODE"));
		}

		[Fact]
		public void RangeModesReadFromAndToAndOtherObjectsAValueWithANullFlag()
		{
			// A From/To object gives BETWEEN with FROM- and TO-suffixed parameters; with only
			// From, as in date mode below, it becomes a >= test.
			Assert.Equal("(s.LOCCODE BETWEEN @LOCCODEFROM AND @LOCCODETO)", Filter(DisplayMode.Range, ColumnType.Int, JObject.Parse("{\"From\": 1, \"To\": 5}")));
			Assert.Equal("(s.LOCCODE >= @LOCCODE)", Filter(DisplayMode.Date, ColumnType.Datetime, JObject.Parse("{\"From\": \"2024-01-01\"}")));
			// An object with Value and IsNull true keeps the contains-match for the value and also
			// admits NULL columns.
			Assert.Equal("((UPPER(s.LOCCODE) LIKE '%' + @LOCCODE + '%' ) OR (s.LOCCODE IS NULL))", Filter(DisplayMode.Plain, ColumnType.Varchar, JObject.Parse("{\"Value\": \"L\", \"IsNull\": true}")));
		}

		[Fact]
		public void PlainValuesAreMatchedByTheirType()
		{
			// A plain string is matched case-insensitively anywhere in the column by upper-casing
			// it and wrapping it in %.
			Assert.Equal("(UPPER(s.LOCCODE) LIKE '%' + @LOCCODE + '%' )", Filter(DisplayMode.Plain, ColumnType.Varchar, "L"));
			// In boolean mode a true value gives a not-equal test, not an equality.
			Assert.Equal("(s.LOCCODE <> @LOCCODE)", Filter(DisplayMode.Boolean, ColumnType.Smallint, true));
			// A plain number is matched exactly.
			Assert.Equal("(s.LOCCODE = @LOCCODE)", Filter(DisplayMode.Plain, ColumnType.Int, 3));
		}

		[Fact]
		public void GroupListMatchesItsGroupsOrAnEmptyColumnWhenItHoldsNull()
		{
			// Group mode expands the groups through dbo.getOwnerGroups, with the delimiter bound
			// as its own parameter, and null again adds IS NULL.
			Assert.Equal("((s.LOCCODE IN (SELECT * FROM dbo.getOwnerGroups(@LOCCODE, @OWNERGROUPSDELIMITER))) OR (s.LOCCODE IS NULL))", Filter(DisplayMode.Group, ColumnType.Varchar, JArray.Parse("[\"G1\", null]")));
		}

		[Fact]
		public void BatchFiltersMatchTheAskedBatchesOrNoBatchWhenBothAreAskedFor()
		{
			// Both the context and the additional filter ask for batch B1 or B together with null,
			// so each filter must add a NOT EXISTS branch for samples in no batch.
			var paramObject = new SamplePageEngine
			{
				ContextFilter = new Dictionary<string, object> { { "logBatch", JObject.Parse("{\"Value\": \"B\", \"IsNull\": true}") } },
				AdditionalFilter = new Dictionary<string, object> { { "logBatch", JArray.Parse("[\"B1\", null]") } }
			};
			var parameters = new DynamicParameters();

			Assert.Contains(") OR NOT EXISTS(", new ContextQaqcBatchFilter(paramObject, parameters, false, "s").ToString());
			Assert.Contains(") OR NOT EXISTS(", new AdditionalQaqcBatchFilter(paramObject, parameters, false, "s").ToString());
		}

		[Fact]
		public void ThePageKeepsSamplesInNoQaqcBatchAndThoseWithoutAValidatorOrAUserPhoto()
		{
			var builder = new QBuilder(new DynamicParameters(), false);
			builder.AddSource("SAMPLE", "page");
			// The user extension joins the validator by INITIALS and then its extension and upload
			// rows.
			builder.AddUserExtension("page", "valUser", "valus", "valex", "valup");
			builder.AddQaQcBatchExtension("page", "SAMPNO");
			var sql = Regex.Replace(builder.ToString(), @"\s+", " ");

			Assert.Contains(") valus ON page.valUser = valus.INITIALS", sql);
			Assert.Contains("LEFT OUTER JOIN CIM_UserExtensions valex ON valus.UNUMBER = valex.ID LEFT OUTER JOIN CIM_Uploads valup", sql);
			Assert.Contains("LEFT OUTER JOIN (SELECT bs.BSAMPNO, COUNT(bs.BATNAME) AS QaQcBatch", sql);
			// Every extension join is LEFT OUTER, so samples with no validator, extension, upload
			// or batch stay on the page.
			Assert.DoesNotContain("INNER JOIN (", sql);
		}
	}
}
