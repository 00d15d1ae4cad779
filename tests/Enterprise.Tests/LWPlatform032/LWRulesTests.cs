/*
 * Checks the rule catalogue of LWRules: GetRules lists each object type's rule names,
 * GetRuleCriteria returns a SQL filter for state rules whatever the letter case, and CheckRule
 * answers according to the object's type. The tests pass a KeyedObject whose type and table name
 * are the same string, holding a single key/value pair. With an empty connection string and no
 * session proxy, rules that must read data return false instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform032
{
	// Shares the static LogonInfo and the error log file with the dialog tests.
	[Collection(DialogsCollection.Name)]
	public class LWRulesTests
	{
		// The desktop host hands the rules its own LWObjects; this one carries a type and its keys.
		private class KeyedObject : LWObjects
		{
			private readonly string type;
			/// <summary>
			/// Holds the single key/value pair given to the constructor, returned unchanged by
			/// getUniqueKeyValuePair.
			/// </summary>
			private readonly Hashtable keys = new Hashtable();

			public KeyedObject(string type, string key, string value)
			{
				this.type = type;
				keys[key] = value;
			}

			public override Hashtable getUniqueKeyValuePair { get { return keys; } }
			public override string getType { get { return type; } }
			public override string getTableName { get { return type; } }
			public override bool getIsFileObject { get { return false; } }
		}

		[Fact]
		public void RulesOfAnObjectTypeAreItsRuleMethodsOnce()
		{
			LWRules rules = new LWRules();

			// Assert.Equal compares the arrays element by element, so the rule names must come
			// back in exactly this order.
			Assert.Equal(new[] { "SampHasNoPendingTest", "SampAutoValidated", "SampDoNotReport", "SampDoNotInvoice", "SampDoNotValidate" },
				rules.GetRules("SAMPLE"));
			Assert.Equal(new[] { "ReportTemplateAutoApproved" }, rules.GetRules("REPORTTEMPLATE"));

			// Twelve names are expected, and ExecuteRule must not be among them.
			string[] batchRules = rules.GetRules("QAQCBATCH");
			Assert.Equal(12, batchRules.Length);
			Assert.Contains("AnalysisNotInCompletedState", batchRules);
			Assert.DoesNotContain("ExecuteRule", batchRules);
		}

		[Fact]
		public void RuleCriteriaAreTheStateFiltersWhateverTheCase()
		{
			LWRules rules = new LWRules();
			LWObjects batch = new KeyedObject("QAQCBATCH", "BATCHID", "B1");

			Assert.Equal("SAMPLE.SSTATUS = 'I'", rules.GetRuleCriteria("SampleInPendingState", batch));
			Assert.Equal("SAMPLE.SSTATUS <> 'V'", rules.GetRuleCriteria("SAMPLENOTINVALIDATEDSTATE", batch));
			Assert.Equal("ANALYSIS.ASTATUS <> 1", rules.GetRuleCriteria("analysisNotInCompletedState", batch));
			// A rule without a state filter gives an empty string, not null.
			Assert.Equal(string.Empty, rules.GetRuleCriteria("SampAutoValidated", batch));
		}

		[Fact]
		public void SampleRulesApplyOnlyToSamplesAndOtherRulesGoToTheCustomOnes()
		{
			LWRules rules = new LWRules();
			// The type is given in mixed case, yet SampAutoValidated still holds below, so the
			// type comparison ignores case.
			LWObjects sample = new KeyedObject("Sample", "SAMPNO", "S1");
			// Same key as the sample but a different type, so a false result comes from the type
			// alone.
			LWObjects template = new KeyedObject("REPORTTEMPLATE", "SAMPNO", "S1");

			Assert.True(rules.CheckRule("SampAutoValidated", sample));
			Assert.True(rules.CheckRule("SAMPAUTOVALIDATED", sample, "Provider=none"));
			Assert.False(rules.CheckRule("SampAutoValidated", template));
			Assert.False(rules.CheckRule("NoSuchRule", sample));
			Assert.False(rules.CheckRule("NoSuchRule", sample, "Provider=none"));
		}

		[Fact]
		public void ARuleThatCannotReadItsDatabaseFails()
		{
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.TheSessionProxy = null;
			LWRules rules = new LWRules();
			LWObjects sample = new KeyedObject("SAMPLE", "SAMPNO", "S1");

			Assert.False(rules.CheckRule("SampHasNoPendingTest", sample));
			Assert.False(rules.CheckRule("SampDoNotReport", sample, "Provider=none;Data Source=nowhere"));
			Assert.False(rules.CheckRule("AllAnalysesCompleted", new KeyedObject("QAQCBATCH", "BATCHID", "B1"),
				"ANALYSIS.ASTATUS = 1", new List<ExpandoObject>()));
		}
	}
}
