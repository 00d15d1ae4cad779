/*
 * Checks that the special-information defaults of an analysis are replaced inside the transaction
 * the caller passes. A nested provider factory takes its commands from the shared recorder, and a
 * GenericDatabase is built on that factory. The form type is reached by name through reflection;
 * its connection and one queued statement are set before ExecuteAllStatements is invoked with a
 * transaction that does nothing and a lower-case code. The recorded SQL must be a delete for the
 * code followed by the queued insert. The database type is switched to SQLSERVER and restored in
 * finally.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Enterprise.Tests.BusinessLogic;
using JalvoNix;
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	/// <summary>
	/// The special-information defaults of an analysis, written through a provider that records each
	/// command and has no connection but the caller's transaction.
	/// </summary>
	[Collection(Enterprise.Tests.LWPlatform033.DialogsCollection.Name)]
	public class SpecialInfoTests
	{
		/// <summary>Hands out the commands of the shared recorder, with no connection of its own.</summary>
		private class Recorder : DbProviderFactory
		{
			public readonly ResultEntryJobTests.Recorder Commands = new ResultEntryJobTests.Recorder();
			/// <summary>
			/// Every command comes from the recorder's connection, so each executed statement is
			/// captured in Commands. CreateCommand is the only member overridden here.
			/// </summary>
			public override DbCommand CreateCommand() => (DbCommand)Commands.GetConnection(null).CreateCommand();
		}

		/// <summary>
		/// Commit and Rollback do nothing, so a transaction can be handed to the method without any
		/// database behind it.
		/// </summary>
		private class Transaction : DbTransaction
		{
			public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
			protected override DbConnection DbConnection => null;
			public override void Commit() { }
			public override void Rollback() { }
		}

		[Fact]
		public void TheDefaultsAreReplacedInTheCallersTransactionWithTheStatementsAsQueued()
		{
			string databaseType = LogonInfo.DatabaseType;
			LogonInfo.DatabaseType = "SQLSERVER";
			try
			{
				// The insert contains an escaped quote, and the assertion expects it character for
				// character, so the queued text must reach the command without being escaped
				// again.
				const string insert = "INSERT INTO SIADEFLT (ACODE,SIFLDNUM,FLDTITLE,FLDVALUE) VALUES ('PH',1,'Buffer','O''Neil')";
				var recorder = new Recorder();
				Type specialInfo = typeof(CommonFunctions).Assembly.GetType("JalvoNix.App_Forms.SpecialInfo");
				object defaults = Activator.CreateInstance(specialInfo);
				specialInfo.GetProperty("TheConnection").SetValue(defaults, new GenericDatabase("Data Source=nowhere", recorder));
				specialInfo.GetProperty("NextStatement").SetValue(defaults, insert);

				// The code goes in as "ph" but the delete is expected with 'PH', so the code is
				// upper-cased before it is used in the delete.
				Assert.True((bool)specialInfo.GetMethod("ExecuteAllStatements").Invoke(defaults, new object[] { new Transaction(), "ph" }));

				// Order matters: the delete of the old defaults precedes the queued insert.
				Assert.Equal(new[] { "DELETE FROM SIADEFLT WHERE ACODE = 'PH'", insert }, recorder.Commands.Commands.Select(c => c.Sql));
			}
			finally
			{
				LogonInfo.DatabaseType = databaseType;
			}
		}
	}
}
