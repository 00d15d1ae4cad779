using System;
using System.IO;
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform035
{
	public class LWSessionManagementTests
	{
		[Fact]
		public void TheSessionSettingsFormOpensWithItsTimeBoxes()
		{
			// No database: the provider (OLE DB) does not run here.
			LogonInfo.ConnectionString = string.Empty;
			using (LWSessionSettings form = new LWSessionSettings())
			{
				form.Show();
				Application.DoEvents();

				Assert.Equal("Configure Session Settings", form.Text);
				Assert.Equal("Timeout", form.Controls.Find("lblTimeout", true)[0].Text);
				Assert.Equal("Shutdown", form.Controls.Find("lblShutdown", true)[0].Text);
				// Without a database both boxes stay empty; closing validates them, so they get a valid pair first.
				Control timeout = form.Controls.Find("txtLockIntervalTime", true)[0];
				Control shutdown = form.Controls.Find("txtShutDownIntervalTime", true)[0];
				Assert.Equal("", timeout.Text);
				timeout.Text = "10";
				shutdown.Text = "15";
				form.Close();
			}
		}

		[Fact]
		public void AControlFileThatCannotBeReadIsNoLicenceInForce()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ctl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllBytes(Path.Combine(folder, "LE123456.CTL"), new byte[50]);

				Assert.False(LWSessionManagement.TimeBomb(folder));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
