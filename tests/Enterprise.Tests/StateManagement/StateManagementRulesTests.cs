/*
 * Exercises the state management logic beneath the forms without a database. It covers signature
 * reuse and skipping in SignDialogManager, two-way status maps in StatusHelper, and boolean rule
 * reduction in StateManager. It also checks a batch rule lookup, the rule list of the wrapper and
 * the graphical architect's refusal of an incomplete transition.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CalroTec;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using LWStateManagement;
using Xunit;

namespace Enterprise.Tests.StateManagement
{
	[Collection(DialogsCollection.Name)]
	public class StateManagementRulesTests
	{
		[Fact]
		public void AStoredSignatureIsReusedWithoutADialogOnceApplyToAllIsSet()
		{
			var manager = new SignDialogManager("SAMPLE", string.Empty);
			// Stores reason and user id 7; with ShowSignDialogEveryTime false, ShowSignDialog
			// returns true and copies these into SignFields without showing a dialog.
			manager.SetSilentSign("Checked twice", 7);
			manager.ShowSignDialogEveryTime = false;

			Assert.True(manager.ShowSignDialog("DEFAULT", "Logged", "Received", new Dictionary<string, object> { { "SAMPNO", "42" } }));
			// The reason sits under the SignReasonField key, the user id under the literal
			// "eSignUserId".
			Assert.Equal("Checked twice", manager.SignFields[SignDialogManager.SignReasonField]);
			Assert.Equal(7, manager.SignFields["eSignUserId"]);
		}

		[Fact]
		public void ATransitionWithoutAnESignTypeNeedsNoSignature()
		{
			var manager = new SignDialogManager("SAMPLE", string.Empty);

			// An e-sign type of a single space counts as none: the call returns false, accepts
			// null keys and leaves SignFields empty.
			Assert.False(manager.ShowSignDialog(" ", "Logged", "Received", null));
			Assert.Empty(manager.SignFields);
		}

		/// <summary>
		/// "I" maps to its text and back; the unknown "X" maps to "", and looking up "" returns "",
		/// as the ternary below expects.
		/// </summary>
		[Theory]
		[InlineData("I", "Incomplete (Analyses pending)")]
		[InlineData("X", "")]
		public void SampleStatusCodesMapToTheirTextAndBack(string code, string text)
		{
			Assert.Equal(text, StatusHelper.GetSstatusValue(code));
			Assert.Equal(text.Length == 0 ? "" : code, StatusHelper.GetSstatusKey(text));
		}

		[Fact]
		public void ProductionStatusesMapByNumber()
		{
			// Lookup takes a number: 1.5 gives "Collected", 99 "Completed", and the unmatched 42
			// gives "". The reverse lookup returns the number as the string "99".
			Assert.Equal("Collected", StatusHelper.GetPstatusValue(1.5));
			Assert.Equal("Completed", StatusHelper.GetPstatusValue(99));
			Assert.Equal("", StatusHelper.GetPstatusValue(42));
			Assert.Equal("99", StatusHelper.GetPsstatusKey("Completed"));
			Assert.Equal("", StatusHelper.GetPsstatusKey("Unknown"));
		}

		/// <summary>
		/// Traces: (true OR false) and (false OR true) both give true, so AND gives true; the chain
		/// ends AND false, giving false; the doubled space before NOT still parses, and NOT false
		/// gives true.
		/// </summary>
		[Theory]
		[InlineData("(true OR false) AND (false OR true)", true)]
		[InlineData("true AND true AND false", false)]
		[InlineData("true AND  NOT false", true)]
		public void ARuleIsReducedUntilOnlyItsValueIsLeft(string rule, bool expected)
		{
			Assert.Equal(expected, StateManager.ResolveRule(rule));
		}

		[Fact]
		public void ABatchRuleReadsTheBatchKey()
		{
			var keys = new Dictionary<string, object> { { "BATCHID", "B1" } };

			// An unknown rule name for a QaQcBatch entity, with only BATCHID in the keys and an
			// empty connection, yields false.
			Assert.False(new CalroTec.Logic.Rules.WFRules().CheckRule(new CalroTec.Models.ConnectionInfo(string.Empty, false), "NOSUCHRULE", CalroTec.Utils.Enums.WFEntityType.QaQcBatch, keys));
		}

		[Fact]
		public void TheWrapperListsTheRulesOfItsObjectType()
		{
			LogonInfo.ConnectionString = string.Empty;
			// ObjectTable selects the rule set, here SAMPLE; the list is filled even with an empty
			// connection string.
			var wrapper = new CalroTecWrapper(new CalroTecArgs(string.Empty, "SQLSERVER", 1, 0, 1) { ObjectTable = "SAMPLE" });

			Assert.Contains("SampLogedAtReady", wrapper.GetSupportedRules());
		}

		[Fact]
		public void TheGraphicalArchitectOpensAndRefusesATransitionWithoutTwoStates()
		{
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.DatabaseType = "SQLSERVER";
			using (var form = new GUIConfigureTransitions())
			{
				form.Show();
				Application.DoEvents();
				// Find throws if the panel is missing, so this also proves it exists.
				Assert.Equal("pnlDiagram", form.Controls.Find("pnlDiagram", true)[0].Name);

				// With no states chosen, the add button shows exactly one message box and adds
				// nothing to lstTransitions.
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => ((Button)form.Controls.Find("btnAddTransition", true)[0]).PerformClick());

				Assert.Single(boxes);
				Assert.Empty(((ListBox)form.Controls.Find("lstTransitions", true)[0]).Items);
			}
		}
	}
}
