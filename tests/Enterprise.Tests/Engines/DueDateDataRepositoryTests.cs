using System.Data.OleDb;
using LWSIMCServer;
using LWSIMCServer.LWDueDateEngine;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Enterprise.Tests.Engines
{
	public class DueDateDataRepositoryTests
	{
		[Fact]
		public void QueriesThatFailAreLoggedAndLoadNothing()
		{
			var database = new GenericDatabase("Provider=SQLOLEDB;Data Source=nowhere", OleDbFactory.Instance);

			DueDateDataRepository.Instance().LoadDueDateRepositoryData(database, new UserInfo { DatabaseName = "LIMS", DatabaseType = "ORACLE" });

			Assert.Empty(DueDateDataRepository.Instance().TheDueDateDataStore.Tables);
		}
	}
}
