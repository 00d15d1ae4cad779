/*
 * Exercises the privilege form's add, cancel and save buttons. Add mode locks the grid, the add
 * button and the delete button, and cancel releases them again. The form is shown and its messages
 * pumped before any control is read. The save runs inside DialogsCollection.AnswerMessageBoxes,
 * which answers and records the one message box raised.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform030
{
	[Collection(DialogsCollection.Name)]
	public class PrivilegeMasterTests
	{
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void AddingAPrivilegeFreesTheDetailsAndCancelGoesBackToTheList()
		{
			using (var form = new PrivilegeMaster())
			{
				form.Show();
				Application.DoEvents();
				Assert.Equal("Privileges", form.Text);
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(PrivilegeMaster)).GetObject("$this.Icon"));
				var grid = Find<DataGridView>(form, "dgvPrivileges");
				var add = Find<Button>(form, "btnAdd");

				add.PerformClick();
				Assert.False(grid.Enabled);
				Assert.False(add.Enabled);
				Assert.False(Find<Button>(form, "btnDeletePrivilege").Enabled);

				Find<Button>(form, "btnCancel").PerformClick();
				Assert.True(grid.Enabled);
				Assert.True(add.Enabled);
			}
		}

		[Fact]
		public void ABlankPrivilegeIsRefusedAndTheFormStaysInAddMode()
		{
			using (var form = new PrivilegeMaster())
			{
				form.Show();
				Application.DoEvents();
				Find<Button>(form, "btnAdd").PerformClick();
				// Only the description box is filled; the save still raises one message box, and
				// the form stays in add mode with the grid and add button disabled.
				Find<TextBox>(form, "txtPrivDesc").Text = "Approve samples";

				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(form, "btnSave").PerformClick());

				Assert.Single(boxes);
				Assert.False(Find<Button>(form, "btnAdd").Enabled);
				Assert.False(Find<DataGridView>(form, "dgvPrivileges").Enabled);
			}
		}
	}
}
