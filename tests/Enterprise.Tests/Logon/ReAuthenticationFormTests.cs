/*
 * Opens the re-authentication form in each mode and checks its title, a 16-pixel icon and a logo
 * image.
 */
using System.Linq;
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	[Collection("Logon")]
	public class ReAuthenticationFormTests
	{
		/// <summary>
		/// Each row pairs a mode with the exact caption expected for it.
		/// </summary>
		[Theory]
		[InlineData(AuthenticationMode.REAUTHENTICATION, "PRILETOR - User Verification")]
		[InlineData(AuthenticationMode.SYSTEMTIMEOUT, "PRILETOR - Reactivation After Timeout")]
		public void TheFormOpensWithTheTitleOfItsMode(AuthenticationMode mode, string title)
		{
			using (LogonScene scene = new LogonScene())
			{
				ConnectPlatformService.CreateInstance().ApplicationExit += () => { };
				using (ReAuthenticationForm form = new ReAuthenticationForm())
				{
					// The mode is set before Show, and the title is read right after.
					form.TheAuthenticationMode = mode;
					form.Show();
					Assert.Equal(title, form.Text);
					Assert.Equal(16, form.Icon.Width);
					Assert.NotNull(form.Controls.Find("LogoPictureBox", true).OfType<PictureBox>().Single().Image);
				}
			}
		}
	}
}
