using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Xunit;

namespace Enterprise.Tests.DirectQuery
{
	public class PickListQueriesTests
	{
		private class Context : IApplicationContext
		{
			public int? UserId { get; set; }
			public string UserName { get; set; }
			public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo { Provider = DbProvider.MsSql };
			public long Hsec { get; set; }
			public bool IsMobile { get; set; }
			public string AppDataPath { get; set; }
		}

		/// <summary>
		/// Hands out an unconnected SqlCommand and keeps it, so the script and the parameters bound to it
		/// can be read after the provider refuses to run it.
		/// </summary>
		private class CommandRecorder : IConnectionFactory, IDbConnection
		{
			public IDbCommand Command;
			public IDbConnection GetConnection(ConnectionInfo connectionInfo) => this;
			public IDbCommand CreateCommand() => Command = new System.Data.SqlClient.SqlCommand();
			public ConnectionState State => ConnectionState.Open;
			public string ConnectionString { get; set; }
			public int ConnectionTimeout => 0;
			public string Database => null;
			public void Open() { }
			public void Close() { }
			public void Dispose() { }
			public void ChangeDatabase(string databaseName) { }
			public IDbTransaction BeginTransaction() => null;
			public IDbTransaction BeginTransaction(IsolationLevel il) => null;
		}

		[Theory]
		[InlineData(null)]
		[InlineData("RLTCODES")]
		public void APageOfPickListsBindsEveryNameItsScriptReads(string list)
		{
			var recorder = new CommandRecorder();
			var queries = new PickListQueries(recorder, new Context());
			var run = list == null ? (System.Threading.Tasks.Task)queries.GetAllPageAsync(20, 10, null, null, SortOrder.Asc)
				: queries.GetStandardPageAsync(20, 10, null, null, SortOrder.Asc);

			Assert.IsType<InvalidOperationException>(Assert.ThrowsAny<Exception>(() => run.Wait()).InnerException);
			var bound = recorder.Command.Parameters.Cast<IDataParameter>().Select(p => p.ParameterName.TrimStart('@'));
			var read = Regex.Matches(recorder.Command.CommandText, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
			Assert.Contains("Offset", read);
			Assert.All(read, name => Assert.Contains(name, bound));
		}
	}
}
