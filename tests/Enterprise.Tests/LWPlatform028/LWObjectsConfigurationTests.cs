/*
 * Drives the object-type configuration form through its add and save buttons and checks which
 * controls lock or unlock at each step. Each test shows the form and pumps pending messages with
 * Application.DoEvents before it looks up controls. The blank-name save runs under
 * DialogsCollection.AnswerMessageBoxes, so the message box it raises is answered instead of
 * blocking the test.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform028
{
	[Collection(DialogsCollection.Name)]
	public class LWObjectsConfigurationTests
	{
		/// <summary>
		/// Searches nested containers as well, and throws IndexOutOfRangeException when no control
		/// has the name.
		/// </summary>
		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void AddingAnObjectTypeOpensItsNameForEntry()
		{
			using (var form = new LWObjectsConfiguration())
			{
				form.Show();
				Application.DoEvents();
				Assert.Equal("LWObjects Configuration", form.Text);
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(LWObjectsConfiguration)).GetObject("$this.Icon"));
				var name = Find<TextBox>(form, "txtObjectName");
				Assert.True(name.ReadOnly);

				Find<Button>(form, "btnAdd").PerformClick();
				Assert.False(name.ReadOnly);
				Assert.False(Find<DataGridView>(form, "dgvLWObjects").Enabled);
				Assert.False(Find<Button>(form, "btnAdd").Enabled);
			}
		}

		[Fact]
		public void ABlankNameIsRefusedAndTheSaveEndsAddMode()
		{
			using (var form = new LWObjectsConfiguration())
			{
				form.Show();
				Application.DoEvents();
				Find<Button>(form, "btnAdd").PerformClick();
				Find<TextBox>(form, "txtObjectName").Text = "   ";

				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(form, "btnSave").PerformClick());

				Assert.Single(boxes);
				Assert.True(Find<TextBox>(form, "txtObjectName").ReadOnly);
				Assert.True(Find<Button>(form, "btnAdd").Enabled);
			}
		}
	}
}
