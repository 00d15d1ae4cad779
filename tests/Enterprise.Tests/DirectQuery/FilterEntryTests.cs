/*
 * Turns LocationsFilter values and single FilterEntry objects into WHERE conditions through
 * QBuilder.GetFilter().AddFilterEntry and checks the condition each filter type produces.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Filters;
using Priletor.Online.DirectQueryLib.QueryBuilder;
using Priletor.Online.Models.Filters.SampleLogin;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	/// <summary>
	/// Filter entries as the location list and log batch searches hand them to the query builder.
	/// </summary>
	public class FilterEntryTests
	{
		[Fact]
		public void LocationFilterMatchesTheCodeAndKeepsRowsChangedBeforeTheDate()
		{
			var parameters = new DynamicParameters();
			var query = new QBuilder(parameters, false);
			var locList = query.AddSource("LOCLIST", "l");
			var columns = new[] { LocationFields.Code, LocationFields.Description, LocationFields.Moddate };
			// Owner is set but is not among the requested columns, so GetFiltersForSpecifiedFields
			// must skip it.
			var filter = new LocationsFilter { Code = "L1", ModDate = new DateTime(2024, 3, 1), Owner = "not asked for" };

			foreach (var (field, entry) in filter.GetFiltersForSpecifiedFields(columns))
			{
				// LocationMapping.Map turns each model field into its LOCLIST column before the
				// entry is added.
				query.GetFilter().AddFilterEntry(locList.GetField(LocationMapping.Map[field].ColumnName), entry);
			}

			// Code becomes a contains-match, and ModDate becomes a strictly-earlier comparison
			// bound as MODDATE.
			Assert.Equal("(UPPER(l.LOCCODE) LIKE '%' + @LOCCODE + '%' ) AND (l.MODDATE < @MODDATE)",
				Regex.Replace(query.GetFilter().ToString(), @"\s+", " "));
			Assert.Equal(new DateTime(2024, 3, 1), parameters.Get<DateTime>("MODDATE"));
		}

		[Fact]
		public void StartContainsMatchesFromTheStartAndNotLikeNegates()
		{
			var query = new QBuilder(new DynamicParameters(), false);
			var batch = query.AddSource("GROUPHEADER", "g").GetField("GRPID");
			// StartContains puts an empty string in front of the value instead of '%', so the
			// value must match from the first character.
			query.GetFilter().AddFilterEntry(batch, new FilterEntry { FilterType = FilterType.StartContains, EqualOrLikeFilterValue = "B1" });
			// AddLikeInline writes the text as a literal inside the pattern, not as a parameter,
			// and not: true negates the whole match.
			query.GetFilter().AddLikeInline(batch, "@", not: true);

			Assert.Equal("(UPPER(g.GRPID) LIKE '' + @GRPID + '%' ) AND (NOT UPPER(g.GRPID) LIKE '%@%' )",
				Regex.Replace(query.GetFilter().ToString(), @"\s+", " "));
		}
	}
}
