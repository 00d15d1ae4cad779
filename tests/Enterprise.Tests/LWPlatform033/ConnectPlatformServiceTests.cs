using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LWPlatform;
using LWServiceConnector;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceContracts;
using Xunit;

namespace Enterprise.Tests.LWPlatform033
{
	[Collection(DialogsCollection.Name)]
	public class ConnectPlatformServiceTests
	{
		private static string ClosedPort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port.ToString();
		}

		private static string ErrorLog()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LWErrorLog.txt");
			return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
		}

		[Fact]
		public void WithNoAuthenticationServiceTheConnectionFailsAndIsLogged()
		{
			LogonInfo.ConnectionString = string.Empty;
			LogonInfo.TheAuthenticationProxy = null;
			ILWAuthentication proxy;

			bool connected = ConnectPlatformService.CreateInstance().ConnectAuthenticationService("localhost", ClosedPort(), out proxy);

			Assert.False(connected);
			Assert.Null(proxy);
			Assert.Null(LogonInfo.TheAuthenticationProxy);
			Assert.Contains("Unable to connect to the authentication service", ErrorLog());
		}

		[Fact]
		public void WithNoEmailServiceTheDataConnectorFailsAndIsLogged()
		{
			LogonInfo.ConnectionString = string.Empty;
			ILWEmailService proxy;

			bool connected = new ConnectLWDataService().ConnectEmailService("localhost", ClosedPort(), out proxy);

			Assert.False(connected);
			Assert.Contains("Unable to connect to the email service", ErrorLog());
		}
	}
}
