/*
 * Checks the SQL helpers: rewriting a SQL Server command into Oracle forms, doubling quotes,
 * writing dates and nulls as literals of each database, and reading date text. Tests that change
 * the static LogonInfo.DatabaseType or the thread culture restore it in finally.
 */
using System;
using System.Globalization;
using System.Threading;
using JalvoNix;
using JalvoNix.Converters;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	/// <summary>
	/// The SQL helpers that 010, 018, 029 and the desktop code call under JalvoNix.CommonFunctions.
	/// </summary>
	[Collection(Enterprise.Tests.LWPlatform033.DialogsCollection.Name)]
	public class CommonFunctionsTests
	{
		/// <summary>
		/// Holds one of each construct rewritten for Oracle: a bracketed name, ISNULL, STR and
		/// SUBSTRING.
		/// </summary>
		private const string Query = "SELECT [NAME], ISNULL(A, 0), STR(B), SUBSTRING(C, 1, 2) FROM T";

		[Fact]
		public void ACommandForOracleGetsTheOracleForms()
		{
			// The type is given in lower case and still matched; the brackets become double
			// quotes, and ISNULL, STR and SUBSTRING become NVL, TO_CHAR and SUBSTR.
			Assert.Equal("SELECT \"NAME\", NVL(A, 0), TO_CHAR(B), SUBSTR(C, 1, 2) FROM T", CommonFunctions.GetCommandString(Query, "oracle"));
		}

		[Theory]
		[InlineData("SQLSERVER")]
		[InlineData(null)]
		public void ACommandForAnotherDatabaseStaysAsItIs(string databaseType)
		{
			Assert.Equal(Query, CommonFunctions.GetCommandString(Query, databaseType));
		}

		[Fact]
		public void WithoutADatabaseTypeTheLoggedOnDatabaseDecides()
		{
			string before = LogonInfo.DatabaseType;
			try
			{
				LogonInfo.DatabaseType = "ORACLE";
				// The one-argument overload takes its type from LogonInfo.DatabaseType.
				Assert.Equal("SELECT \"X\" FROM T", CommonFunctions.GetCommandString("SELECT [X] FROM T"));
				LogonInfo.DatabaseType = "SQLSERVER";
				Assert.Equal("SELECT [X] FROM T", CommonFunctions.GetCommandString("SELECT [X] FROM T"));
			}
			finally
			{
				LogonInfo.DatabaseType = before;
			}
		}

		[Fact]
		public void QuotesAreDoubledForSqlLiterals()
		{
			Assert.Equal("O''Neil''s", CommonFunctions.FixSingleQuotes4SQL("O'Neil's"));
			// Null gives an empty string rather than an exception.
			Assert.Equal("", CommonFunctions.FixSingleQuotes4SQL(null));
		}

		[Theory]
		[InlineData("SQLSERVER", "'03/05/2024 14:07:09'")]
		[InlineData("ORACLE", "to_date('03/05/2024 14:07:09','mm/dd/yyyy:hh24:mi:ss')")]
		[InlineData("MSACCESS", "#03/05/2024 14:07:09#")]
		public void DatesAreWrittenAsLiteralsOfTheDatabase(string databaseType, string literal)
		{
			DateTime date = new DateTime(2024, 3, 5, 14, 7, 9);
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The literal does not follow the machine's culture, e.g. dots in German.
				foreach (string culture in new[] { "", "de-DE" })
				{
					Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
					Assert.Equal(literal, CommonFunctions.QueryDateTime(date, databaseType));
					Assert.Equal(literal, DbQueryValueConverter.Convert(date, databaseType));
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = before;
			}
		}

		[Fact]
		public void MissingValuesBecomeTheNullKeyword()
		{
			// A missing value gives NULL whatever the database; 1.5 is written with a dot.
			Assert.Equal("NULL", DbQueryValueConverter.Convert((DateTime?)null, "ORACLE"));
			Assert.Equal("NULL", DbQueryValueConverter.Convert((double?)null));
			Assert.Equal("1.5", DbQueryValueConverter.Convert(1.5));
		}

		[Fact]
		public void TheDesktopMinimumDateIsReadInTheCurrentCulture()
		{
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				Assert.Equal(new DateTime(1899, 12, 30), CommonFunctions.ConvertStringToDateTime("12/30/1899 12:00:00 AM"));
				// Text that is not a date gives DateTime.MinValue instead of an exception.
				Assert.Equal(DateTime.MinValue, CommonFunctions.ConvertStringToDateTime("not a date"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = before;
			}
		}
	}
}
