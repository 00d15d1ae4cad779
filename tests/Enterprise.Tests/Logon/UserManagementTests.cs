/*
 * With no connection string and no session proxy, UserManagement fails each check: no password is
 * changed or matched, no privilege is granted, and the user number is 0.
 */
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	[Collection("Logon")]
	public class UserManagementTests
	{
		[Fact]
		public void WithoutADatabaseNoPasswordIsChangedOrAcceptedAndNoPrivilegeGranted()
		{
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.TheSessionProxy = null;
			UserManagement users = new UserManagement();

			Assert.False(users.ChangePassword(7, "old", "new", "LIMS"));
			Assert.False(users.IsValidPassword(7, "old", "LIMS"));
			Assert.False(users.IsUserHasPrivileged(7, "LIMS"));
			Assert.Equal(0, users.GetUserNumber("RJ", "LIMS"));
		}
	}
}
