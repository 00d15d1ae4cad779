/*
 * Opens the system menu's forms with an empty connection string, answers any message boxes they
 * raise, and checks their controls by name. It also checks the system menu's item list, its
 * privilege lookup, and help without a help file.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Enterprise.Tests.LWPlatform033;
using JalvoNix;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.JalvoNix
{
	/// <summary>
	/// The system menu's forms open without a database (their data access logs its failures) and
	/// show their controls; the about box has its icon and pictures.
	/// </summary>
	[Collection(DialogsCollection.Name)]
	public class DesktopFormsTests
	{
		private static T Find<T>(Control form, string name) where T : Control
		{
			// Searches child controls at every depth; a missing name fails on the empty array and
			// a wrong type fails on the cast.
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Shows the form; a form whose loading fails for want of a database says so in a message
		/// box, which is answered.
		/// </summary>
		private static void Show(Form form)
		{
			// An empty connection string makes the forms' data access fail instead of reaching a
			// database.
			LogonInfo.ConnectionString = string.Empty;
			DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () =>
			{
				form.Show();
				// Handles messages queued by showing the form while boxes are still being
				// answered.
				Application.DoEvents();
			});
		}

		[Fact]
		public void TheAboutBoxOpensWithItsIconAndPictures()
		{
			using (var form = new AboutBoxForm("6.3", null))
			{
				Show(form);
				// The icon is read from the form's resources by its key, not from the shown form.
				Assert.IsType<Icon>(new ComponentResourceManager(typeof(AboutBoxForm)).GetObject("$this.Icon"));
				Assert.NotNull(Find<PictureBox>(form, "PEPictureBox").Image);
				Assert.NotNull(Find<PictureBox>(form, "LinePictureBox").Image);
				Assert.StartsWith(Application.ProductName, Find<AboutBox>(form, "LWAboutBoxcontrol").ApplicationNameAndBuildInfo);
			}
		}

		[Fact]
		public void TheViewersOpenWithTheirFilters()
		{
			using (var form = new ErrorViewer())
			{
				Show(form);
				// The From filter starts seven days before today.
				Assert.Equal(System.DateTime.Today.AddDays(-7), Find<DateTimePicker>(form, "dtpFrom").Value.Date);
				Assert.Single(form.Controls.Find("dgvErrors", true));
			}
			using (var form = new AuditTrailViewer())
			{
				Show(form);
				Find<TextBox>(form, "txtObjectType").Text = "SAMPLE";
				Find<Button>(form, "btnSearch").PerformClick();
				Assert.Single(form.Controls.Find("dgvAuditTrail", true));
			}
			using (var form = new MessageConfig())
			{
				Show(form);
				Assert.Equal(0, Find<NumericUpDown>(form, "nudReServiceInterval").Value);
			}
		}

		[Fact]
		public void WithoutAKnownUserThePasswordIsNotChanged()
		{
			using (var form = new ChangePasswordForm("JDO", "LAB"))
			{
				Show(form);
				Assert.Equal("JDO", Find<Label>(form, "lblUserName").Text);
				Find<TextBox>(form, "txtOldPassword").Text = "old";
				Find<TextBox>(form, "txtNewPassword").Text = "new";
				Find<TextBox>(form, "txtConfirmPassword").Text = "new";

				// The OK click is expected to raise exactly one message box and to leave
				// DialogResult other than OK.
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK, () => Find<Button>(form, "btnOK").PerformClick());

				Assert.Single(boxes);
				Assert.NotEqual(DialogResult.OK, form.DialogResult);
			}
		}

		[Fact]
		public void TheSystemMenuListsItsItemsAndTheirPrivileges()
		{
			var items = new SystemMenuItemHandler().GetSystemMenuItems();

			// The items match the enum's names, in the same order.
			Assert.Equal(System.Enum.GetNames(typeof(SystemMenuItems)), items.ToArray());
			Assert.Equal("WORKFLOW_PRIV", SystemMenuItemHandler.GetPrivilegeFor("Workflow_Architect"));
			Assert.Equal("SET_EMAIL_SERVER", SystemMenuItemHandler.GetPrivilegeFor("Send_Email"));
			// An item without a privilege gives an empty string.
			Assert.Equal("", SystemMenuItemHandler.GetPrivilegeFor("Configure_License"));
		}

		[Fact]
		public void HelpWithoutAHelpFileSaysSoInsteadOfFailing()
		{
			string before = LWHelpIntegrator.HelpFile;
			try
			{
				// The help file path is static, so it is restored in finally; the missing file
				// should yield one message box, not an exception.
				LWHelpIntegrator.HelpFile = "/nonexistent/help.chm";
				var boxes = DialogsCollection.AnswerMessageBoxes(DialogResult.OK,
					() => SystemMenuItemHandler.HandleSystemMenuItem("Help"));

				Assert.Single(boxes);
			}
			finally
			{
				LWHelpIntegrator.HelpFile = before;
			}
		}
	}
}
