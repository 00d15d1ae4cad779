using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using JalvoNix;
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	/// <summary>
	/// The special-information defaults of an analysis, written through a provider that records each
	/// command and whether it ran in the caller's transaction.
	/// </summary>
	[Collection(Enterprise.Tests.LWPlatform033.DialogsCollection.Name)]
	public class SpecialInfoTests
	{
		private class Recorder : DbProviderFactory
		{
			public readonly List<string> Commands = new List<string>();
			public override DbCommand CreateCommand() => new Command { Recorder = this };
		}

		private class Command : DbCommand
		{
			public Recorder Recorder;
			public override string CommandText { get; set; }
			public override int CommandTimeout { get; set; }
			public override CommandType CommandType { get; set; }
			public override bool DesignTimeVisible { get; set; }
			public override UpdateRowSource UpdatedRowSource { get; set; }
			protected override DbConnection DbConnection { get; set; }
			protected override DbParameterCollection DbParameterCollection => null;
			protected override DbTransaction DbTransaction { get; set; }
			public override void Cancel() { }
			public override int ExecuteNonQuery() { Recorder.Commands.Add((Transaction is Transaction ? "in transaction: " : "") + CommandText); return 1; }
			public override object ExecuteScalar() => null;
			public override void Prepare() { }
			protected override DbParameter CreateDbParameter() => null;
			protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => null;
		}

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
				const string insert = "INSERT INTO SIADEFLT (ACODE,SIFLDNUM,FLDTITLE,FLDVALUE) VALUES ('PH',1,'Buffer','O''Neil')";
				var recorder = new Recorder();
				Type specialInfo = typeof(CommonFunctions).Assembly.GetType("JalvoNix.App_Forms.SpecialInfo");
				object defaults = Activator.CreateInstance(specialInfo);
				specialInfo.GetProperty("TheConnection").SetValue(defaults, new GenericDatabase("Data Source=nowhere", recorder));
				specialInfo.GetProperty("NextStatement").SetValue(defaults, insert);

				Assert.True((bool)specialInfo.GetMethod("ExecuteAllStatements").Invoke(defaults, new object[] { new Transaction(), "ph" }));

				Assert.Equal(new[] { "in transaction: DELETE FROM SIADEFLT WHERE ACODE = 'PH'", "in transaction: " + insert }, recorder.Commands);
			}
			finally
			{
				LogonInfo.DatabaseType = databaseType;
			}
		}
	}
}
