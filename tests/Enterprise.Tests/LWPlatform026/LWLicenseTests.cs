/*
 * Covers the default site configuration XML, the refusal of control files and the seat check for
 * option codes. The control-file theory writes a file of a given size into a fresh temporary
 * folder, optionally setting byte 123, and checks both the false result and the reason appended to
 * LWErrorLog.txt. The seat theory installs a remoting proxy as the session service, reporting a
 * chosen count of allocated seats, sets the total seats, and restores both in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using LWPlatform;
using PRILETOR.LWALSContract;
using Xunit;

namespace Enterprise.Tests.LWPlatform026
{
	public class LWLicenseTests
	{
		[Fact]
		public void TheDefaultSiteConfigHasEverySessionTypeAndOneFloatingSiteAtZero()
		{
			XElement config = XElement.Parse(LWLicense.GenerateSiteConfig());

			// Session types are expected in this document order.
			Assert.Equal(new[] { "EXPLORER", "DESKTOP", "AUTOMATION", "LOGIN" },
				config.Element("SESSIONTYPES").Elements("SESSIONTYPE").Select(e => (string)e.Attribute("NAME")));
			XElement site = config.Element("USERSITES").Elements("USERSITE").Single();
			Assert.Equal("FLOATING", (string)site.Attribute("NAME"));
			// The single FLOATING site must have exactly four user classes, each with COUNT "0".
			Assert.All(site.Elements("USERCLASS"), c => Assert.Equal("0", (string)c.Attribute("COUNT")));
			Assert.Equal(4, site.Elements("USERCLASS").Count());
		}

		// Each control file is refused before any licence data is published, and the reason is logged.
		[Theory]
		[InlineData(null, 0, 0, "Control file was not found")]
		[InlineData("LE12A456.CTL", 200, 80, "Control file name is not in 'LEXXXXXX.CTL' format")]
		[InlineData("LE123456.CTL", 50, 0, "Control file is invalid")]
		[InlineData("LE123456.CTL", 200, 59, "License file not compatible")]
		public void AControlFileThatIsMissingMisnamedShortOrTooOldIsRefused(string name, int size, byte version, string logged)
		{
			string folder = Path.Combine(Path.GetTempPath(), "ctl" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LWErrorLog.txt");
			try
			{
				if (name != null)
				{
					// The file is all zero bytes apart from byte 123, which is written only when
					// the file is longer than 123 bytes. So the 50-byte file has no version byte,
					// while the two 200-byte files carry 80 and 59 there.
					byte[] data = new byte[size];
					if (size > 123)
					{
						data[123] = version;
					}
					File.WriteAllBytes(Path.Combine(folder, name), data);
				}

				// Only text appended after this length is searched, so an older entry with the
				// same reason cannot satisfy the assertion; Math.Min covers a log that has become
				// shorter.
				int before = File.Exists(log) ? File.ReadAllText(log).Length : 0;
				// When name is null no file is written, leaving the folder empty.
				Assert.False(LWLicense.LWSerialInfoEx(folder, false));
				string text = File.ReadAllText(log);
				Assert.Contains(logged, text.Substring(Math.Min(before, text.Length)));
			}
			finally
			{
				// Removes the folder and its file; the shared error log is left in place.
				Directory.Delete(folder, true);
			}
		}

		// A seat must be free, and the two counted applications need their option code in the licence.
		[Theory]
		[InlineData("LWDESKTOP_DOTNET", "WIN_ENTERPRISE", 5, 5, false)]
		[InlineData("LWDESKTOP_DOTNET", "WIN_ENTERPRISE", 5, 4, true)]
		[InlineData("DISCHARGEMONITOR_DOTNET", "DISCHARGE", 5, 4, false)]
		[InlineData("LWDESKTOP_DOTNET", "", 5, 4, false)]
		public void AnOptionCodeNeedsAFreeSeat(string application, string optionCode, int seats, int allocated, bool expected)
		{
			ILWSession proxy = LogonInfo.TheSessionProxy;
			int total = LogonInfo.TotalNoOfLicenses;
			// With WIN_ENTERPRISE, 5 seats and 5 allocated give false and 4 allocated give true.
			// DISCHARGE for DISCHARGEMONITOR_DOTNET is false even with a free seat, and an empty
			// option code is false.
			LogonInfo.TheSessionProxy = (ILWSession)new SessionService(allocated).GetTransparentProxy();
			LogonInfo.TotalNoOfLicenses = seats;
			LogonInfo.GetOptionCodeInfo = null;
			try
			{
				Assert.Equal(expected, LWLicense.OptionCodeHasLicense(application, optionCode, "DB"));
			}
			finally
			{
				LogonInfo.TheSessionProxy = proxy;
				LogonInfo.TotalNoOfLicenses = total;
			}
		}

		/// <summary>The session service's count of seats in use; any other call returns the default.</summary>
		internal class SessionService : RealProxy
		{
			private readonly int allocated;

			public SessionService(int allocated) : base(typeof(ILWSession))
			{
				this.allocated = allocated;
			}

			/// <summary>
			/// Answers every call made through the proxy. GetTotalNoOfLicenseAllocated returns the
			/// configured count, and any other method returns its return type's default.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				IMethodCallMessage call = (IMethodCallMessage)msg;
				Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
				// Activator.CreateInstance on a value type gives its zeroed default, such as 0 or
				// false; void is excluded, and reference types get null.
				object result = call.MethodName == "GetTotalNoOfLicenseAllocated" ? allocated
					: type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				// The reply carries no out arguments and echoes the call's logical call context.
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}
	}
}
