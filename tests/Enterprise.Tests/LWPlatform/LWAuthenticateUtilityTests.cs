/*
 * Checks that the SQL date literal built for each database type keeps one fixed format while the
 * current culture is German. Under that culture, date formatting would otherwise use its own month
 * names and AM/PM designators. The thread's culture is restored in finally.
 */
using System;
using System.Globalization;
using System.Threading;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform
{
	public class LWAuthenticateUtilityTests
	{
		[Theory]
		[InlineData("SQLSERVER", "'03/05/2024 14:07:09'")]
		[InlineData("MSACCESS", "#03/05/2024 14:07:09#")]
		[InlineData("ORACLE", "TO_DATE('05/Mar/2024 02:07:09 PM','DD/MON/YYYY HH:MI:SS AM')")]
		public void DateLiteralsKeepTheirFormatInAGermanCulture(string databaseType, string literal)
		{
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The Oracle literal expects the month as "Mar" and the hour with "PM", neither of
				// which de-DE formatting produces, so the literal must be built with a fixed
				// culture.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(literal, LWAuthenticateUtility.QueryDateTime(new DateTime(2024, 3, 5, 14, 7, 9), databaseType));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = before;
			}
		}
	}
}
