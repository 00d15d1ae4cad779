/*
 * Tests administration logic by building each logic or query class around the shared user context
 * from AuditAndAccessTests, passing null for services the tested path does not reach. Rules are
 * checked through return values and exception messages. Script builders are checked through the
 * SQL text and parameter values gathered in a QBulk. Database calls are checked through the
 * SqlException that a closed port raises.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Exceptions;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.BusinessLogic.Logic.Implementation.Validators;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.DataAccess.Repositories.Abstract;
using Priletor.Online.DirectQuery.DirectQueries;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.BatchesModels;
using Priletor.Online.Models.CollectionGroups;
using Enterprise.Tests.LWPlatform033;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	public class AdministrationTests
	{
		/// <summary>
		/// Points the standard user's connection at port 1 of the local machine, where no server is
		/// expected, so a call that passes its own checks ends in a SqlException.
		/// </summary>
		private static AuditAndAccessTests.Context UserOnClosedServer()
		{
			var context = AuditAndAccessTests.User();
			context.ConnectionInfo = new ConnectionInfo(new DatabaseInfo
			{
				DbProvider = DbProvider.MsSql,
				DatabaseName = "LIMSTEST",
				ConnectionString = "Provider=SQLOLEDB;Data Source=127.0.0.1,1;Initial Catalog=LIMSTEST;User ID=lims;Password=lims"
			});
			return context;
		}

		/// <summary>
		/// A run of X's, in either letter case, is a zero-padded counter of that width: 000041
		/// becomes 000042.
		/// </summary>
		[Fact]
		public void LogBatchNumbersContinueTheStoredCounter()
		{
			var generator = new LogBatchNumberGenerator(0);

			Assert.Equal("000042", generator.GenerateNewLogBatchNumber("XXXXXX", "000041"));
			Assert.Equal("00000008", generator.GenerateNewLogBatchNumber("xxxxxxxx", "00000007"));
		}

		[Fact]
		public void CountersRestartOnAForeignNumberAndStopAtTheirWidth()
		{
			var generator = new LogBatchNumberGenerator(0);
			var today = DateTime.UtcNow.ToString("yyyy-MM-dd-");

			// A stored number that does not fit the mask restarts the counter at 000001, as 41
			// does for six X's and the letters ABCDEF do.
			Assert.Equal("000001", generator.GenerateNewLogBatchNumber("XXXXXX", "41"));
			Assert.Equal("000001", generator.GenerateNewLogBatchNumber("XXXXXX", "ABCDEF"));
			// The date takes today's UTC value whatever the stored one was. A counter already at
			// 999 stays at 999 instead of growing a digit, while 012 carries on to 013.
			Assert.Equal(today + "999", generator.GenerateNewLogBatchNumber("YYYY-MM-DD-XXX", "2020-01-01-999"));
			Assert.Equal(today + "013", generator.GenerateNewLogBatchNumber("YYYY-MM-DD-XXX", "2020-01-01-012"));
			// With no X's and no stored number, only the date is filled in, shifted by the
			// constructor's 1440 minutes.
			Assert.Equal("USR-" + DateTime.UtcNow.AddMinutes(1440).ToString("yyyy-MM-dd"), new LogBatchNumberGenerator(1440).GenerateNewLogBatchNumber("USR-YYYY-MM-DD", null));
		}

		/// <summary>
		/// A batch type that allows no ad hoc parameters refuses a parameter it does not name, even
		/// one of a type it uses, and takes the one it names.
		/// </summary>
		[Fact]
		public async Task LogBatchParametersOutsideTheConfigurationAreRefused()
		{
			// Config and batch both hold one NUMBER parameter, so only the name differs between
			// the refused call and the accepted one.
			var validator = new BatchValidator(null);
			var config = new LogBatchConfigModel { Parameters = new[] { new Parametr { Prompt = "Temperature", Type = "NUMBER", ParameterValidation = new ParameterValidation() } } };
			LogBatchCreateModel Batch(string name) => new LogBatchCreateModel { Parameters = new[] { new GroupParameter { ParamName = name, ParamType = "NUMBER", ParamValue = "5" } } };

			// Any exception type is accepted; only the message is pinned.
			var error = await Assert.ThrowsAnyAsync<Exception>(() => validator.Validate(config, Batch("Colour")));
			Assert.Equal("Unspecified parameters are not allowed", error.Message);
			Assert.True(await validator.Validate(config, Batch("Temperature")));
		}

		/// <summary>
		/// A validated date parameter passes inside its range, also when one bound is left empty,
		/// and is refused, not thrown on, when left empty itself.
		/// </summary>
		[Fact]
		public async Task LogBatchDatesOutsideTheirRuleAreRefused()
		{
			var validator = new BatchValidator(null);
			var range = new DateParams { MinDate = new DateTime(2020, 1, 1), MaxDate = new DateTime(2030, 1, 1) };
			var config = new LogBatchConfigModel { Parameters = new[] { new Parametr { Prompt = "Sampled", Type = "DATE", ParameterValidation = new ParameterValidation { validate = true, DateParams = range } } } };
			LogBatchCreateModel Batch(string value) => new LogBatchCreateModel { Parameters = new[] { new GroupParameter { ParamName = "Sampled", ParamType = "DATE", ParamValue = value } } };

			Assert.True(await validator.Validate(config, Batch("2024-05-06T00:00:00")));
			// An empty date gives false, not a parse exception.
			Assert.False(await validator.Validate(config, Batch("")));
			// config still holds this range object, so clearing MaxDate leaves the next call with
			// only a lower bound.
			range.MaxDate = null;
			Assert.True(await validator.Validate(config, Batch("2024-05-06T00:00:00")));
		}

		/// <summary>
		/// A privilege is switched only when the application knows its name; a known one is
		/// written to the user's resources in the database.
		/// </summary>
		[Fact]
		public void PrivilegesAreSwitchedInTheDatabaseOnlyUnderKnownNames()
		{
			var context = UserOnClosedServer();
			var logic = new PrivilegeLogic(context, new PrivilegeQueries(context, new ConnectionFactory()));

			// An unknown name fails with ArgumentException before any connection is tried.
			// GetAwaiter().GetResult() rethrows the task's own exception, not an
			// AggregateException.
			Assert.Throws<ArgumentException>(() => logic.SwitchPrivilegeForUser("NOT_A_PRIVILEGE", 3).GetAwaiter().GetResult());
			// A name taken from the Privilege enum passes the check and fails only at the
			// database.
			Assert.Throws<SqlException>(() => logic.SwitchPrivilegeForUser(Privilege.PSREORDER.ToString(), 3).GetAwaiter().GetResult());
		}

		[Fact]
		public async Task UpdatingTheBuiltInDashboardLeavesTheUsersDefaultAlone()
		{
			var calls = new List<string>();
			var builtIn = new Priletor.Online.DataAccess.Entities.Dashboard { Id = 1, UserId = -1 };
			// Records each repository operation and answers GetAsync with the built-in dashboard,
			// whose UserId is -1.
			var repository = FakeService<IDashboardRepository>.Create((operation, args) =>
			{
				calls.Add(operation);
				return operation == "GetAsync" ? Task.FromResult(builtIn) : Task.CompletedTask;
			});

			await new DashboardLogic(AuditAndAccessTests.User(), repository, null).Update(new DashboardModel { Id = 1, IsDefault = true });

			Assert.DoesNotContain("ResetDefault", calls);
			Assert.False(builtIn.IsDefault);
		}

		[Fact]
		public void SavedViewsBelongToAUser()
		{
			var context = UserOnClosedServer();
			var queries = new CustomViewQueries(context, new ConnectionFactory());

			var anonymous = UserOnClosedServer();
			anonymous.UserId = null;
			// A context without a UserId is refused in the constructor, before any query runs.
			Assert.Throws<LogicValidationException>(() => new CustomViewLogic(anonymous, queries));
			Assert.Throws<SqlException>(() => new CustomViewLogic(context, queries).GetAsync(CustomViewType.Sample).GetAwaiter().GetResult());
		}

		/// <summary>
		/// Deleting an analysis attachment in a save queues the row's delete and, under the
		/// combined sample/analysis type, the user's entry and the silent one naming the file.
		/// </summary>
		[Fact]
		public void DeletedAttachmentsAreQueuedWithTheirAuditEntries()
		{
			var context = AuditAndAccessTests.User();
			var files = new FileLogic(new FileQueries(context, null), null, new AuditTrailLogic(context, null));
			var audit = new AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory(new ChecksumGenerator(context, null, null));
			var log = audit.Get().Add(new AuditTrailFullObjectConfigurationModel { RequiredGlobal = true });
			// The stored row that number 2 refers to; its file name and its ObjId, shown as S1|PH,
			// reach the audit values.
			var stored = new[] { new FileInfoModel { ObjId = "S1_|_PH", ObjType = "SAMP_ANALYSIS", ObjNumb = 2, ObjSpec = "report.pdf" } };
			var bulk = new QBulk(false);

			files.ApplyDeleteScript(bulk, "S1_|_PH", "SAMP_ANALYSIS", new[] { 2 }, stored, "PH", log, "wrong file");
			// Saved after the delete script, the log box writes the entries that script added into
			// the same bulk.
			audit.Save(bulk, false, 0);

			var sql = bulk.ToString();
			Assert.Contains("DELETE FROM LABOBJOBJECTS", sql);
			// Counts occurrences by how much the text shrinks: removing two copies of the
			// 22-character phrase takes away 44 characters, giving 2.
			Assert.Equal(2, (sql.Length - sql.Replace("INSERT INTO AUDITTRAIL", "").Length) / "INSERT INTO AUDITTRAIL".Length);
			var values = bulk.DynamicParameters.ParameterNames.Select(name => bulk.DynamicParameters.Get<object>(name)).ToList();
			Assert.Contains("SAMPLE|ANALYSIS|ATTACHMENT", values);
			Assert.Contains("S1|PH", values);
			Assert.Contains("report.pdf", values);
			Assert.Contains("wrong file", values);
			Assert.Contains("Attachment deleted", values);
			Assert.Contains("SAMP_ANALYSIS", values);
		}

		[Fact]
		public void CollectionGroupsNeedANameBeforeTheyAreStored()
		{
			// Every service is null, as both refusals come from validation before any service is
			// used.
			var logic = new CollectionGroupLogic(AuditAndAccessTests.User(), null, null, null, null, null, null, null, null, null);

			Assert.Equal("Model not found.", Assert.Throws<LogicValidationException>(() => logic.CreateAsync(null).GetAwaiter().GetResult()).Message);
			Assert.Equal("Collection group name is required.", Assert.Throws<LogicValidationException>(() => logic.CreateAsync(new CollectionGroupCreateModel { CollectionGroupName = "" }).GetAwaiter().GetResult()).Message);
		}

		[Fact]
		public void EmptyCommentsAreDeletedAndOthersWrittenUnderTheirNumber()
		{
			var queries = new LabObjCommentsQueries(AuditAndAccessTests.User(), null);
			var bulk = new QBulk(false);

			// Empty text turns the save into a DELETE; text of its own, as for number 3, is
			// written without one.
			var delete = queries.GenerateSaveCommentScript(bulk.DynamicParameters, new LabObjCommentModel { ObjectType = "GROUP", ObjectId = "B1", CommentNumber = 2, CommentText = "" });
			var save = queries.GenerateSaveCommentScript(bulk.DynamicParameters, new LabObjCommentModel { ObjectType = "GROUP", ObjectId = "B1", CommentNumber = 3, CommentText = "checked" });

			Assert.StartsWith("DELETE FROM LABOBJCOMMENTS", delete);
			Assert.Contains("LABOBJCOMMENTS", save);
			Assert.DoesNotContain("DELETE", save);
			var values = bulk.DynamicParameters.ParameterNames.Select(name => bulk.DynamicParameters.Get<object>(name)).ToList();
			Assert.Contains("checked", values);
			// AB is the test user's UserName, written along with the comment.
			Assert.Contains("AB", values);
		}
	}
}
