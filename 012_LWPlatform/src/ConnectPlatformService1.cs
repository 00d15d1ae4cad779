/*
 * Opens WCF net.tcp client channels to three services: authentication, session and license. Server
 * name and ports live in fields shared by every overload. Each overload taking a server and port
 * stores them and then calls the parameterless overload of the same name. That overload builds the
 * binding, opens the channel, keeps it in a field and subscribes to its Faulted event. The Faulted
 * handlers abort the broken channel and rebuild it through the same two-step path with the stored
 * server and port. Every Create method returns false and leaves a null out value when it fails,
 * after logging a localized message to file.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.Reflection;
using PRILETOR.Utilities.LWErrorHandler;
using PRILETOR.Utilities.LWUtilityClass;

namespace LWPlatform
{
    public class ConnectPlatformService1
    {
        /// <summary>
        /// Starts with an empty server name and default ports: 10001 for session, 10003 for license
        /// and 10005 for authentication. A server name must be set before any parameterless Create
        /// call can form a usable address.
        /// </summary>
        public ConnectPlatformService1()
        {
            theServerName = string.Empty;
            theLicenseServicePort = "10003";
            theSessionServicePort = "10001";
            theAuthenticationServicePort = "10005";
        }

        public ConnectPlatformService1(string serverName) : this()
        {
            theServerName = serverName;
        }

        /// <summary>
        /// Chains through the one-argument constructor to this one, so the defaults are set first
        /// and then overwritten. Note that the arguments arrive in the order authentication,
        /// license, session.
        /// </summary>
        public ConnectPlatformService1(string serverName, string authenticationServicePort, string licenseServicePort, string sessionServicePort) : this(serverName)
        {
            theLicenseServicePort = licenseServicePort;
            theAuthenticationServicePort = authenticationServicePort;
            theSessionServicePort = sessionServicePort;
        }

        /// <summary>
        /// Overwrites the stored server name on every call and delegates to the parameterless
        /// overload. Later reconnects after a fault therefore target the last server given here.
        /// </summary>
        public bool CreateAuthenticationSingletonObject(string serverName, string portName, out PRILETOR.LWALSContract.ILWAuthentication theAuthenticationProxy)
        {
            theAuthenticationProxy = null;
            theServerName = serverName;

            theAuthenticationServicePort = string.IsNullOrEmpty(portName) ? theAuthenticationServicePort : portName;

            try
            {
                if (!CreateAuthenticationSingletonObject(out theAuthenticationProxy))
                {
                    return false;
                }
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the authentication service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }

            return true;
        }

        public bool CreateSessionSingletonObject(string serverName, string portName, out PRILETOR.LWALSContract.ILWSession theSessionProxy)
        {
            theSessionProxy = null;
            theServerName = serverName;

            theSessionServicePort = string.IsNullOrEmpty(portName) ? theSessionServicePort : portName;

            try
            {
                if (!CreateSessionSingletonObject(out theSessionProxy))
                {
                    return false;
                }
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the session service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }

            return true;
        }

        public bool CreateLicenseSingletonObject(string serverName, string portName, out PRILETOR.LWALSContract.ILWLicense theLicenseProxy)
        {
            theLicenseProxy = null;
            theServerName = serverName;

            // With no port given, the license port stays at 10003 or whatever a constructor or
            // earlier call set.
            theLicenseServicePort = string.IsNullOrEmpty(portName) ? theLicenseServicePort : portName;

            try
            {
                if (!CreateLicenseSingletonObject(out theLicenseProxy))
                {
                    return false;
                }
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the license service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads theServerName and theAuthenticationServicePort as they stand, so call the
        /// two-argument overload or a constructor first. Any exception is caught and logged, and
        /// false is returned; the out value stays null.
        /// </summary>
        public bool CreateAuthenticationSingletonObject(out PRILETOR.LWALSContract.ILWAuthentication theAuthenticationProxy)
        {
            theAuthenticationProxy = null;

            try
            {
                // Lifts the buffer and message size limits to Int32.MaxValue and allows 20 minutes
                // for each send and receive. Large or slow calls on this channel are not cut off
                // by the binding defaults.
                NetTcpBinding netTcpBinding = new NetTcpBinding
                {
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = TimeSpan.FromMinutes(20),
                    ReceiveTimeout = TimeSpan.FromMinutes(20),
                };
                netTcpBinding.Security.Mode = SecurityMode.None;

                // The URI is built from the binding scheme (net.tcp), the server, the port and a
                // fixed service path. The expected server identity is the DNS name localhost.
                this.authenticationProxy = ChannelFactory<PRILETOR.LWALSContract.ILWAuthentication>.CreateChannel
                    (netTcpBinding, new EndpointAddress(new Uri(String.Format("{0}://{1}:{2}/{3}", netTcpBinding.Scheme, theServerName, theAuthenticationServicePort, "LWAuthenticationervice")), new DnsEndpointIdentity("localhost")));
                ((IClientChannel)this.authenticationProxy).Open();
                ((IClientChannel)this.authenticationProxy).Faulted += new EventHandler(AuthenticationProxy_Faulted);
                // The out value is set only after Open succeeded and the Faulted handler is
                // attached. A failure in Open throws into the catch block rather than raising
                // Faulted.
                theAuthenticationProxy = authenticationProxy;
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the authentication service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }
            return true;
        }

        public bool CreateSessionSingletonObject(out PRILETOR.LWALSContract.ILWSession theSessionProxy)
        {
            theSessionProxy = null;
            try
            {
                NetTcpBinding netTcpBinding = new NetTcpBinding
                {
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = TimeSpan.FromMinutes(20),
                    ReceiveTimeout = TimeSpan.FromMinutes(20),
                };
                netTcpBinding.Security.Mode = SecurityMode.None;

                // Same steps as the authentication channel, but with the session port and the
                // LWSessionService path.
                this.sessionProxy = ChannelFactory<PRILETOR.LWALSContract.ILWSession>.CreateChannel(netTcpBinding, new EndpointAddress(new Uri(String.Format("{0}://{1}:{2}/{3}", netTcpBinding.Scheme, theServerName, theSessionServicePort, "LWSessionService")), new DnsEndpointIdentity("localhost")));
                ((IClientChannel)this.sessionProxy).Open();
                ((IClientChannel)this.sessionProxy).Faulted += new EventHandler(SessionProxy_Faulted);
                theSessionProxy = sessionProxy;
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the session service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }
            return true;
        }

        public bool CreateLicenseSingletonObject(out PRILETOR.LWALSContract.ILWLicense theLicenseProxy)
        {
            theLicenseProxy = null;

            try
            {
                NetTcpBinding netTcpBinding = new NetTcpBinding
                {
                    MaxBufferPoolSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = TimeSpan.FromMinutes(20),
                    ReceiveTimeout = TimeSpan.FromMinutes(20),
                };
                netTcpBinding.Security.Mode = SecurityMode.None;

                // Same steps as the other channels, but with the license port and the
                // LWLicenseService path.
                this.licenseProxy = ChannelFactory<PRILETOR.LWALSContract.ILWLicense>.CreateChannel(netTcpBinding, new EndpointAddress(new Uri(String.Format("{0}://{1}:{2}/{3}", netTcpBinding.Scheme, theServerName, theLicenseServicePort, "LWLicenseService")), new DnsEndpointIdentity("localhost")));
                ((IClientChannel)this.licenseProxy).Open();
                ((IClientChannel)this.licenseProxy).Faulted += new EventHandler(LicenseProxy_Faulted);
                theLicenseProxy = licenseProxy;
            }
            catch
            {
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the license service"), Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ConnectPlatformService.cs", "CreateSingletonObject");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs when the channel faults. It aborts the channel, since a faulted channel can only be
        /// aborted, and then reconnects with the stored server and port. The field itself is the
        /// out argument, so it is cleared and then set to the new channel if reconnecting succeeds.
        /// </summary>
        private void AuthenticationProxy_Faulted(object sender, EventArgs e)
        {
            authenticationProxy = sender as PRILETOR.LWALSContract.ILWAuthentication;
            ((IClientChannel)authenticationProxy).Abort();
            CreateAuthenticationSingletonObject(theServerName, theAuthenticationServicePort, out authenticationProxy);
        }

        /// <summary>
        /// Same abort-and-reconnect for the session channel, with the stored session port.
        /// </summary>
        private void SessionProxy_Faulted(object sender, EventArgs e)
        {
            sessionProxy = sender as PRILETOR.LWALSContract.ILWSession;
            ((IClientChannel)sessionProxy).Abort();
            CreateSessionSingletonObject(theServerName, theSessionServicePort, out sessionProxy);
        }

        /// <summary>
        /// Same abort-and-reconnect for the license channel, with the stored license port.
        /// </summary>
        private void LicenseProxy_Faulted(object sender, EventArgs e)
        {
            licenseProxy = sender as PRILETOR.LWALSContract.ILWLicense;
            ((IClientChannel)licenseProxy).Abort();
            CreateLicenseSingletonObject(theServerName, theLicenseServicePort, out licenseProxy);
        }

        /// <summary>
        /// The last channel created for each service. The Faulted handlers replace it on reconnect.
        /// </summary>
        private PRILETOR.LWALSContract.ILWAuthentication authenticationProxy;
        private PRILETOR.LWALSContract.ILWSession sessionProxy;
        private PRILETOR.LWALSContract.ILWLicense licenseProxy;
        /// <summary>
        /// The target server and the three ports. Constructors and the two-argument Create
        /// overloads write these; the parameterless overloads and reconnects read them.
        /// </summary>
        private string theServerName;
        private string theLicenseServicePort;
        private string theSessionServicePort;
        private string theAuthenticationServicePort;
    }
}
