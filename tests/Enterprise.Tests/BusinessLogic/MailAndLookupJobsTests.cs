/*
 * Each test hands a RecordingConnection to real query classes, lets the job fail when its command
 * runs, and then reads back the last command's SQL and parameters. The mail insert script is
 * instead built straight into a QBulk and searched there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Paging;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.Filters;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	/// <summary>
	/// The mail, instrument, file, and access right jobs of 002 run into their 005 queries. The
	/// connection records each command's text and parameters and, having no server behind it, ends
	/// the job at SqlClient's own "connection not initialized" error.
	/// </summary>
	public class MailAndLookupJobsTests
	{
		/// <summary>
		/// Serves as its own connection factory, so every query class given it shares this object
		/// and its command list.
		/// </summary>
		internal class RecordingConnection : DbConnection, IConnectionFactory
		{
			private ConnectionState _state;
			public readonly List<SqlCommand> Commands = new List<SqlCommand>();
			public IDbConnection GetConnection(ConnectionInfo connectionInfo) => this;
			public override string ConnectionString { get; set; }
			public override string Database => "";
			public override string DataSource => "";
			public override string ServerVersion => "";
			public override ConnectionState State => _state;
			public override void ChangeDatabase(string databaseName) { }
			/// <summary>
			/// Open and Close only flip the recorded state, so callers that check State see an open
			/// connection.
			/// </summary>
			public override void Open() => _state = ConnectionState.Open;
			public override void Close() => _state = ConnectionState.Closed;
			protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
			protected override DbCommand CreateDbCommand()
			{
				// The command is never tied to a SqlConnection, which is why executing it throws
				// InvalidOperationException after its text and parameters are set.
				var command = new SqlCommand();
				Commands.Add(command);
				return command;
			}

			/// <summary>
			/// Collapses each whitespace run in the last command to one space, so checks do not
			/// depend on line breaks or indentation: FROM, a line break and an indent become FROM
			/// and one space.
			/// </summary>
			public string Sql => Regex.Replace(Commands.Last().CommandText, @"\s+", " ");
			/// <summary>
			/// Parameters of the last command, keyed by upper-cased name; two names that differ
			/// only in case would make ToDictionary throw.
			/// </summary>
			public Dictionary<string, object> Values => Commands.Last().Parameters.Cast<SqlParameter>().ToDictionary(p => p.ParameterName.ToUpper(), p => p.Value);
		}

		private static async Task EndsWithoutServer(RecordingConnection connection, Func<Task> job)
		{
			// ThrowsAsync wants exactly InvalidOperationException, and a recorded command shows
			// the job got as far as building its query.
			await Assert.ThrowsAsync<InvalidOperationException>(job);
			Assert.NotEmpty(connection.Commands);
		}

		[Fact]
		public async Task MailListsAreReadForTheObjectAndNewRecipientsCopyTheirNamedListAddress()
		{
			var context = AuditAndAccessTests.User();
			var connection = new RecordingConnection();
			var logic = new MailLogic(new MailQueries(context, connection, new QueryExecutor(context, connection)), new AuditTrailBasicLogic(context));

			await EndsWithoutServer(connection, () => logic.GetAsync("S1", "Sample"));
			Assert.Contains("FROM LABOBJMAILLIST ml", connection.Sql);
			Assert.Contains("ml.[PRIMARY] AS Prime", connection.Sql);
			// The object type is upper-cased before it is bound.
			Assert.Equal("SAMPLE", connection.Values["OBJTYPE"]);
			Assert.Equal("S1", connection.Values["OBJID"]);

			var bulk = new QBulk(false);
			var log = new AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory(new ChecksumGenerator(context, null, null)).Get()
				.Add(new AuditTrailFullObjectConfigurationModel());
			// The named list's row; lookups into its copy below ignore key case.
			var named = new Dictionary<string, object> { { "OBJID", "LAB" }, { "OBJTYPE", "MAILLIST" }, { "OBJNUMB", 2 }, { "EMAILADDRESS", "lab@example.org" }, { "HSEC", 4 } };
			logic.ApplyMailListInsertScript(bulk, "S1", "Sample", new MailListsDiffModel { Added = new[] { new MailModel { MlReference = "LAB", ObjNumb = "2", Prime = -1 } } },
				new[] { new Dictionary<string, object>(named, StringComparer.OrdinalIgnoreCase) }, log, "reason");

			var sql = bulk.ToString();
			Assert.StartsWith("INSERT INTO LABOBJMAILLIST", sql.Trim());
			Assert.Contains("[PRIMARY]", sql);
			Assert.Contains("EMAILADDRESS", sql);
			var values = bulk.DynamicParameters.ParameterNames.Select(name => bulk.DynamicParameters.Get<object>(name)).ToList();
			Assert.Contains("S1", values);
			Assert.Contains("SAMPLE", values);
			// The new recipient takes the address from the named list's row, but takes the user
			// name and Hsec 11 from the context, not the row's HSEC 4, and not its MAILLIST type.
			Assert.Contains("lab@example.org", values);
			Assert.Contains("AB", values);
			Assert.Contains(11L, values);
			Assert.DoesNotContain("MAILLIST", values);
		}

		[Fact]
		public async Task InstrumentSearchFiltersSortsAndPagesTheInstruments()
		{
			var context = AuditAndAccessTests.User();
			var connection = new RecordingConnection();
			var logic = new InstrumentLogic(new InstrumentQueries(context, connection), null, null, context);

			// Skip and Take become the OFFSET and LIMIT parameters, and IncludeTotal adds a
			// windowed count.
			await EndsWithoutServer(connection, () => logic.GetAsync(new PageRequest<InstrumentsFilter>
			{
				Skip = 20, Take = 10, IncludeTotal = true, SortField = "name", SortOrder = Priletor.Online.Common.Enums.SortOrder.Desc,
				Filter = new InstrumentsFilter { Location = "lab", IncludeCodes = new[] { "GC1", "GC2" } }
			}));

			Assert.Contains("FROM INSTRUMENTS i", connection.Sql);
			Assert.Contains("i.INSTNAME AS Name", connection.Sql);
			Assert.Contains("UPPER(i.INSTLOCATION) LIKE", connection.Sql);
			Assert.Contains("COUNT(*) OVER() AS Total", connection.Sql);
			Assert.Contains("inner1.Name DESC", connection.Sql);
			// The location filter is bound upper-cased and compared with UPPER of the column.
			Assert.Equal("LAB", connection.Values["INSTLOCATION"]);
			Assert.Equal(20, connection.Values["OFFSET"]);
			Assert.Equal(10, connection.Values["LIMIT"]);
			// Each included code gets a parameter of its own, named from INSTCODE.
			Assert.Equal(new object[] { "GC1", "GC2" }, connection.Values.Where(v => v.Key.StartsWith("INSTCODE")).Select(v => v.Value));
		}

		[Fact]
		public async Task CrystalReportFilesAreReadByTheirFileObjectType()
		{
			var context = AuditAndAccessTests.User();
			var connection = new RecordingConnection();
			var logic = new FileObjMgmtLogic(new FileObjMgmtQueries(context, connection));

			await EndsWithoutServer(connection, () => logic.GetObjectPublisherCrystalReportsAsync(CrystalReportTypes.Receipt));
			Assert.Contains("FROM FILEOBJMGMT WHERE 1 = 1 AND OBJECTTYPE = @OBJECTTYPE", connection.Sql);
			Assert.Equal("CRYSTAL_RECEIPTS", connection.Values["OBJECTTYPE"]);

			// The second call reads the newest command, now bound to the custody type.
			await EndsWithoutServer(connection, () => logic.GetObjectPublisherCrystalReportsAsync(CrystalReportTypes.Custody));
			Assert.Equal("CRYSTAL_CUSTODY", connection.Values["OBJECTTYPE"]);
		}

		[Fact]
		public async Task AccessRightsAreAskedForEverySampleAndAnalysisPair()
		{
			var context = AuditAndAccessTests.User();
			var connection = new RecordingConnection();
			var logic = new AccessRightLogic(context, new AccessRightQueries(context, connection), null, null, null, null, null);

			// S1 is passed twice but bound once, so two sample rows are crossed with the one
			// analysis code.
			await EndsWithoutServer(connection, () => logic.GetSamplesAnalysesAccessRights(new[] { "S1", "S2", "S1" }, new[] { "PH" }));

			Assert.Contains("CROSS JOIN (SELECT @SAMPLEID AS SAMPNO UNION ALL SELECT @SAMPLEID_1_ AS SAMPNO) r", connection.Sql);
			Assert.Contains("CROSS JOIN (SELECT @ACODE AS ACODE) c", connection.Sql);
			Assert.Contains("LEFT JOIN ANALYSIS a ON a.SAMPNO = r.SAMPNO AND a.ACODE = c.ACODE", connection.Sql);
			// The expected order puts the user's id and name, from the test context, before the
			// sample ids and the code.
			Assert.Equal(new object[] { 3, "AB", "S1", "S2", "PH" }, connection.Values.Values);
		}
	}
}
