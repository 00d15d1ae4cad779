/*
 * Tests AppSpec reading ApplicationSpec.xml, either from a given folder or from beside the
 * program, and the control-file dialog writing its chosen folder back into that file. Each test
 * runs inside a LogonScene, which supplies a temporary licence folder, answers modal dialogs and
 * deletes the spec afterwards. Reading fills static state on AppSpec and LogonInfo, so results are
 * checked straight after each call.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	[Collection("Logon")]
	public class AppSpecTests
	{
		[Fact]
		public void TheSpecOfAFolderGivesTheLicenceFolderAndThePlatformServer()
		{
			using (LogonScene scene = new LogonScene())
			{
				// The empty DELAY and PORT values yield defaults, 8990 for the port and 4000 for
				// the launch delay, as checked below.
				File.WriteAllText(scene.LicenseFolder + @"\ApplicationSpec.xml",
					"<APPLICATION_SPEC><LICENSE_SERVER PATH=\"" + scene.LicenseFolder + "\"/><LSESSION6 DELAY=\"\"/>" +
					"<PLATFORM_SERVER_PATH PATH=\"lims-server\"/><PLATFORM_SERVER_PORT PORT=\"\"/></APPLICATION_SPEC>");

				Assert.True(AppSpec.ReadAppSpec(scene.LicenseFolder));

				Assert.Equal(scene.LicenseFolder, AppSpec.ControlFilePath);
				Assert.Equal(scene.LicenseFolder + @"\SYSCFG\SYSCFG.DAT", AppSpec.SYSCFGFilePath);
				Assert.Equal(scene.LicenseFolder + @"\LWI18NRES.xml", LogonInfo.I18NFilePath);
				Assert.Equal("lims-server", LogonInfo.PlatformServerPath);
				Assert.Equal("8990", LogonInfo.PlatformServerPort);
				Assert.Equal(4000, LogonInfo.LSession6LaunchDelayTime);
			}
		}

		[Fact]
		public void TheSpecOfAFolderGivesThePlatformServerPortItHolds()
		{
			using (LogonScene scene = new LogonScene())
			{
				// When the TCP port element is present, its value is used, giving 8991 here.
				File.WriteAllText(scene.LicenseFolder + @"\ApplicationSpec.xml",
					"<APPLICATION_SPEC><LICENSE_SERVER PATH=\"" + scene.LicenseFolder + "\"/><PLATFORM_SERVER_PORT_TCP PORT=\"8991\"/></APPLICATION_SPEC>");

				Assert.True(AppSpec.ReadAppSpec(scene.LicenseFolder));
				Assert.Equal("8991", LogonInfo.PlatformServerPort);
			}
		}

		[Fact]
		public void ASpecWithoutLicenceFolderOrNoSpecAtAllIsRefusedAndKeepsTheFolder()
		{
			using (LogonScene scene = new LogonScene())
			{
				scene.WriteAppSpec(scene.LicenseFolder);
				Assert.True(AppSpec.ReadAppSpec());

				// An empty licence path and a folder with no spec both return false, and neither
				// replaces the control file path read before.
				File.WriteAllText(scene.LicenseFolder + @"\ApplicationSpec.xml", "<APPLICATION_SPEC><LICENSE_SERVER PATH=\"\"/></APPLICATION_SPEC>");
				Assert.False(AppSpec.ReadAppSpec(scene.LicenseFolder));
				Assert.False(AppSpec.ReadAppSpec(Path.Combine(scene.LicenseFolder, "missing")));

				Assert.Equal(scene.LicenseFolder, AppSpec.ControlFilePath);
			}
		}

		[Fact]
		public void TheChosenControlFileFolderIsWrittenToTheSpec()
		{
			using (LogonScene scene = new LogonScene())
			{
				// The spec starts with an empty licence path, so the dialog's choice is what fills
				// it.
				scene.WriteAppSpec("");
				string chosen = Path.Combine(scene.LicenseFolder, "license");

				using (frmSelectControlDialog dialog = new frmSelectControlDialog())
				{
					dialog.Show();
					dialog.Controls.Find("txtControlFilePath", false).Single().Text = chosen;
					((Button)dialog.Controls.Find("btnOK", false).Single()).PerformClick();

					Assert.Equal(DialogResult.OK, dialog.DialogResult);
				}

				// No dialog was raised, and reading the spec again returns the chosen folder, so
				// it was saved to the file.
				Assert.Empty(scene.Dialogs);
				Assert.Equal(chosen, AppSpec.ControlFilePath);
				Assert.True(AppSpec.ReadAppSpec());
				Assert.Equal(chosen, AppSpec.ControlFilePath);
			}
		}

		[Fact]
		public void WithoutASpecToWriteTheDialogSaysSoAndStaysOpen()
		{
			using (LogonScene scene = new LogonScene())
			{
				// With the spec file gone, the OK click shows one message box, leaves DialogResult
				// at None and creates no file.
				File.Delete(LogonScene.AppSpecFile);

				using (frmSelectControlDialog dialog = new frmSelectControlDialog())
				{
					dialog.Show();
					dialog.Controls.Find("txtControlFilePath", false).Single().Text = scene.LicenseFolder;
					((Button)dialog.Controls.Find("btnOK", false).Single()).PerformClick();

					Assert.Equal(DialogResult.None, dialog.DialogResult);
					Assert.Single(scene.Dialogs);
				}
				Assert.False(File.Exists(LogonScene.AppSpecFile));
			}
		}
	}
}
