using System;
using LWPlatform;
using Xunit;

namespace Enterprise.Tests.Logon
{
	public class SessionTypeTests
	{
		/// <summary>
		/// LogonForm maps the requested modes to session types by name (SetModes) and lets a user
		/// in only when the user's class (USERHEAD.USER_CLASS, default 8) is among the OR of the
		/// allowed modes; the web logon reads the same codes under its own names.
		/// </summary>
		[Theory]
		[InlineData("DESKTOP", 8, SessionType.Full, SessionType.ANALYTIC, SessionType.FLOATER)]
		[InlineData("EXPLORER", 2, SessionType.ReadOnly, SessionType.REPORT, SessionType.PUBLIC)]
		[InlineData("LOGIN", 4, SessionType.Login, SessionType.NONBENCH, SessionType.NODELOCKED)]
		[InlineData("AUTOMATION", 16, SessionType.Automation, SessionType.ADMIN, SessionType.ALSONLY)]
		public void AUserClassPassesTheModeOfItsCodeAndNoOther(string modeName, int userClass, SessionType mode, SessionType desktopClass, SessionType webClass)
		{
			Assert.Equal(mode, (SessionType)Enum.Parse(typeof(SessionType), modeName, false));
			Assert.Equal(mode, (SessionType)userClass);
			Assert.Equal(desktopClass, webClass);
			Assert.Equal(desktopClass, desktopClass & mode);

			SessionType otherModes = (SessionType.ReadOnly | SessionType.Login | SessionType.Full | SessionType.Automation) & ~mode;
			Assert.NotEqual(desktopClass, desktopClass & otherModes);
		}
	}
}
