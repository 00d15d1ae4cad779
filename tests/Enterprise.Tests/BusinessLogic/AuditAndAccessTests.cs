/*
 * Tests the audit trail logic and the access right logic without a database. The audit tests chain
 * AuditTrailBasicLogic entries into a log box from AuditTrailLogBoxFactory, whose Save writes
 * reason and AUDITTRAIL inserts into a QBulk that is then searched. The access tests feed
 * AccessRightLogic prepared permission models or a fake query service. User() and Context are also
 * used by the other test classes in this namespace.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DesktopAliasesModel = CalroTec.Models.DesktopAliasesModel;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.BusinessLogic.Logic.Implementation;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Common.FieldMaps;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;
using Priletor.Online.Models.PageModels;
using Enterprise.Tests.LWPlatform033;
using Xunit;

namespace Enterprise.Tests.BusinessLogic
{
	public class AuditAndAccessTests
	{
		/// <summary>
		/// A settable IApplicationContext, so a test can change fields such as UserId on its own
		/// instance.
		/// </summary>
		internal class Context : IApplicationContext
		{
			public int? UserId { get; set; }
			public string UserName { get; set; }
			public ConnectionInfo ConnectionInfo { get; set; }
			public long Hsec { get; set; }
			public bool IsMobile { get; set; }
			public string AppDataPath { get; set; }
		}

		/// <summary>
		/// These values reappear in asserts elsewhere: AB as the user name, 11 as Hsec and 3 as
		/// UserId. No connection string is set.
		/// </summary>
		internal static Context User() => new Context { UserId = 3, UserName = "AB", Hsec = 11, ConnectionInfo = new ConnectionInfo { Provider = DbProvider.MsSql } };

		/// <summary>
		/// An object configuration that is audited globally; the flag sets AllowCustomReason.
		/// </summary>
		private static AuditTrailFullObjectConfigurationModel Audited(bool reasonRequired) =>
			new AuditTrailFullObjectConfigurationModel { RequiredGlobal = true, AllowCustomReason = reasonRequired };

		/// <summary>
		/// All parameter values of the bulk, without their generated names.
		/// </summary>
		private static List<object> Values(QBulk bulk) =>
			bulk.DynamicParameters.ParameterNames.Select(name => bulk.DynamicParameters.Get<object>(name)).ToList();

		/// <summary>
		/// Occurrences of part, from how much text shrinks when part is removed: abab with ab
		/// shrinks by 4, giving 2.
		/// </summary>
		private static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

		/// <summary>
		/// Changes go through the basic logic, the log box and the checksum into one bulk: the
		/// user's new reason first, then one AUDITTRAIL insert per real change.
		/// </summary>
		[Fact]
		public void AuditedChangesAreSavedWithTheUsersReasonAndAChecksum()
		{
			var context = User();
			var basic = new AuditTrailBasicLogic(context);
			var factory = new AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory(new ChecksumGenerator(context, null, null));
			// The box carries the reason given to Get, and Add sets the object's audit
			// configuration for the entries that follow.
			var log = factory.Get(new AuditTrailReasonModel { Reason = "typo" }).Add(Audited(true));

			log.Add(basic.GetAuditTrailString("S1", AuditTrailType.AuditTrail, "old", "new", "Project"));
			// old to new is a real change, while same to SAME differs only in letter case and is
			// expected to leave no entry, so PO never appears.
			log.Add(basic.GetAuditTrailString("S1", AuditTrailType.AuditTrail, "same", "SAME", "PO"));
			var bulk = new QBulk(false);
			factory.Save(bulk, false, 0);

			var sql = bulk.ToString();
			Assert.Contains("REASONMASTER", sql);
			Assert.Equal(1, Count(sql, "INSERT INTO AUDITTRAIL"));
			var values = Values(bulk);
			Assert.Contains("typo", values);
			Assert.Contains("AuditTrail", values);
			Assert.Contains("AB", values);
			Assert.DoesNotContain("PO", values);
		}

		[Fact]
		public void EntriesWithoutTheRequiredReasonAreSilentAndUnauditedObjectsLogNothing()
		{
			var context = User();
			var basic = new AuditTrailBasicLogic(context);
			var checksums = new ChecksumGenerator(context, null, null);

			var factory = new AuditTrailLog.AuditTrailLogBox.AuditTrailLogBoxFactory(checksums);
			// No reason is given, so the entry is written in Silent mode and no REASONMASTER row
			// is added.
			factory.Get().Add(Audited(true)).Add(basic.GetAuditTrailString("S1", AuditTrailType.AuditTrail, "a", "b", "Project"));
			var silent = new QBulk(false);
			factory.Save(silent, false, 0);
			Assert.Contains("Silent", Values(silent));
			Assert.Contains("Audited in Silent mode", Values(silent));
			Assert.DoesNotContain("REASONMASTER", silent.ToString());

			// A box already handed out keeps its reason until it is saved.
			factory.Get(new AuditTrailReasonModel { Reason = "first" });
			factory.Get(new AuditTrailReasonModel { Reason = "second" }).Add(Audited(true)).Add(basic.GetAuditTrailString("S1", AuditTrailType.AuditTrail, "a", "b", "Project"));
			var kept = new QBulk(false);
			factory.Save(kept, false, 0);
			Assert.Contains("first", Values(kept));
			Assert.DoesNotContain("second", Values(kept));

			// An object not audited globally logs nothing even with an entry, and a new entity's
			// configuration alone adds nothing either, so the bulk stays empty.
			factory.Get().Add(new AuditTrailFullObjectConfigurationModel { RequiredGlobal = false }).Add(basic.GetAuditTrailString("S1", AuditTrailType.AuditTrail, "a", "b", "Project"));
			factory.Get().Add(Audited(false), isNewEntity: true);
			var none = new QBulk(false);
			factory.Save(none, false, 0);
			Assert.False(none.Any());
		}

		[Fact]
		public void AuditPropertyNamesTakeTheSitesDesktopAliases()
		{
			var aliases = new DesktopAliasesModel { LogBatch = "Run", LocationCode = "Site", PONumber = "Order" };

			// Each sample field name is a fixed prefix followed by the site's alias for that
			// field.
			Assert.Equal("SH_LBAT_Run", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(SampleField.LogBatch, aliases));
			Assert.Equal("SH_LCOD_Site", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(SampleField.Loccode, aliases));
			// A site without the alias keeps the bare prefix.
			Assert.Equal("SH_PROJ_", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(SampleField.Project, aliases));
			// Hsec is named as it stands, without prefix or alias.
			Assert.Equal("Hsec", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(SampleField.Hsec, aliases));
			// Page fields are matched by the editable field's title.
			Assert.Equal("SH_PORD_Order", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(new FieldModel { FieldName = "poNumber" }, aliases));
			Assert.Equal("SH_DVAL_Do validation", AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(new FieldModel { FieldName = "doVal" }, aliases));
			// A page field with no known title has no audit name.
			Assert.Null(AuditTrailNameHelper.GetAuditTrailSampleFieldPropertyName(new FieldModel { FieldName = "unknown" }, aliases));
			// User fields combine US_US, the column number and the column name.
			Assert.Equal("US_US4_COLOR", AuditTrailNameHelper.GetAuditTrailUserFieldPropertyName(new FieldModel { ColumnId = 4, ColumnName = "COLOR" }, aliases));
		}

		/// <summary>
		/// An update of a stored analysis records, as reverted, the user who validated it and the
		/// validation date.
		/// </summary>
		[Fact]
		public void AnAnalysisUpdateRevertsItsValidatingUser()
		{
			// The stored analysis row, keyed by the query aliases of the analysis field map; the
			// new values are empty.
			var origin = new Dictionary<string, object>
			{
				[AnalysisMapping.Map[AnalysisField.Astatus].QueryAlias] = "6",
				[AnalysisMapping.Map[AnalysisField.Avaluser].QueryAlias] = "JD",
				[AnalysisMapping.Map[AnalysisField.Avaldate].QueryAlias] = new System.DateTime(2021, 1, 2)
			};

			var trails = new AuditTrailLogic(User(), null).GetAnalysisAuditTrails("S1", "PH", origin, new Dictionary<string, object>());

			// Exactly one trail is expected for the validating user, AH_PH_AVUS, and it holds the
			// old value JD.
			Assert.Equal("JD", trails.Single(t => t.ChangedItem == "AH_PH_AVUS").OldValueText);
		}

		/// <summary>
		/// A baseline that grants read and edit; each test turns single flags on or off from here.
		/// </summary>
		private static AnalysisPermissionsModel Permissions() => new AnalysisPermissionsModel
		{
			AnalysisCode = "PH",
			AnalysisExists = true,
			RoleAnalysisEdit = true,
			RoleAnalysisEnter = true,
			UserIsAnalystByStatus = true
		};

		/// <summary>
		/// The access of one analysis is read from its loaded permissions: edit needs the role for
		/// the analysis' status, the ownership and the training rules.
		/// </summary>
		[Fact]
		public void AnAnalysisIsEditableWithTheRoleForItsStatus()
		{
			// All services are null, since this call reads nothing but the permission model passed
			// to it.
			IAccessRightLogic logic = new AccessRightLogic(User(), null, null, null, null, null, null);

			var access = logic.GetAccessRightsFromPermissions(Permissions(), true);

			Assert.True(access.AccessRead);
			Assert.True(access.AccessEdit);
			Assert.False(access.AccessAdd);
			Assert.Empty(access.AccessEditReasons);
		}

		[Fact]
		public void EditIsRefusedWithTheReasonOfEachRuleThatFails()
		{
			IAccessRightLogic logic = new AccessRightLogic(User(), null, null, null, null, null, null);

			var notEntered = Permissions();
			// Status zero without the enter role refuses edit with the role reason, which
			// skipCheckRoles lifts.
			notEntered.AnalysisStatusIsZero = true;
			notEntered.RoleAnalysisEnter = false;
			Assert.Equal(new[] { "PAGE_LIMITED_ACCESS_ROLE_REASON" }, logic.GetAccessRightsFromPermissions(notEntered, true).AccessEditReasons);
			Assert.True(logic.GetAccessRightsFromPermissions(notEntered, true, skipCheckRoles: true).AccessEdit);

			var owned = Permissions();
			// Ownership is active and the user owns the analysis only for reading, so read is
			// granted and edit refused.
			owned.AnalysisOwnershipActive = true;
			owned.UserIsAnalysisReadOwner = true;
			var ownedAccess = logic.GetAccessRightsFromPermissions(owned, true);
			Assert.True(ownedAccess.AccessRead);
			Assert.Equal(new[] { "PAGE_ANALYSIS_LIMITED_OWNERSHIP_REASON" }, ownedAccess.AccessEditReasons);

			var untrained = Permissions();
			// Training rules are active, but the user is not an analyst by test until that flag is
			// set.
			untrained.AnalystByTestIsActive = true;
			Assert.Equal(new[] { "PAGE_LIMITED_ACCESS_TRAINING_RULES_REASON" }, logic.GetAccessRightsFromPermissions(untrained, true).AccessEditReasons);
			untrained.UserIsAnalystByTest = true;
			Assert.True(logic.GetAccessRightsFromPermissions(untrained, true).AccessEdit);

			var missing = Permissions();
			missing.AnalysisExists = false;
			// The second argument true makes existence count: a missing analysis may be added but
			// not read.
			var missingAccess = logic.GetAccessRightsFromPermissions(missing, true);
			Assert.True(missingAccess.AccessAdd);
			Assert.False(missingAccess.AccessRead);
			Assert.Contains("PAGE_LIMITED_ACCESS_OBJECT_NOT_FOUND_REASON", missingAccess.AccessReadReasons);
			// Bulk callers check existence themselves.
			Assert.True(logic.GetAccessRightsFromPermissions(missing, false).AccessRead);

			// No permission model gives no access object at all.
			Assert.Null(logic.GetAccessRightsFromPermissions(null, true));
		}

		[Fact]
		public async Task EachAnalysisCodeTakesTheAccessOfItsTrainingRules()
		{
			// The fake answers any call with one training rule row for PH.
			var rules = FakeService<IAnalysesListQueries>.Create((operation, args) => Task.FromResult<IEnumerable<AnalysisPersonnelTrainingRulesModel>>(new[]
			{
				new AnalysisPersonnelTrainingRulesModel { AnalysisCode = "PH", UserIsAnalystByStatus = true }
			}));
			IAccessRightLogic logic = new AccessRightLogic(User(), null, null, null, null, null, rules);

			// Results come back keyed by analysis code.
			var access = (await logic.GetAnalysesPersonnelTrainingRulesAccessRightsAsync(new[] { "PH" }))["PH"];

			Assert.True(access.AccessRead);
			Assert.True(access.AccessEdit);
		}
	}
}
