/*
 * Hosts the licence setup control in a form and shows it with an empty connection string. It
 * checks the site grid's columns and the first tab's title, then clicks Close and checks that the
 * raised event reports a cancel with nothing saved.
 */
using System.Windows.Forms;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWPlatform026
{
	public class LWLicenseSetupUserControlTests
	{
		[Fact]
		public void TheLicenceSetupOpensWithItsSiteGridAndCloseReportsACancel()
		{
			// No database: the provider (OLE DB) does not run here.
			LogonInfo.ConnectionString = string.Empty;
			using (Form host = new Form())
			{
				LWLicenseSetupUserControl setup = new LWLicenseSetupUserControl();
				LWLicenseSetupUserControlEventArgs raised = null;
				// The handler keeps the event arguments. If the event never fires, raised stays
				// null and the later assertions throw.
				setup.OnLicenseSetupButtonClick += (sender, e) => raised = e;
				host.Controls.Add(setup);
				host.Show();
				Application.DoEvents();

				DataGridView sites = (DataGridView)setup.Controls.Find("dgvSites", true)[0];
				Assert.True(sites.Columns.Contains("Floating"));
				Assert.True(sites.Columns.Contains("Total"));
				Assert.Equal("Sites", ((TabControl)setup.Controls.Find("licenseSetupTab", true)[0]).TabPages[0].Text);

				((Button)setup.Controls.Find("btnClose", true)[0]).PerformClick();
				Assert.True(raised.IsCancelPressed);
				Assert.False(raised.IsRecordSaved);
				host.Close();
			}
		}
	}
}
