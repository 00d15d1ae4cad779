/*
 * Drives three business-logic reads through real query classes onto a fake connection factory,
 * then checks the SQL and parameters they send. Recorder hands out connections whose commands add
 * their whitespace-collapsed text and parameter values to one shared list when they execute. Each
 * command then answers with a table chosen by Answer, or an empty one. Each test builds one
 * Recorder, passes it to the query objects, waits for the logic, then reads Commands in execution
 * order. Assertions by index therefore depend on the order in which the logic issues its queries.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Priletor.Online.BusinessLogic.Logic;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQuery.Filters;
using Priletor.Online.Models.Filters;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	/// <summary>
	/// The result entry, validate samples and analyst jobs, through their 002 logic into the
	/// queries of 005, on a connection that records each command and reads back no rows.
	/// </summary>
	public class ResultEntryJobTests
	{
		internal class Recorder : IConnectionFactory
		{
			/// <summary>
			/// One entry per executed command, in execution order: Sql has each run of whitespace
			/// turned into one space and its ends trimmed, and Values maps each parameter name,
			/// less its leading @, to its value.
			/// </summary>
			public readonly List<(string Sql, Dictionary<string, object> Values)> Commands = new List<(string, Dictionary<string, object>)>();
			/// <summary>
			/// Picks the rows a reader command returns from its raw, unnormalised text; the default
			/// null makes every query read as an empty table.
			/// </summary>
			public System.Func<string, DataTable> Answer = sql => null;

			/// <summary>
			/// Each call yields a new connection bound to this recorder, so commands from every
			/// connection land in the same list.
			/// </summary>
			public IDbConnection GetConnection(Priletor.Online.Common.DBConnection.ConnectionInfo connectionInfo) => new Connection(this);

			private class Connection : DbConnection
			{
				private readonly Recorder _recorder;
				private ConnectionState _state;
				public Connection(Recorder recorder) => _recorder = recorder;
				public override string ConnectionString { get; set; }
				public override string Database => null;
				public override string DataSource => null;
				public override string ServerVersion => null;
				public override ConnectionState State => _state;
				public override void ChangeDatabase(string databaseName) { }
				public override void Close() => _state = ConnectionState.Closed;
				public override void Open() => _state = ConnectionState.Open;
				/// <summary>
				/// Transactions are refused, so logic that begins one fails here with
				/// NotSupportedException.
				/// </summary>
				protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new System.NotSupportedException();
				protected override DbCommand CreateDbCommand() => new Command(_recorder) { Connection = this };
			}

			private class Command : DbCommand
			{
				private readonly Recorder _recorder;
				/// <summary>
				/// A SqlCommand serves only as the parameter store, which is why created parameters
				/// are SqlParameter and Record can cast them back.
				/// </summary>
				private readonly SqlCommand _parameters = new SqlCommand();
				public Command(Recorder recorder) => _recorder = recorder;
				public override string CommandText { get; set; }
				public override int CommandTimeout { get; set; }
				public override CommandType CommandType { get; set; }
				public override UpdateRowSource UpdatedRowSource { get; set; }
				protected override DbConnection DbConnection { get; set; }
				protected override DbParameterCollection DbParameterCollection => _parameters.Parameters;
				protected override DbTransaction DbTransaction { get; set; }
				public override bool DesignTimeVisible { get; set; }
				public override void Cancel() { }
				public override void Prepare() { }
				protected override DbParameter CreateDbParameter() => new SqlParameter();
				public override int ExecuteNonQuery() => Record(0);
				public override object ExecuteScalar() => Record<object>(null);
				/// <summary>
				/// Non-query commands answer 0 and scalar ones null; a reader is built from
				/// Answer's table or an empty DataTable, so it always exists even when no rows are
				/// set up.
				/// </summary>
				protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Record((_recorder.Answer(CommandText) ?? new DataTable()).CreateDataReader());

				private T Record<T>(T result)
				{
					_recorder.Commands.Add((Regex.Replace(CommandText, @"\s+", " ").Trim(),
						_parameters.Parameters.Cast<SqlParameter>().ToDictionary(p => p.ParameterName.TrimStart('@'), p => p.Value)));
					return result;
				}
			}
		}

		private static readonly AuditAndAccessTests.Context Context = AuditAndAccessTests.User();

		/// <summary>
		/// The template list offers the user's own, group and department templates, by name and
		/// as last opened from the referer.
		/// </summary>
		[Fact]
		public void ResultEntryListsTheTemplatesAvailableToTheUser()
		{
			var recorder = new Recorder();
			// Only the queries and the user context are supplied, so the call under test must
			// reach no other dependency.
			var logic = new ResultEntryLogic(new ResultEntryQueries(Context, recorder, null), null, null, null, null, null, null, null, Context, null, null, null, null, null,
				null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);

			// No rows come back, so the list is empty; ValidateInBulk is expected to reach the
			// query as the objectType parameter.
			Assert.Empty(logic.GetAvailableTemplateConfigurationCodes(new ResultEntryTemplateFilter { Name = "lab", ShowLastViewed = true }, ResultEntryTemplateReferers.ValidateInBulk).Result);

			// Exactly one command is allowed: the name filter, the access joins and the
			// last-viewed ordering all sit in one statement.
			var (sql, values) = Assert.Single(recorder.Commands);
			Assert.StartsWith("SELECT d.KEY3 AS Name, CASE WHEN ext.IsDefault = 1 THEN 1 ELSE 0 END AS IsDefault FROM DATASTORE d", sql);
			Assert.Contains("JOIN CIM_LastViewedObjects lvo ON lvo.ObjectStringId = d.KEY3 AND lvo.UserId = @userId AND lvo.ObjectType = @objectType WHERE d.KEY1 = @key", sql);
			Assert.Contains("CIM_UserResultEntryTemplates ut WHERE ut.TemplateKey = d.KEY3 AND ut.UserId = @userId", sql);
			Assert.Contains("JOIN CIM_DepartmentGroups dg ON dg.DepartmentId = dt.DepartmentId JOIN CIM_UserGroups ug ON ug.GroupName = dg.GroupName", sql);
			Assert.EndsWith("AND UPPER(d.KEY3) LIKE UPPER(CONCAT('%', CONCAT(@name, '%'))) ORDER BY lvo.ViewedOn DESC", sql);
			// The parameter set must match with no extra entry; Name "lab" becomes @name and is
			// wrapped in % by the CONCAT in the SQL.
			Assert.Equal(new Dictionary<string, object> { ["key"] = "RESULTTEMPLATE", ["userId"] = 3, ["objectType"] = "ValidateInBulk", ["name"] = "lab" }, values);
		}

		/// <summary>
		/// Samples under review are read with their page fields and their special information
		/// fields, both for the asked sample ids.
		/// </summary>
		[Fact]
		public void ValidateSamplesReadsTheSamplesAndTheirSpecFields()
		{
			var recorder = new Recorder();
			// The page-field and special-information queries share the recorder, so their commands
			// appear in one list.
			var logic = new ValidateSamplesLogic(null, null, null, null, null, null, Context, null, null, null, null, null, null, null, null, null, null, null, null,
				null, null, null, null, null, new ValidateSamplesQueries(Context, recorder), new FieldQueries(Context, recorder));

			Assert.Empty(logic.GetSamplesAsync(new[] { "S1", "S2" }, CancellationToken.None).Result);

			// Expected order: the command carrying the page name, then the samples, then the
			// special-information fields for the same ids.
			Assert.Equal(3, recorder.Commands.Count);
			Assert.Equal("validate-samples", recorder.Commands[0].Values["pageName"]);
			// Each id gets its own numbered placeholder, SAMPLEID1 and SAMPLEID2 for the two ids
			// here.
			Assert.Equal("SELECT s.SAMPNO AS sampleId FROM SAMPLE s LEFT OUTER JOIN SUSERFLDS uf ON s.SAMPNO = uf.SAMPNO WHERE (( s.SAMPNO IN (@SAMPLEID1,@SAMPLEID2) ))", recorder.Commands[1].Sql);
			Assert.EndsWith("FROM LABOBJSPECINFO ls left join SIFORMDEF sf on ls.SIFLDNAME = sf.SIFLDNAME AND ls.SIFORMNAME = sf.SINFOFRM WHERE OBJTYPE = 'SAMPLE' AND ( ls.OBJID IN (@OBJECTID1,@OBJECTID2) ) ORDER BY ls.OBJID, ls.FIELDNUM", recorder.Commands[2].Sql);
			// Values are compared as a sequence, so each of the last two commands must carry
			// exactly the ids, in the order given, and no other parameter.
			Assert.All(recorder.Commands.Skip(1), c => Assert.Equal(new object[] { "S1", "S2" }, c.Values.Values));
		}

		/// <summary>
		/// The analysts offered for an analysis are narrowed by its training rules: the test, the
		/// method given (else the analysis's) and the analyst's status.
		/// </summary>
		[Fact]
		public void AnalystsAreNarrowedByTheTrainingRulesOfTheAnalysis()
		{
			var recorder = new Recorder();
			// Both query classes share the recorder, so the command carrying USE_ANALYST and
			// BATCH_APPROVAL must come before the analyst page query.
			var logic = new AnalystLogic(new AnalystQueries(Context, recorder), new SystemManagerQueries(Context, recorder));
			var request = new PageRequest<PersonnelTrainingRulesAnalystFilter>
			{
				Take = 1,
				IncludeTotal = true,
				Filter = new PersonnelTrainingRulesAnalystFilter { IncludeUsers = new[] { "AB" }, MethodReference = "EPA-200" }
			};

			// With no rows the total is 0; the tuple supplies the sample and analysis ids bound as
			// SAMPLEID and ANALYSISID.
			Assert.Equal(0, logic.GetAsync(request, new[] { ("S1", "CU") }).Result.TotalCount);

			Assert.Equal(new object[] { "USE_ANALYST", "BATCH_APPROVAL" }, recorder.Commands[0].Values.Values);
			var (sql, values) = recorder.Commands[1];
			Assert.Contains("FROM USERHEAD uh LEFT JOIN ANALYSTS an ON an.INITIALS = uh.INITIALS", sql);
			Assert.Contains("EXISTS (SELECT 1 FROM ANLTESTS ats WHERE ats.INITIALS = uh.INITIALS AND (ats.ACODE = @ANALYSISID OR ats.ACODE = 'ALLTESTS')", sql);
			// With MethodReference given, @METHOD wins; were it null, COALESCE would fall back to
			// the largest non-empty AREF of that sample's analysis.
			Assert.Contains("anlM.Method = COALESCE(@METHOD, (SELECT MAX(NULLIF(a.AREF, '')) FROM ANALYSIS a WHERE a.SAMPNO = @SAMPLEID AND a.ACODE = @ANALYSISID)", sql);
			Assert.Contains("AND ( uh.INITIALS IN (@INCLUDE1) )", sql);
			Assert.Contains("OFFSET @Offset ROWS FETCH NEXT @Limit ROWS ONLY", sql);
			// Take 1 on the first page becomes Offset 0 and Limit 1, and the one included user
			// becomes INCLUDE1.
			Assert.Equal(new Dictionary<string, object> { ["Offset"] = 0, ["Limit"] = 1, ["METHOD"] = "EPA-200", ["SAMPLEID"] = "S1", ["ANALYSISID"] = "CU", ["INCLUDE1"] = "AB" }, values);
		}
	}
}
