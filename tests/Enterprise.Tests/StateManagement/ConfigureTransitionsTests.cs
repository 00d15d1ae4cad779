/*
 * Opens the workflow transition form with an empty connection string and a SQL Server database
 * type, then checks its controls by name. Every test goes through Open, which shows the form and
 * pumps pending messages before any assertion. LogonInfo is static and shared, so Open resets it
 * each time. The collection attribute keeps these tests from running in parallel with others in
 * DialogsCollection, which xUnit does for tests in the same collection.
 */
using System.Linq;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.StateManagement
{
	/// <summary>
	/// The workflow architect without a database: the form still opens with its four tabs, as the
	/// data access logs its failures.
	/// </summary>
	[Collection(DialogsCollection.Name)]
	public class ConfigureTransitionsTests
	{
		/// <summary>
		/// Searches nested containers too and takes the first match; a missing name throws
		/// IndexOutOfRangeException, and a wrong type throws InvalidCastException.
		/// </summary>
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		private static ConfigureTransitions Open()
		{
			// Set before the form is constructed, so each test starts from the same settings
			// whatever earlier tests left.
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.DatabaseType = "SQLSERVER";
			var form = new ConfigureTransitions();
			form.Show();
			// Lets window messages queued by Show be handled before the form is inspected.
			Application.DoEvents();
			return form;
		}

		[Fact]
		public void TheFormOpensWithItsTabsAndTheTransitionEditor()
		{
			using (var form = Open())
			{
				var tabs = Find<TabControl>(form, "tabControl1");
				// The tab order is checked, not just membership.
				Assert.Equal(new[] { "tpStateTransitions", "tpStateMaster", "tpActionMaster", "tpPrivileges" },
					tabs.TabPages.Cast<TabPage>().Select(p => p.Name).ToArray());
				Assert.Equal(new[] { "Manual", "Automatic" }, Find<ComboBox>(form, "cmbTransitionMode").Items.Cast<string>().ToArray());
				Assert.Contains("PERSISTED", Find<ComboBox>(form, "cmbStateType").Items.Cast<string>());
				Assert.Contains("DEFAULT WITH AUTHENTICATION", Find<ComboBox>(form, "cmbManualEsign").Items.Cast<string>());
				// Assert.Single fails on a missing name and also on a duplicate, which would make
				// Find ambiguous.
				foreach (var name in new[] { "dgvStateTransitions", "dgvStateMaster", "dgvActionMaster", "btnValidate", "btnShowGUI", "btnColor", "btnShiftUp" })
				{
					Assert.Single(form.Controls.Find(name, true));
				}
				// With no transitions the tab starts in add mode.
				Assert.False(Find<DataGridView>(form, "dgvStateTransitions").Enabled);
				Assert.False(Find<Button>(form, "btnAdd").Enabled);
			}
		}

		[Fact]
		public void ThePrivilegesTabHoldsThePrivilegeMasterAndItsCloseClosesTheForm()
		{
			using (var form = Open())
			{
				var tabs = Find<TabControl>(form, "tabControl1");
				// Selecting the tab and pumping messages lets any tab-change handling run before
				// the embedded control is read.
				tabs.SelectedTab = tabs.TabPages["tpPrivileges"];
				Application.DoEvents();
				var master = Find<PrivilegeMasterUserControl>(form, "privilegeMasterUserControl1");
				// Assert.Same checks reference identity, so the control must point at this exact
				// form instance.
				Assert.Same(form, master.TheParent);
				Assert.Single(master.Controls.Find("dgvPrivileges", true));

				Find<Button>(master, "btnClose").PerformClick();
				Application.DoEvents();

				// The close button hides the form; the using block still disposes it afterwards.
				Assert.False(form.Visible);
			}
		}

		[Fact]
		public void ChoosingAutomaticClearsAndLocksTheManualFields()
		{
			using (var form = Open())
			{
				var privileges = Find<ComboBox>(form, "cmbPrivileges");
				var esign = Find<ComboBox>(form, "cmbManualEsign");
				var mode = Find<ComboBox>(form, "cmbTransitionMode");
				// A value is chosen first so that the clearing done by Automatic can be observed.
				esign.SelectedItem = "AUTHENTICATION";

				// Changing SelectedItem raises the change events synchronously, so no DoEvents is
				// needed before asserting.
				mode.SelectedItem = "Automatic";
				Assert.False(privileges.Enabled);
				Assert.False(esign.Enabled);
				Assert.Equal("", esign.Text);
				Assert.True(Find<Button>(form, "btnAutoRulesBuilder").Enabled);

				// Only the re-enabling is checked on return to Manual; the cleared e-sign text is
				// not expected back.
				mode.SelectedItem = "Manual";
				Assert.True(privileges.Enabled);
				Assert.True(esign.Enabled);
			}
		}
	}
}
