/*
 * With the connection string emptied, so that no privilege lookup can reach a database, both
 * email-server privilege checks must return false; the connection string is restored afterwards.
 */
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.LWEmailServer
{
	public class EmailServerTests
	{
		[Fact]
		public void PrivilegesThatCannotBeCheckedAreDenied()
		{
			string connection = LogonInfo.ConnectionString;
			LogonInfo.ConnectionString = string.Empty;
			try
			{
				EmailServer server = new EmailServer();

				Assert.False(server.ChkServerConfigPriv());
				Assert.False(server.ChkSendMailPriv());
			}
			finally
			{
				LogonInfo.ConnectionString = connection;
			}
		}
	}
}
