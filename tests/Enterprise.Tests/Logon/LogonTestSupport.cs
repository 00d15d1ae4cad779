using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	/// <summary>The logon tests share ApplicationSpec.xml beside the test host and LogonInfo, so they run one at a time.</summary>
	[CollectionDefinition("Logon")]
	public class LogonCollection
	{
	}

	/// <summary>
	/// Writes ApplicationSpec.xml where AppSpec.ReadAppSpec() looks for it (beside the program) and
	/// answers the modal dialogs a form opens: each is recorded by its type and caption, then closed.
	/// </summary>
	internal sealed class LogonScene : IDisposable
	{
		internal static readonly string AppSpecFile = Application.StartupPath + @"\ApplicationSpec.xml";

		private readonly Timer timer = new Timer { Interval = 100 };
		private readonly HashSet<Form> answered = new HashSet<Form>();

		internal readonly List<string> Dialogs = new List<string>();
		internal readonly string LicenseFolder = Path.Combine(Path.GetTempPath(), "logon-" + Guid.NewGuid().ToString("N"));

		internal LogonScene()
		{
			Directory.CreateDirectory(LicenseFolder);
			timer.Tick += AnswerDialogs;
			timer.Start();
		}

		internal void WriteAppSpec(string licenseFolder)
		{
			File.WriteAllText(AppSpecFile,
				"<APPLICATION_SPEC><LICENSE_SERVER PATH=\"" + licenseFolder + "\"/><APPCONFIG VALUE=\"False\"/>" +
				"<PLATFORM_SERVER_PATH PATH=\"localhost\"/><PLATFORM_SERVER_PORT_TCP PORT=\"8991\"/></APPLICATION_SPEC>");
		}

		private void AnswerDialogs(object sender, EventArgs e)
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
			{
				if (form.Modal && answered.Add(form))
				{
					Dialogs.Add(form.GetType().Name + ": " + form.Text);
					form.DialogResult = DialogResult.No;
				}
			}
		}

		public void Dispose()
		{
			timer.Stop();
			timer.Dispose();
			File.Delete(AppSpecFile);
			Directory.Delete(LicenseFolder, true);
			LogonInfo.TheAuthenticationProxy = null;
			LogonInfo.TheSessionProxy = null;
			LogonInfo.TheLicenseProxy = null;
			LogonInfo.IsUserValidated = false;
		}
	}
}
