/*
 * Opens the logon form with a spec that points at an empty licence folder and checks its icon,
 * logo, buttons and lists. It then checks that no authentication proxy was set and no user was
 * validated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	[Collection("Logon")]
	public class LogonFormTests
	{
		/// <summary>
		/// Walks the control tree depth first, yielding each control before its descendants.
		/// </summary>
		private static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in AllControls(child))
				{
					yield return grandChild;
				}
			}
		}

		/// <summary>
		/// The licence folder holds no control file, so the logon stops before any service is
		/// connected.
		/// </summary>
		[Fact]
		public void TheFormOpensWithItsLogoIconAndControlsAndLetsNobodyIn()
		{
			using (LogonScene scene = new LogonScene())
			{
				scene.WriteAppSpec(scene.LicenseFolder);

				using (LogonForm form = new LogonForm("WIN_ENTERPRISE", new List<string> { "FULL" }))
				{
					Assert.Equal(16, form.Icon.Width);
					Assert.NotNull(AllControls(form).OfType<PictureBox>().Single().Image);
					// The captions are sorted, so the order of the buttons on the form does not
					// matter.
					Assert.Equal(new[] { "Cancel", "OK" }, AllControls(form).OfType<Button>().Select(b => b.Text).OrderBy(t => t));
					Assert.Equal(2, AllControls(form).OfType<ListBox>().Count());
				}
				Assert.Null(LogonInfo.TheAuthenticationProxy);
				Assert.False(LogonInfo.IsUserValidated);
			}
		}
	}
}
