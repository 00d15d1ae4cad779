/*
 * Checks small conversion helpers: TryCast and a dictionary TryGetValue, normalizing dates to UTC,
 * shifting dictionary dates by a database offset in minutes, matching enum members by title, and
 * turning an ARGB integer into a hex colour.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class ConversionTests
	{
		[Fact]
		public void TryCastConvertsAndReportsFailure()
		{
			Assert.True(TypeUtils.TryCast("12", out int number));
			Assert.Equal(12, number);
			Assert.True(TypeUtils.TryCast("3", out int? nullable));
			Assert.Equal(3, nullable);
			// This overload has no out value and only reports whether "x" converts to int.
			Assert.False(TypeUtils.TryCast<int>("x"));
			Assert.Equal(5, new Dictionary<string, object> { { "n", "5" } }.TryGetValue<int>("n"));
		}

		[Fact]
		public void NormalizeMarksUnspecifiedAsUtcAndReplacesDatesBefore1970()
		{
			var unspecified = new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Unspecified);

			Assert.Equal(DateTimeKind.Utc, unspecified.Normalize().Kind);
			Assert.Equal(unspecified.Ticks, unspecified.Normalize().Ticks);
			// A date before 1970 becomes LegacyDefaultDate for DateTime but null for DateTime?.
			Assert.Equal(ConfigurationConstants.LegacyDefaultDate, new DateTime(1960, 1, 1).Normalize());
			Assert.Null(((DateTime?)new DateTime(1960, 1, 1)).Normalize());
		}

		[Fact]
		public void DictionaryNormalizeShiftsLocalDatabaseTimeToUtc()
		{
			var values = new Dictionary<string, object> { { "COLDATE", new DateTime(2020, 5, 1, 10, 0, 0) }, { "SAMPNO", "A000001" } };

			// The offset is in minutes, so 120 moves 10:00 back to 08:00 and marks the value UTC.
			// Values that are not dates stay as they were.
			values.Normalize(120);

			Assert.Equal(new DateTime(2020, 5, 1, 8, 0, 0, DateTimeKind.Utc), values["COLDATE"]);
			Assert.Equal(DateTimeKind.Utc, ((DateTime)values["COLDATE"]).Kind);
			Assert.Equal("A000001", values["SAMPNO"]);
		}

		[Fact]
		public void EnumTitlesMatchIgnoringCase()
		{
			// "sqlserver" matches MsSql's title regardless of case, while a title that no member
			// has returns false.
			Assert.True(EnumUtils.TryGetByTitle("sqlserver", out DbProvider provider));
			Assert.Equal(DbProvider.MsSql, provider);
			Assert.False(EnumUtils.TryGetByTitle("Access", out provider));
		}

		[Fact]
		public void ArgbColourBecomesHexRgb()
		{
			// The alpha byte FF is dropped, and the remaining three bytes become the hex colour.
			Assert.Equal("#AABBCC", unchecked((int)0xFFAABBCC).ToRgb());
		}
	}
}
