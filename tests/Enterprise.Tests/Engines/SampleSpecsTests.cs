/*
 * Runs SampleSpecs.Validate on results against limit tables and checks the violation written back
 * on each Result. WithSpecMaster installs SPECMASTER and SYSMGR in the shared repository for one
 * test; Check builds the limit table, validates one result and returns it. The pick-list test
 * instead uses a fake database that records each command.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ElroVel;
using Enterprise.Tests.BusinessLogic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Enterprise.Tests.Engines
{
	/// <summary>
	/// The spec check as 010 CalculationsProxy runs it: SPECMASTER and USE_62_PLATFORM come from
	/// the repository, the limits from a table the caller builds, one result per SampleSpecs.
	/// </summary>
	public class SampleSpecsTests
	{
		/// <summary>
		/// Each limit is a name and a number placed in NUMVALUE1 for ICP and LEAD; Validate must
		/// return true, and the caller reads the violation from the returned Result.
		/// </summary>
		private static Result Check(string result, params object[][] limits)
		{
			var specs = new DataTable();
			foreach (string column in new[] { "SPECNAME", "ANALYSISCODE", "ANALYTENAME", "NUMVALUE1", "NUMVALUE2", "TEXTVALUE" })
				specs.Columns.Add(column);
			foreach (object[] limit in limits)
				specs.Rows.Add(limit[0], "ICP", "LEAD", limit[1], null, null);

			var sampleResult = new Result { SAMPNO = "S1", ACODE = "ICP", ANALYTE = "LEAD", RESULT = result };
			var sampleSpecs = new SampleSpecs(new GenericDatabase("Data Source=nowhere", SqlClientFactory.Instance));
			sampleSpecs.TheResultList.Add(sampleResult);
			Assert.True(sampleSpecs.Validate(specs));
			return sampleResult;
		}

		/// <summary>
		/// The spec types set the direction: LSPEC and LWARN are GT and USPEC is LT, with violation
		/// types 1, 2 and 4, all at priority 1 and severity H. The tables go into the singleton
		/// repository and are removed in finally, so row edits made by one test do not reach the
		/// next.
		/// </summary>
		private static void WithSpecMaster(System.Action checks)
		{
			var specMaster = new DataTable("SPECMASTER");
			foreach (string column in new[] { "SPECNAME", "SPECTYPE", "PRIORITY", "SEVERITY", "VIOLTYPE" })
				specMaster.Columns.Add(column);
			specMaster.Rows.Add("LSPEC", "GT", "1", "H", "1");
			specMaster.Rows.Add("LWARN", "GT", "1", "H", "2");
			specMaster.Rows.Add("USPEC", "LT", "1", "H", "4");
			var sysMgr = new DataTable("SYSMGR");
			sysMgr.Columns.Add("SYSMGROPT");
			sysMgr.Columns.Add("SYSMGRBVAL");
			sysMgr.Rows.Add("USE_62_PLATFORM", "-1");
			DataSet repository = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository;
			repository.Tables.Add(specMaster);
			repository.Tables.Add(sysMgr);
			try
			{
				checks();
			}
			finally
			{
				repository.Tables.Remove(specMaster);
				repository.Tables.Remove(sysMgr);
			}
		}

		[Fact]
		public void ResultOutsideTheLimitsIsFlaggedWithItsViolation()
		{
			WithSpecMaster(() =>
			{
				// 12 is above USPEC 10, so the result gets violation 4 with the limit 10 as
				// VIOLVALUE; LSPEC 2 is met.
				Result high = Check("12", new object[] { "LSPEC", "2" }, new object[] { "USPEC", "10" });
				Assert.Equal(4, high.VIOLTYPE);
				Assert.Equal("10", high.VIOLVALUE);
				Assert.Equal(ValidateSampleSpecs.Severity.H, high.EnumSeverity);

				// 5 lies between 2 and 10, so there is no violation.
				Assert.Equal(0, Check("5", new object[] { "LSPEC", "2" }, new object[] { "USPEC", "10" }).VIOLTYPE);
			});
		}

		[Fact]
		public void TiedViolationsAreSettledByTheLimitBandTheResultFallsIn()
		{
			WithSpecMaster(() =>
			{
				// Below both LWARN 4 and LSPEC 2, same priority and severity: LSPEC wins.
				Assert.Equal(1, Check("1", new object[] { "LSPEC", "2" }, new object[] { "LWARN", "4" }).VIOLTYPE);
				// 3 is above LSPEC 2 but still below LWARN 4, so only LWARN is broken.
				Assert.Equal(2, Check("3", new object[] { "LSPEC", "2" }, new object[] { "LWARN", "4" }).VIOLTYPE);
			});
		}

		[Fact]
		public void EachResultOfTheListIsCheckedOnItsOwn()
		{
			WithSpecMaster(() =>
			{
				var specs = new DataTable();
				foreach (string column in new[] { "SPECNAME", "ANALYSISCODE", "ANALYTENAME", "NUMVALUE1", "NUMVALUE2", "TEXTVALUE" })
					specs.Columns.Add(column);
				specs.Rows.Add("USPEC", "ICP", "LEAD", "10", null, null);
				var high = new Result { SAMPNO = "S1", ACODE = "ICP", ANALYTE = "LEAD", RESULT = "12" };
				var blank = new Result { SAMPNO = "S2", ACODE = "ICP", ANALYTE = "LEAD", RESULT = "" };
				var inside = new Result { SAMPNO = "S3", ACODE = "ICP", ANALYTE = "LEAD", RESULT = "5" };
				var sampleSpecs = new SampleSpecs(new GenericDatabase("Data Source=nowhere", SqlClientFactory.Instance));
				sampleSpecs.TheResultList.AddRange(new[] { high, blank, inside });

				Assert.True(sampleSpecs.Validate(specs));
				Assert.Equal(4, high.VIOLTYPE);
				// The empty result gets no violation and does not stop the check of S3 after it.
				Assert.Equal(0, blank.VIOLTYPE);
				Assert.Equal(0, inside.VIOLTYPE);
			});
		}

		[Fact]
		public void TheViolationWithTheLowestPriorityNumberWins()
		{
			WithSpecMaster(() =>
			{
				DataTable specMaster = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"];
				specMaster.Rows[0]["PRIORITY"] = "10";
				// Priorities are edited on this test's fresh SPECMASTER rows, row 0 being LSPEC
				// and row 1 LWARN.
				specMaster.Rows[1]["PRIORITY"] = "2";

				// Below both LSPEC 2 (priority 10) and LWARN 4 (priority 2): LWARN wins.
				Assert.Equal(2, Check("1", new object[] { "LSPEC", "2" }, new object[] { "LWARN", "4" }).VIOLTYPE);
			});
		}

		/// <summary>A database whose ANL_LIST gives ICP the result pick list COLOURS, which holds no item asked for.</summary>
		private class PickListFactory : DbProviderFactory
		{
			/// <summary>
			/// Records each command with its SQL; Answer maps the SQL text to the table the command
			/// returns.
			/// </summary>
			public readonly ResultEntryJobTests.Recorder Commands = new ResultEntryJobTests.Recorder();
			public PickListFactory()
			{
				var anlList = new DataTable();
				foreach (string column in new[] { "RLT_TYPE", "RLT2_TYPE", "QUAL_TYPE" })
					anlList.Columns.Add(column);
				anlList.Rows.Add("PICKLIST-EXC:COLOURS", "", "");
				// Only the ANL_LIST query gets rows; every other query, the PICKLISTS lookup
				// included, gets null from the callback.
				Commands.Answer = sql => sql.Contains("FROM ANL_LIST") ? anlList : null;
			}
			public override DbConnection CreateConnection() => (DbConnection)Commands.GetConnection(null);
			public override DbCommand CreateCommand() => (DbCommand)Commands.GetConnection(null).CreateCommand();
			public override DbDataAdapter CreateDataAdapter() => new Adapter();
			/// <summary>
			/// DbDataAdapter is abstract, so an empty subclass is needed to create one.
			/// </summary>
			private class Adapter : DbDataAdapter { }
		}

		[Fact]
		public void AResultMissingFromThePickListViolatesPickListButNotNotPickList()
		{
			WithSpecMaster(() =>
			{
				DataTable specMaster = SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"];
				// LSPEC becomes a PICKLIST spec and LWARN a NOTPICKLIST spec.
				specMaster.Rows[0]["SPECTYPE"] = "PICKLIST";
				specMaster.Rows[1]["SPECTYPE"] = "NOTPICKLIST";
				// A text result and a numeric result are each checked against both specs, with a
				// fresh factory each time so the recorded commands belong to that one run.
				foreach (string result in new[] { "GREEN", "7" })
				{
					foreach (string specName in new[] { "LSPEC", "LWARN" })
					{
						var specs = new DataTable();
						foreach (string column in new[] { "SPECNAME", "ANALYSISCODE", "ANALYTENAME", "NUMVALUE1", "NUMVALUE2", "TEXTVALUE" })
							specs.Columns.Add(column);
						specs.Rows.Add(specName, "ICP", "LEAD", null, null, null);
						var factory = new PickListFactory();
						var checkedResult = new Result { SAMPNO = "S1", ACODE = "ICP", ANALYTE = "LEAD", RESULT = result };
						var sampleSpecs = new SampleSpecs(new GenericDatabase("Data Source=nowhere", factory));
						sampleSpecs.TheResultList.Add(checkedResult);

						Assert.True(sampleSpecs.Validate(specs));
						Assert.Contains(factory.Commands.Commands, c => c.Sql == "SELECT PLITEM,PLNAME FROM PICKLISTS WHERE PLNAME ='COLOURS' AND PLITEM = '" + result + "'");
						// The item is never found, so PICKLIST gives violation 1 and NOTPICKLIST
						// gives none.
						Assert.Equal(specName == "LSPEC" ? 1 : 0, checkedResult.VIOLTYPE);
					}
				}
			});
		}

		[Fact]
		public void TiedViolationsWithoutASevereOneStillGiveAViolation()
		{
			WithSpecMaster(() =>
			{
				foreach (DataRow spec in SpecificationEngineDataRepository.Instance().TheSpecificationDataRepository.Tables["SPECMASTER"].Rows)
					spec["SEVERITY"] = "M";

				Result low = Check("1", new object[] { "LSPEC", "2" }, new object[] { "LWARN", "4" });
				// With every severity at M, either tied violation may be chosen; the test only
				// requires that one is.
				Assert.Contains(low.VIOLTYPE, new[] { 1, 2 });
				Assert.Equal(ValidateSampleSpecs.Severity.M, low.EnumSeverity);
			});
		}
	}
}
