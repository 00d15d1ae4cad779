/*
 * Drives the electronic-signature dialog in its plain and authenticated modes. Each test builds
 * the dialog from a mode string and a caption text, shows it and pumps messages, then clicks OK.
 * ChooseReason supplies a reason by adding it to the combo and selecting it. Results are read from
 * DialogResult and from ESignComments, User and ESignApplyToAll, and the box of the authenticated
 * case is answered through the collection helper.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform024
{
	[Collection(DialogsCollection.Name)]
	public class ESignDialogTests
	{
		/// <summary>
		/// Without a database the dialog lists no reasons and takes no typed one: the reason that
		/// REASONMASTER would give is added to the list here.
		/// </summary>
		private static void ChooseReason(ESignDialog dialog, string reason)
		{
			var reasons = Find<ComboBox>(dialog, "cmbComments");
			reasons.Items.Add(reason);
			reasons.SelectedItem = reason;
		}

		private static T Find<T>(Control form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void ASignWithoutAuthenticationTakesTheReasonAndTheLoggedOnUser()
		{
			// Without authentication, the logged-on initials set here are expected back as the
			// signing user.
			LogonInfo.UserInitials = "JDO";
			using (var dialog = new ESignDialog("DEFAULT", "Sample [42] from Logged to Approved"))
			{
				dialog.Show();
				Application.DoEvents();
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(ESignDialog)).GetObject("$this.Icon"));
				Assert.False(Find<Panel>(dialog, "pnlMidAuthentication").Visible);
				// The label puts "ESignature required for " in front of the caption text passed to
				// the constructor.
				Assert.Equal("ESignature required for Sample [42] from Logged to Approved", Find<Label>(dialog, "lblComment").Text);

				ChooseReason(dialog, "Checked twice");
				// The checked box is expected to come back as ESignApplyToAll.
				Find<CheckBox>(dialog, "chkApplyToAll").Checked = true;
				Find<Button>(dialog, "btnOk").PerformClick();

				Assert.Equal(DialogResult.OK, dialog.DialogResult);
				Assert.Equal("Checked twice", dialog.ESignComments);
				Assert.Equal("JDO", dialog.User);
				Assert.True(dialog.ESignApplyToAll);
			}
		}

		[Fact]
		public void WithoutAReasonTheDialogStaysOpen()
		{
			using (var dialog = new ESignDialog("DEFAULT", "Sample [42]"))
			{
				dialog.Show();
				Application.DoEvents();
				Find<Button>(dialog, "btnOk").PerformClick();

				// With no reason chosen, OK leaves DialogResult None and the comments empty.
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				Assert.Equal("", dialog.ESignComments);
			}
		}

		[Fact]
		public void AnAuthenticatedSignAsksForTheUserAndThePasswordFirst()
		{
			using (var dialog = new ESignDialog("DEFAULT WITH AUTHENTICATION", "Sample [42]"))
			{
				dialog.Show();
				Application.DoEvents();
				Assert.True(Find<Panel>(dialog, "pnlMidAuthentication").Visible);
				ChooseReason(dialog, "Checked twice");

				// User and password are left empty, so OK raises one box and nothing is signed:
				// the result stays None and the comments stay empty although a reason was chosen.
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(dialog, "btnOk").PerformClick());

				Assert.Single(boxes);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				Assert.Equal("", dialog.ESignComments);
			}
		}
	}
}
