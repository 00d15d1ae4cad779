/*
 * Checks that OracleCommandInterceptor sets BindByName on commands in each of its reader,
 * non-query and scalar hooks. It also checks that a SqlCommand, which has no such property, passes
 * through unchanged. A minimal DbCommand subclass that has a BindByName property lets the test run
 * without an Oracle client.
 */
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using Priletor.Online.DataAccess.Interceptors;
using Xunit;

namespace Enterprise.Tests.DataAccess
{
	public class OracleCommandInterceptorTests
	{
		/// <summary>
		/// A command that, like the Oracle client's, binds by position until BindByName is set.
		/// </summary>
		private class PositionalCommand : DbCommand
		{
			/// <summary>
			/// Starts false, so a true value after a hook shows that the interceptor set it.
			/// </summary>
			public bool BindByName { get; set; }
			public override string CommandText { get; set; }
			public override int CommandTimeout { get; set; }
			public override CommandType CommandType { get; set; }
			public override bool DesignTimeVisible { get; set; }
			public override UpdateRowSource UpdatedRowSource { get; set; }
			protected override DbConnection DbConnection { get; set; }
			/// <summary>
			/// The remaining members are empty because the test only calls the interceptor hooks
			/// and never executes the command.
			/// </summary>
			protected override DbParameterCollection DbParameterCollection => null;
			protected override DbTransaction DbTransaction { get; set; }
			public override void Cancel() { }
			public override int ExecuteNonQuery() => 0;
			public override object ExecuteScalar() => null;
			public override void Prepare() { }
			protected override DbParameter CreateDbParameter() => null;
			protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => null;
		}

		[Fact]
		public void CommandsThatBindByPositionAreSwitchedToBindByName()
		{
			var interceptor = new OracleCommandInterceptor();
			var reader = new PositionalCommand();
			var nonQuery = new PositionalCommand();
			var scalar = new PositionalCommand();

			// Each hook gets a new interception context with no connection or result.
			interceptor.ReaderExecuting(reader, new DbCommandInterceptionContext<DbDataReader>());
			interceptor.NonQueryExecuting(nonQuery, new DbCommandInterceptionContext<int>());
			interceptor.ScalarExecuting(scalar, new DbCommandInterceptionContext<object>());

			Assert.True(reader.BindByName);
			Assert.True(nonQuery.BindByName);
			Assert.True(scalar.BindByName);

			// SqlCommand has no BindByName, so the interceptor must pass over it without throwing
			// and without changing its text.
			var sqlCommand = new SqlCommand("SELECT 1");
			interceptor.ReaderExecuting(sqlCommand, new DbCommandInterceptionContext<DbDataReader>());
			Assert.Equal("SELECT 1", sqlCommand.CommandText);
		}
	}
}
