/*
 * Checks three things about connections. ConnectionInfo rewrites a stored OLE DB connection string
 * into the form the data layer uses, for SQL Server and for Oracle. It takes the database time
 * zone offset from a process-wide store. SimcConnectionInfo is built from an application context's
 * connection and data path.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Xunit;

namespace Enterprise.Tests.Common
{
	public class ConnectionInfoTests
	{
		/// <summary>
		/// A settable context, so that SimcConnectionInfo can be built without the running
		/// application.
		/// </summary>
		private class Context : IApplicationContext
		{
			public int? UserId { get; set; }
			public string UserName { get; set; }
			public ConnectionInfo ConnectionInfo { get; set; }
			public long Hsec { get; set; }
			public bool IsMobile { get; set; }
			public string AppDataPath { get; set; }
		}

		[Fact]
		public void SqlServerRawStringIsRebuiltWithoutTheOleDbProvider()
		{
			var raw = "Provider=SQLOLEDB;Data Source=srv\\lab;Initial Catalog=LAB;User ID=lw;Password=a=b";
			var info = new ConnectionInfo(new DatabaseInfo { DatabaseName = "LAB", ConnectionString = raw, DbProvider = DbProvider.MsSql });

			Assert.False(info.IsOracle);
			Assert.Equal(raw, info.RawConnectionString);
			// For SQL Server the Provider part is dropped, key names are lower-cased and fixed
			// options are appended. A value that itself contains '=' stays whole, and the raw
			// string is kept as given.
			Assert.Equal("data source=srv\\lab;initial catalog=LAB;persist security info=True;user id=lw;password=a=b;MultipleActiveResultSets=True;App=EntityFramework", info.ConnectionString);
		}

		[Fact]
		public void OracleRawStringKeepsPartsOneToThree()
		{
			var info = new ConnectionInfo(new DatabaseInfo { DatabaseName = "ORA", ConnectionString = "Provider=OraOLEDB.Oracle;Data Source=LABDB;User Id=lw;Password=pw", DbProvider = DbProvider.Oracle });

			Assert.True(info.IsOracle);
			Assert.Equal(DbProvider.Oracle, info.Provider);
			// For Oracle the three parts after Provider are kept, each followed by a semicolon,
			// and the key names keep their case.
			Assert.Equal("Data Source=LABDB;User Id=lw;Password=pw;", info.ConnectionString);
		}

		[Fact]
		public void TimeZoneComesFromTheSharedStoreBeforeAnyQuery()
		{
			// Writes an offset of 180 minutes into the process-wide store under a name no other
			// test uses, so the constructor can read it without any query.
			TimeZoneInfoStore.Instance.Databases["TZ_STORE_TEST"] = 180;
			var stored = new ConnectionInfo(new DatabaseInfo { DatabaseName = "TZ_STORE_TEST", ConnectionString = "P;a=1;b=2;c=3;d=4" });
			var unnamed = new ConnectionInfo();

			Assert.Equal(180, stored.TimeZoneInMinutes);
			// A ConnectionInfo without a database name finds no entry and gets an offset of 0.
			Assert.Equal(0, unnamed.TimeZoneInMinutes);
		}

		[Fact]
		public void SimcConnectionTakesProviderTitleAndDataPaths()
		{
			var database = new DatabaseInfo { DatabaseName = "LAB", ConnectionString = "P;a=1;b=2;c=3;d=4", DbProvider = DbProvider.MsSql };
			var context = new Context { UserName = "ADM", AppDataPath = "C:\\app\\", ConnectionInfo = new ConnectionInfo(database) };

			var simc = new SimcConnectionInfo(context);

			// DatabaseType is the provider's title, SqlServer for MsSql, and the connection string
			// is passed on unchanged.
			Assert.Equal("SqlServer", simc.DatabaseType);
			Assert.Equal("P;a=1;b=2;c=3;d=4", simc.ConnectionString);
			// Both paths are built under AppDataPath: "data", and "tmp" below it.
			Assert.Equal("C:\\app\\data", simc.LogonInfoDataPath);
			Assert.Equal("C:\\app\\data\\tmp", simc.LogonInfoUserPath);
		}
	}
}
