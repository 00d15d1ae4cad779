/*
 * Checks the SIMC export and document data entries on inputs that fail or finish before any
 * database access; the connection strings name no server.
 */
using System.IO;
using LWDocDataProvider;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.SIMCProxy;
using Xunit;

namespace Enterprise.Tests.Engines
{
	/// <summary>
	/// The report and export entries up to the point where they need the database.
	/// </summary>
	public class SIMCProxyTests
	{
		[Fact]
		public void ExportWithoutItsSchemaFileFailsBeforeLoading()
		{
			var proxy = new SimcProxy(new SimcConnectionInfo { UserName = "LAB", ConnectionString = "Provider=SQLOLEDB;Data Source=nowhere" });

			Assert.Throws<FileNotFoundException>(() => proxy.GetDataSet(Path.Combine(Path.GetTempPath(), "no-such-simc.xsd"), new[] { "S1" }));
		}

		[Fact]
		public void SampleListsThatNameNoSamplesLoadNothing()
		{
			var provider = new DocDataProvider("LAB", "LIMS", "SQLSERVER", "Provider=SQLOLEDB;Data Source=nowhere");

			// A list with no sample gives NO_SAMPS_FOUND and leaves the provider uninitialized,
			// while no_simc, even padded and in lower case, gives NO_SIMC_DATA and counts as
			// initialized.
			Assert.Equal("NO_SAMPS_FOUND", provider.Initialize("XX=12", false));
			Assert.False(provider.IsInitialized);
			Assert.Equal("NO_SIMC_DATA", provider.Initialize(" no_simc ", false));
			Assert.True(provider.IsInitialized);
		}
	}
}
