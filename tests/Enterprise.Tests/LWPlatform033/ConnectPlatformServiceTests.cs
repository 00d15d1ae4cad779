/*
 * Tests the service connectors against local ports. With nothing listening, connecting to the
 * authentication or email service returns false and writes a line to LWErrorLog.txt beside the
 * test host. With a messaging host opened by the test, a message created through the proxy is read
 * back by its number. The tests clear LogonInfo.ConnectionString and share the error log, so they
 * run in the serial dialogs collection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using LWPlatform;
using LWPlatformServices;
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
			// Port 0 lets the system pick a free port; stopping the listener leaves the port
			// closed, so connections to it are refused, or the test's own host can take it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port.ToString();
		}

		private static string ErrorLog()
		{
			// Returns an empty string when nothing has been logged yet, so Assert.Contains fails
			// instead of throwing.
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

		[Fact]
		public void AMessageSentThroughTheDataConnectorIsReadBack()
		{
			string port = ClosedPort();
			var binding = new NetTcpBinding();
			binding.Security.Mode = SecurityMode.None;
			var host = new ServiceHost(typeof(MailAndMessageService));
			host.AddServiceEndpoint(typeof(ILWMessaging), binding, "net.tcp://127.0.0.1:" + port + "/PRILETORService/LWMessaging");
			host.Open();
			try
			{
				ILWMessaging proxy;
				Assert.True(new ConnectLWDataService().ConnectMessageService("127.0.0.1", port, out proxy));

				int number = proxy.CreateNewMessage(new PRILETOR.LWServiceDataContracts.LWMessage { MessageBody = "sample 42 received" });

				Assert.Equal("sample 42 received", proxy.GetMessage(number).MessageBody);
				((ICommunicationObject)proxy).Abort();
			}
			finally
			{
				host.Close();
			}
		}
	}
}
