/*
 * Opens frmStringBuilder for the SAMPLE object with a starting rule, drives its connector buttons,
 * rule list and backspace, then clicks Done. An accepted rule sets DialogResult to OK and exposes
 * the text through RESULT. A refused rule raises one message box, answered through
 * DialogsCollection, and leaves RESULT empty.
 */
using System.Linq;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.StateManagement
{
	/// <summary>
	/// frmStringBuilder lists the rules the workflow engine supports for the object and accepts
	/// only well-formed expressions of them.
	/// </summary>
	[Collection(DialogsCollection.Name)]
	public class RuleBuilderTests
	{
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// oldRule seeds the expression being edited; the backspace test shows it appears in
		/// txtResult.
		/// </summary>
		private static frmStringBuilder Open(string oldRule)
		{
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.DatabaseType = "SQLSERVER";
			var form = new frmStringBuilder("SAMPLE", oldRule);
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Selecting a rule appends it to the expression: "SampHasTest", then AND, then this pick
		/// gives "SampHasTest AND SampHasNoPendingTest", tokens joined by single spaces.
		/// </summary>
		private static void Pick(ListBox rules, string rule)
		{
			rules.SelectedItem = rule;
		}

		[Fact]
		public void RulesJoinedByAConnectorMakeTheResult()
		{
			using (var form = Open("SampHasTest"))
			{
				var rules = Find<ListBox>(form, "lstRules");
				Assert.Contains("SampHasNoPendingTest", rules.Items.Cast<object>());
				Find<Button>(form, "btnAnd").PerformClick();
				Pick(rules, "SampHasNoPendingTest");

				Find<Button>(form, "btnDone").PerformClick();

				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.Equal("SampHasTest AND SampHasNoPendingTest", form.RESULT);
			}
		}

		/// <summary>
		/// Cases: two operands with no connector, an unclosed parenthesis, connectors with no
		/// operands, and two groups with no connector between them.
		/// </summary>
		[Theory]
		[InlineData("SampHasTest SampHasNoPendingTest")]
		[InlineData("( SampHasTest AND SampHasNoPendingTest")]
		[InlineData("AND OR")]
		[InlineData("( SampHasTest ) ( SampHasNoPendingTest )")]
		public void AMalformedRuleIsRefused(string rule)
		{
			using (var form = Open(rule))
			{
				// Done is clicked inside the helper so its message box is answered with OK instead
				// of blocking the test.
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(form, "btnDone").PerformClick());

				Assert.Single(boxes);
				Assert.Equal("", form.RESULT);
				Assert.NotEqual(DialogResult.OK, form.DialogResult);
			}
		}

		[Fact]
		public void BackspaceDropsTheLastTokenAndAnEmptyRuleIsAccepted()
		{
			// Two backspaces take "SampHasTest AND" to "SampHasTest" and then to empty, and an
			// empty rule is accepted with RESULT "".
			using (var form = Open("SampHasTest AND"))
			{
				var backspace = Find<Button>(form, "btnBackspace");
				backspace.PerformClick();
				Assert.Equal("SampHasTest", Find<TextBox>(form, "txtResult").Text);
				backspace.PerformClick();

				Find<Button>(form, "btnDone").PerformClick();

				Assert.Equal(DialogResult.OK, form.DialogResult);
				Assert.Equal("", form.RESULT);
			}
		}
	}
}
