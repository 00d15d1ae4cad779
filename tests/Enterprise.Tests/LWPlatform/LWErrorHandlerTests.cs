/*
 * Logs an exception to the database with an empty connection string and no session proxy. It then
 * asks the handler to move the file's entries into the database and checks that the entry is still
 * a single line in LWErrorLog.txt in the program folder.
 */
using System;
using System.IO;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform
{
	public class LWErrorHandlerTests
	{
		[Fact]
		public void WithoutADatabaseTheErrorWaitsInTheFileOfTheProgramFolder()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LWErrorLog.txt");
			// Deleting the log first lets the single-line check see only this test's entry.
			File.Delete(file);
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.TheSessionProxy = null;
			try
			{
				// The message contains a line break, which the assertion expects written as the
				// character reference &#xA;, keeping the entry on one line.
				Exception error = new InvalidOperationException("line one" + Environment.NewLine + "line two");
				error.LogErrorToDB(Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.DATABASE.ToString());
				LWErrorHandler.WriteErrorFromFileToDB(AppDomain.CurrentDomain.BaseDirectory);

				string[] lines = File.ReadAllLines(file);
				Assert.Single(lines);
				Assert.Contains("line one&#xA;line two", lines[0]);
				Assert.Contains("SecurityLevel=\"HIGH\" LogType=\"DATABASE\"", lines[0]);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
