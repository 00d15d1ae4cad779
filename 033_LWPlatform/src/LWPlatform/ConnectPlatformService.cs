/*
 * Keeps one shared object that opens WCF net.tcp client channels to three remote services
 * (authentication, session and license) and hands each opened channel back through an out
 * parameter, its own field and the matching static property of LogonInfo. Callers get the object
 * from CreateInstance, then call a Connect...Service overload that takes a server name and port;
 * that overload records the endpoint and calls the single-argument overload, which builds the
 * binding, opens the channel and handles failures. Communication failures are retried by recursion
 * up to three times per service, after which a Yes/No dialog lets the user start another round or
 * give up, which logs the error and raises ApplicationExit or closes the application. Each opened
 * channel gets a Faulted handler that reconnects through the same path, and all of this shares the
 * stored server name, ports, per-service retry counters and one dialog flag.
 */
using System;
using PRILETOR.LWALSContract;
using System.ServiceModel;
using System.Windows.Forms;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatform
{
    /// <summary>
    /// Instances come only from the private constructors called by CreateInstance, so the static
    /// field below holds the one object the process uses; its server name and ports are later
    /// overwritten by each Connect...Service call that takes a server name.
    /// </summary>
    public class ConnectPlatformService
    {
        #region Public Delegates

        /// <summary>
        /// Raised instead of Application.Exit when the user answers No to the retry dialog in any
        /// of the three connect methods; with no subscriber the code falls back to
        /// Application.Exit. Subscribers take no arguments and run before the connect method
        /// returns false.
        /// </summary>
        public event ApplicationExit ApplicationExit; 

        #endregion

        #region Class Member Declarations

        /// <summary>
        /// An instance of the authentication service proxy object
        /// </summary>
        private ILWAuthentication authenticationProxy;

        /// <summary>
        /// An instance of the session service proxy object
        /// </summary>
        private ILWSession sessionProxy;

        /// <summary>
        /// An instance of the license service proxy object
        /// </summary>
        private ILWLicense licenseProxy;

        /// <summary>
        /// The singleton instance for this class
        /// </summary>
        private volatile static ConnectPlatformService theConnectPlatformService;

        /// <summary>
        /// Name of the server remote service is running on
        /// </summary>
        private string theServerName;

        /// <summary>
        /// Port License service is running in
        /// </summary>
        private string theLicenseServicePort;

        /// <summary>
        /// Port Session service is running in
        /// </summary>
        private string theSessionServicePort;

        /// <summary>
        /// Port Authentication service is running in
        /// </summary>
        private string theAuthenticationServicePort;

        /// <summary>
        /// Instance variable declared as a flag to display dialog
        /// </summary>
        private bool display_Dialog;

        /// <summary>
        /// Indicator used to indicate the number of time attemp to invoke the session service operation.
        /// </summary>
        private int sessionServiceConnectionAttemptCount;

        /// <summary>
        /// Indicator used to indicate the number of time attemp to invoke the Authentication service operation.
        /// </summary>
        private int authenticateServiceConnectionAttemptCount;

        /// <summary>
        /// Indicator used to indicate the number of time attemp to invoke the license service operation.
        /// </summary>
        private int licenseServiceConnectionAttemptCount;

        #endregion

        #region Constructor

        /// <summary>
        /// Class Constructor
        /// </summary>
        private ConnectPlatformService()
            : base()
        {
            // Defaults used until the longer constructors or a Connect...Service call replace
            // them: no server name, and one fixed port string per service that is pasted unchanged
            // into the net.tcp address.
            this.theServerName = string.Empty;
            this.theLicenseServicePort = "10003";
            this.theSessionServicePort = "10001";
            this.theAuthenticationServicePort = "10005";
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the default ports are set, then
        /// replaces only the server name.
        /// </summary>
        private ConnectPlatformService(string serverName)
            : this()
        {
            this.theServerName = serverName;
        }

        /// <summary>
        /// Parameter order is authentication, license, session, which differs from the order of the
        /// assignments below; chaining through the one-argument constructor sets the server name
        /// and the defaults before these three ports overwrite them.
        /// </summary>
        private ConnectPlatformService(string serverName, string authenticationServicePort, string licenseServicePort, string sessionServicePort)
            : this(serverName)
        {
            this.theLicenseServicePort = licenseServicePort;
            this.theAuthenticationServicePort = authenticationServicePort;
            this.theSessionServicePort = sessionServicePort;
        }
        #endregion

        #region Class Member Define

        /// <summary>
        /// Gets the single instance of this class, creating it if needed
        /// </summary>
        /// <returns>the instance of this class</returns>
        public static ConnectPlatformService CreateInstance()
        {
            // The first CreateInstance call of any overload decides the starting server name and
            // ports; later calls return the same object and ignore their arguments. For example,
            // CreateInstance("a") followed by CreateInstance("b") gives both callers an instance
            // whose server is "a" until a connect call changes it.
            if (ConnectPlatformService.theConnectPlatformService == null)
            {
                ConnectPlatformService.theConnectPlatformService = new ConnectPlatformService();
            }
            return ConnectPlatformService.theConnectPlatformService;
        }

        /// <summary>
        /// Gets the single instance of this class, creating it if needed
        /// </summary>
        /// <returns>the instance of this class</returns>
        public static ConnectPlatformService CreateInstance(string serverName)
        {
            // Same rule as the parameterless overload: serverName is used only if no instance
            // exists yet.
            if (ConnectPlatformService.theConnectPlatformService == null)
            {
                ConnectPlatformService.theConnectPlatformService = new ConnectPlatformService(serverName);
            }
            return ConnectPlatformService.theConnectPlatformService;
        }

        /// <summary>
        /// Gets the single instance of this class, creating it if needed
        /// </summary>
        /// <returns>the instance of this class</returns>
        public static ConnectPlatformService CreateInstance(string serverName, string authenticationServicePort, string licenseServicePort, string sessionServicePort)
        {
            // The four values only take effect when this call creates the instance; otherwise the
            // existing server name and ports are kept.
            if (ConnectPlatformService.theConnectPlatformService == null)
            {
                ConnectPlatformService.theConnectPlatformService = new ConnectPlatformService(serverName, authenticationServicePort, licenseServicePort, sessionServicePort);
            }
            return ConnectPlatformService.theConnectPlatformService;
        }

        /// <summary>
        /// Connect to PrileTor Authentication Server.
        /// </summary>
        /// <param name="serverName">PrileTor Server name</param>
        /// <param name="portName">Authentication service port name</param>
        /// <param name="theAuthenticationProxy">Authentication Proxy</param>
        /// <returns>Returns true, if connection is established and returns flase if 
        /// flase to establish connection.</returns>
        public bool ConnectAuthenticationService(string serverName,
            string portName,
            out ILWAuthentication theAuthenticationProxy)
        {
            // C# requires the out parameter to be assigned on every path, including the catch
            // below, so it starts as null and stays null when the connection fails.
            theAuthenticationProxy = null;

            // The server name is overwritten unconditionally and is shared with the other two
            // services, so connecting one service with a new name also redirects later reconnects
            // of the other two.
            this.theServerName = serverName;
            // An empty or null port keeps the stored value: ("srv", "", ...) reuses "10005" from
            // the constructor, while ("srv", "9000", ...) stores "9000", which later reconnects
            // also use.
            this.theAuthenticationServicePort = string.IsNullOrEmpty(portName)
                ? this.theAuthenticationServicePort
                : portName;
            // The single-argument overload catches its own connection errors, so this catch only
            // sees exceptions thrown from its error paths, such as the dialog, the logging calls
            // or an ApplicationExit subscriber; these are written to the file log and reported as
            // a failed connection.
            try
            {
                return this.ConnectAuthenticationService(out theAuthenticationProxy);
            }
            catch
            {
                // Only the localized fixed text is logged here; the caught exception is not named,
                // so its message is not included.
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the authentication service"),
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "CreateSingletonObject");
                return false;
            }
        }

        /// <summary>
        /// Connect to PrileTor Server.
        /// </summary>
        /// <param name="serverName">PrileTor Server name</param>
        /// <param name="portName">Session service port name</param>
        /// <param name="theSessionProxy">Session Proxy</param>
        /// <returns>Returns true, if connection is established and returns flase if 
        /// flase to establish connection.</returns>
        public bool ConnectSessionService(string serverName,
            string portName,
            out ILWSession theSessionProxy)
        {
            // Starts as null so the caller receives null when the attempt fails or throws.
            theSessionProxy = null;
            this.theServerName = serverName;
            // A null or empty port keeps the stored session port, "10001" unless an earlier call
            // or constructor changed it.
            this.theSessionServicePort = string.IsNullOrEmpty(portName)
                ? this.theSessionServicePort
                : portName;
            // Only exceptions that escape the inner method's own handlers reach this catch; they
            // are logged to file and turned into false.
            try
            {
                return this.ConnectSessionService(out theSessionProxy);
            }
            catch (Exception error)
            {
                // Unlike the authentication overload, this log text ends with the exception's
                // message.
                LWErrorHandler.LogErrorToFile("Unable to connect to the session service: " + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "CreateSingletonObject");
                return false;
            }
        }

        /// <summary>
        /// Connect to PrileTor License Server.
        /// </summary>
        /// <param name="serverName">PrileTor Server name</param>
        /// <param name="portName">License service port name</param>
        /// <param name="theLicenseProxy">License Proxy</param>
        /// <returns>Returns true, if connection is established and returns flase if 
        /// flase to establish connection.</returns>
        public Boolean ConnectLicenseService(string serverName,
            string portName,
            out ILWLicense theLicenseProxy)
        {
            theLicenseProxy = null;
            this.theServerName = serverName;
            // A null or empty port keeps the stored license port, "10003" by default; a given
            // value replaces it for all later license reconnects as well.
            this.theLicenseServicePort = string.IsNullOrEmpty(portName)
                ? this.theLicenseServicePort
                : portName;
            try
            {
                // Returns the inner method's result directly, so false there also means false here
                // even when nothing was thrown.
                return this.ConnectLicenseService(out theLicenseProxy);
            }
            catch (Exception error)
            {
                // The license error message is appended straight after the fixed text.
                LWErrorHandler.LogErrorToFile("Unable to connect to the license service " + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "CreateSingletonObject");
                return false;
            }
        }

        /// <summary>
        /// This method connects to the PRILETOR Authentication service instance hosted in the 
        /// PRILETOR Server.
        /// </summary>
        /// <param name="theAuthenticationProxy">The authentication proxy.</param>
        /// <returns>
        /// A flag indicating if the connection was successful.
        /// </returns>
        public bool ConnectAuthenticationService(out ILWAuthentication theAuthenticationProxy)
        {
            // Set first so every failure branch that does not retry leaves the caller with null;
            // the retry branches reassign it from the field.
            theAuthenticationProxy = null;
            bool connectionOk = false;

            try
            {
                // A new binding is built on every attempt, including each recursive retry, so the
                // settings here apply to every authentication channel this method opens.
                NetTcpBinding theNetTCPBinding = new NetTcpBinding();
                // Both size limits are raised to int.MaxValue so large replies are not rejected by
                // the binding's much smaller default limits.
                theNetTCPBinding.MaxBufferPoolSize = int.MaxValue;
                theNetTCPBinding.MaxReceivedMessageSize = int.MaxValue;
                // The longest send time-out a socket takes: Mono hands it on as int milliseconds, which TimeSpan.MaxValue overflows.
                theNetTCPBinding.SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                // TimeSpan.MaxValue keeps the channel from timing out while it waits to receive.
                theNetTCPBinding.ReceiveTimeout = TimeSpan.MaxValue;
                // No transport or message security is used on this channel.
                theNetTCPBinding.Security.Mode = SecurityMode.None;

                this.authenticationProxy = ChannelFactory<ILWAuthentication>.CreateChannel(theNetTCPBinding,
                        new EndpointAddress(new Uri("net.tcp://" + this.theServerName + ":" + theAuthenticationServicePort + "/LWAuthenticationervice"),
                            EndpointIdentity.CreateDnsIdentity("localhost"), new System.ServiceModel.Channels.AddressHeader[0]));

                ((ICommunicationObject)this.authenticationProxy).Open();
                ((IClientChannel)this.authenticationProxy).Faulted += this.AuthenticationProxy_Faulted;
                // The same channel object is published in three places: the out parameter, the
                // authenticationProxy field that retries and the Faulted handler reuse, and
                // LogonInfo.TheAuthenticationProxy for code that reads it from there.
                theAuthenticationProxy = this.authenticationProxy;
                LogonInfo.TheAuthenticationProxy = this.authenticationProxy;
                connectionOk = true;
            }
            catch (FaultException<LWError> error)
            {
                // A typed fault carries a server-supplied LWError; it is logged to the database
                // under the server's own application, assembly, class and method names, and no
                // retry is made, so the method returns false with a null proxy.
                LWError faultDetail = error.Detail;

                // When the fault has no detail nothing is logged, and the only sign of the failure
                // is the false result.
                if (faultDetail != null)
                {
                    LWErrorHandler.LogErrorToDB("Unable to connect to the authentication service1 "
                    + faultDetail.ErrorMessage,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    faultDetail.ApplicationName,
                    faultDetail.AssemblyName,
                    faultDetail.AssemblyVersion,
                    faultDetail.ClassName,
                    faultDetail.MethodName);
                }
            }
            catch (FaultException error)
            {
                // Each service has its own counter, checked before retrying: from 0, successive
                // failures raise it to 1, 2 and 3 with a recursive retry each time, so the first
                // attempt plus three retries run before the dialog. The counter is reset only when
                // the user answers Yes, so retries used up in earlier calls count against later
                // ones.
                if (this.authenticateServiceConnectionAttemptCount < 3)
                {
                    this.authenticateServiceConnectionAttemptCount = this.authenticateServiceConnectionAttemptCount + 1;
                    // The recursive call writes the new channel into the field through its out
                    // argument and returns its own result, which becomes this call's result; the
                    // next line copies the field into the caller's out parameter.
                    connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                    theAuthenticationProxy = this.authenticationProxy;
                }
                else if (!this.display_Dialog)
                {
                    // The flag is shared by all three services and is true only while the modal
                    // dialog is open; any connect attempt that reaches a dialog branch meanwhile
                    // skips the prompt and returns false.
                    this.display_Dialog = true;

                    DialogResult theDialogResult = MessageBox.Show(
                        "Unable to connect to authentication service2." + Environment.NewLine +
                        Localize.GetLocalText(0, "Do you want to re-try?"),
                        Localize.GetLocalText(371, "PRILETOR User Logon"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    // Cleared as soon as the user answers and before any retry, so a Yes round
                    // that fails again three more times can show the dialog once more.
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        // Answering Yes resets the counter to 0, giving a fresh round of one
                        // attempt plus three automatic retries before the next prompt.
                        this.authenticateServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                        theAuthenticationProxy = this.authenticationProxy;
                    }
                    else
                    {
                        // On No the failure is logged under this application's own product and
                        // assembly names, since no server fault detail exists here.
                        LWErrorHandler.LogErrorToDB("Unable to connect to the authentication service3. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectAuthenticationService");

                        // A subscribed ApplicationExit takes over the shutdown, and
                        // Application.Exit is called directly only when there is no subscriber;
                        // either way this method then still returns false to its caller.
                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            // Application.Exit asks the message loops to close and returns, so the
                            // code after it, including the return of false, still runs.
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationObjectFaultedException error)
            {
                // CommunicationObjectFaultedException derives from CommunicationException, so it
                // has to be caught before the broader clause below; the handling matches the
                // FaultException clause, differing only in the message number in its texts.
                if (this.authenticateServiceConnectionAttemptCount < 3)
                {
                    this.authenticateServiceConnectionAttemptCount = this.authenticateServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                    theAuthenticationProxy = this.authenticationProxy;
                }
                else if (!this.display_Dialog)
                {
                    // Same shared dialog guard as above; if another dialog is already open, this
                    // branch does nothing and the method returns false.
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to authentication service4." + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.authenticateServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                        theAuthenticationProxy = this.authenticationProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the authentication service5. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectAuthenticationService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationException error)
            {
                // Catches the remaining communication failures, such as an endpoint that cannot be
                // reached, with the same count-then-prompt handling as the two clauses above.
                if (this.authenticateServiceConnectionAttemptCount < 3)
                {
                    this.authenticateServiceConnectionAttemptCount = this.authenticateServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                    // Copies the field, just written by the recursive call's out argument, into
                    // this call's out parameter.
                    theAuthenticationProxy = this.authenticationProxy;
                }
                else if (!this.display_Dialog)
                {
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to authentication service6." + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.authenticateServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectAuthenticationService(out this.authenticationProxy);
                        theAuthenticationProxy = this.authenticationProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the authentication service7. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectAuthenticationService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (Exception error)
            {
                // Anything else, for example a rejected address, is logged once with no retry and
                // no dialog.
                LWErrorHandler.LogErrorToDB("Unable to connect to the authentication service8. " + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "ConnectAuthenticationService");
                connectionOk = false;
            }

            // True only when this call or one of its recursive retries opened a channel; false
            // when a typed fault arrived, every attempt failed, the user declined, or another
            // dialog was already open.
            return connectionOk;
        }

        /// <summary>
        /// This method connects to the PRILETOR instance hosted in the 
        /// PRILETOR Server.
        /// </summary>
        /// <param name="theSessionProxy">Session service Proxy.</param>
        /// <returns>A flag indicating if the connection was successful.</returns>
        public bool ConnectSessionService(out ILWSession theSessionProxy)
        {
            // Mirrors ConnectAuthenticationService step for step, using the session counter,
            // session port, session Faulted handler and LogonInfo.TheSessionProxy.
            theSessionProxy = null;
            bool connectionOk = false;

            try
            {
                // Same binding settings as the authentication connection: int.MaxValue size
                // limits, a send time-out of int.MaxValue milliseconds, an unlimited receive
                // time-out and no security.
                NetTcpBinding theNetTCPBinding = new NetTcpBinding();
                theNetTCPBinding.MaxBufferPoolSize = int.MaxValue;
                theNetTCPBinding.MaxReceivedMessageSize = int.MaxValue;
                theNetTCPBinding.SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                theNetTCPBinding.ReceiveTimeout = TimeSpan.MaxValue;
                theNetTCPBinding.Security.Mode = SecurityMode.None;

                this.sessionProxy = ChannelFactory<ILWSession>.CreateChannel(theNetTCPBinding,
                        new EndpointAddress(new Uri("net.tcp://" + this.theServerName + ":" + theSessionServicePort + "/LWSessionService"),
                            EndpointIdentity.CreateDnsIdentity("localhost"), new System.ServiceModel.Channels.AddressHeader[0]));

                ((ICommunicationObject)this.sessionProxy).Open();
                ((IClientChannel)this.sessionProxy).Faulted += this.SessionProxy_Faulted;
                theSessionProxy = this.sessionProxy;
                // Replaced after every successful open, so code reading LogonInfo.TheSessionProxy
                // sees the channel from the latest connect or reconnect.
                LogonInfo.TheSessionProxy = this.sessionProxy;
                connectionOk = true;
            }
            catch (FaultException<LWError> error)
            {
                // Typed server faults are logged with their detail and never retried; a null
                // detail means no log entry.
                LWError faultDetail = error.Detail;

                if (faultDetail != null)
                {
                    LWErrorHandler.LogErrorToDB("Unable to connect to the session service1. " + faultDetail.ErrorMessage,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    faultDetail.ApplicationName,
                    faultDetail.AssemblyName,
                    faultDetail.AssemblyVersion,
                    faultDetail.ClassName,
                    faultDetail.MethodName);
                }
            }
            catch (FaultException error)
            {
                // Session failures use their own counter, independent of the authentication and
                // license counters, with the same limit of one attempt plus three retries before
                // the prompt.
                if (this.sessionServiceConnectionAttemptCount < 3)
                {
                    this.sessionServiceConnectionAttemptCount = this.sessionServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectSessionService(out this.sessionProxy);
                    theSessionProxy = this.sessionProxy;
                }
                else if (!this.display_Dialog)
                {
                    // Shares the dialog flag with the other two services, so one open prompt
                    // suppresses prompts from any service.
                    this.display_Dialog = true;

                    DialogResult theDialogResult = MessageBox.Show(
                        "Unable to connect to session service2." + Environment.NewLine +
                        Localize.GetLocalText(0, "Do you want to re-try?"),
                        Localize.GetLocalText(371, "PRILETOR User Logon"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        // A Yes answer restarts the session count from 0 before retrying.
                        this.sessionServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectSessionService(out this.sessionProxy);
                        theSessionProxy = this.sessionProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the session service3. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectSessionService");

                        // Same shutdown choice as for authentication: ApplicationExit subscribers
                        // if there are any, otherwise Application.Exit, and then false is
                        // returned.
                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationObjectFaultedException error)
            {
                // Caught before CommunicationException because it derives from it.
                if (this.sessionServiceConnectionAttemptCount < 3)
                {
                    this.sessionServiceConnectionAttemptCount = this.sessionServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectSessionService(out this.sessionProxy);
                    theSessionProxy = this.sessionProxy;
                }
                else if (!this.display_Dialog)
                {
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to session service4." + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.sessionServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectSessionService(out this.sessionProxy);
                        theSessionProxy = this.sessionProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the session service5. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectSessionService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationException error)
            {
                // General communication failures on the session channel follow the same retry and
                // prompt rule.
                if (this.sessionServiceConnectionAttemptCount < 3)
                {
                    this.sessionServiceConnectionAttemptCount = this.sessionServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectSessionService(out this.sessionProxy);
                    theSessionProxy = this.sessionProxy;
                }
                else if (!this.display_Dialog)
                {
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to session service6." + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.sessionServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectSessionService(out this.sessionProxy);
                        theSessionProxy = this.sessionProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the session service7. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectSessionService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (Exception error)
            {
                // Errors outside the communication hierarchy are logged once and not retried.
                LWErrorHandler.LogErrorToDB("Unable to connect to the session service8. " + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "ConnectSessionService");
                connectionOk = false;
            }

            return connectionOk;
        }

        /// <summary>
        /// This method connects to the PRILETOR license instance hosted in the 
        /// PRILETOR Server.
        /// </summary>
        /// <param name="theLicenseProxy">License Proxy.</param>
        /// <returns>A flag indicating if the connection was successful.</returns>
        public bool ConnectLicenseService(out ILWLicense theLicenseProxy)
        {
            // License counterpart of the two methods above, using the license counter, license
            // port, license Faulted handler and LogonInfo.TheLicenseProxy.
            theLicenseProxy = null;
            bool connectionOk = false;

            try
            {
                NetTcpBinding theNetTCPBinding = new NetTcpBinding();
                theNetTCPBinding.MaxBufferPoolSize = int.MaxValue;
                theNetTCPBinding.MaxReceivedMessageSize = int.MaxValue;
                theNetTCPBinding.SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                theNetTCPBinding.ReceiveTimeout = TimeSpan.MaxValue;
                theNetTCPBinding.Security.Mode = SecurityMode.None;

                this.licenseProxy = ChannelFactory<ILWLicense>.CreateChannel(theNetTCPBinding,
                        new EndpointAddress(new Uri("net.tcp://" + this.theServerName + ":" + theLicenseServicePort + "/LWLicenseService"),
                            EndpointIdentity.CreateDnsIdentity("localhost"), new System.ServiceModel.Channels.AddressHeader[0]));

                ((ICommunicationObject)this.licenseProxy).Open();
                ((IClientChannel)this.licenseProxy).Faulted += this.LicenseProxy_Faulted;
                theLicenseProxy = this.licenseProxy;
                // LogonInfo.TheLicenseProxy is replaced on each successful open, including opens
                // started from the fault handler.
                LogonInfo.TheLicenseProxy = this.licenseProxy;
                connectionOk = true;
            }
            catch (FaultException<LWError> error)
            {
                // As with the other services, a typed LWError fault ends the attempt without a
                // retry and is logged only when it carries detail.
                LWError faultDetail = error.Detail;

                if (faultDetail != null)
                {
                    LWErrorHandler.LogErrorToDB("Unable to connect to the license service1." + faultDetail.ErrorMessage,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    faultDetail.ApplicationName,
                    faultDetail.AssemblyName,
                    faultDetail.AssemblyVersion,
                    faultDetail.ClassName,
                    faultDetail.MethodName);
                }
            }
            catch (FaultException error)
            {
                // Counter trace for the license service: values 0, 1 and 2 each allow another
                // recursive attempt, and at 3 the user is asked.
                if (this.licenseServiceConnectionAttemptCount < 3)
                {
                    this.licenseServiceConnectionAttemptCount = this.licenseServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                    theLicenseProxy = this.licenseProxy;
                }
                else if (!this.display_Dialog)
                {
                    // The prompt is shown only when no other connect attempt currently has a
                    // dialog open.
                    this.display_Dialog = true;

                    DialogResult theDialogResult = MessageBox.Show(
                        "Unable to connect to license service2." + Environment.NewLine +
                        Localize.GetLocalText(0, "Do you want to re-try?"),
                        Localize.GetLocalText(371, "PRILETOR User Logon"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        // Yes resets the license count and starts a fresh round.
                        this.licenseServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                        theLicenseProxy = this.licenseProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the license service3. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectLicenseService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationObjectFaultedException error)
            {
                // Placed before CommunicationException, its base class, so that this clause
                // receives it.
                if (this.licenseServiceConnectionAttemptCount < 3)
                {
                    this.licenseServiceConnectionAttemptCount = this.licenseServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                    theLicenseProxy = this.licenseProxy;
                }
                else if (!this.display_Dialog)
                {
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to license service4." + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.licenseServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                        theLicenseProxy = this.licenseProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the license service5. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectLicenseService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (CommunicationException error)
            {
                // Catches the remaining communication errors with the same rule as the two clauses
                // above.
                if (this.licenseServiceConnectionAttemptCount < 3)
                {
                    this.licenseServiceConnectionAttemptCount = this.licenseServiceConnectionAttemptCount + 1;
                    connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                    theLicenseProxy = this.licenseProxy;
                }
                else if (!this.display_Dialog)
                {
                    this.display_Dialog = true;
                    DialogResult theDialogResult = MessageBox.Show(
                    "Unable to connect to license service6" + Environment.NewLine +
                    Localize.GetLocalText(0, "Do you want to re-try?"),
                    Localize.GetLocalText(371, "PRILETOR User Logon"),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    this.display_Dialog = false;
                    if (theDialogResult == DialogResult.Yes)
                    {
                        this.licenseServiceConnectionAttemptCount = 0;
                        connectionOk = this.ConnectLicenseService(out this.licenseProxy);
                        theLicenseProxy = this.licenseProxy;
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB("Unable to connect to the license service7. " + error.Message,
                            Error.SECURITY_LEVEL.Warning.ToString(),
                            Error.LOG_TYPE.App.ToString(),
                            Application.ProductName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            System.Reflection.Assembly.GetExecutingAssembly().FullName,
                            "ConnectPlatformService.cs",
                            "ConnectLicenseService");

                        if (this.ApplicationExit != null)
                        {
                            this.ApplicationExit();
                        }
                        else
                        {
                            Application.Exit();
                        }

                        connectionOk = false;
                    }
                }
            }
            catch (Exception error)
            {
                // Other errors are logged once without retrying.
                LWErrorHandler.LogErrorToDB("Unable to connect to the license service8. " + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.App.ToString(),
                    Application.ProductName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    System.Reflection.Assembly.GetExecutingAssembly().FullName,
                    "ConnectPlatformService.cs",
                    "ConnectLicenseService");
                connectionOk = false;
            }

            // The result reflects the outcome of the whole chain of recursive attempts, not only
            // the first one.
            return connectionOk;
        }

        /// <summary>
        /// This method re-connects to the PRILETOR Authentication service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void AuthenticationProxy_Faulted(object sender, EventArgs e)
        {
            // Runs when an opened authentication channel faults. It reconnects through the
            // three-argument overload with the stored server name and port, so a reconnect reuses
            // the last endpoint and the whole retry-and-prompt sequence, including a possible
            // exit.
            try
            {
                // The cast result is replaced right away, because the next call first sets its out
                // argument, this same field, to null and then to the new channel if one opens.
                this.authenticationProxy = sender as ILWAuthentication;
                // The boolean result is ignored; if reconnecting fails the field is left null,
                // while LogonInfo.TheAuthenticationProxy still refers to the faulted channel.
                this.ConnectAuthenticationService(this.theServerName, this.theAuthenticationServicePort, out this.authenticationProxy);
            }
            catch (Exception error)
            {
                LWErrorHandler.LogErrorToDB("Unable to reconnect to the Authentication service" + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    "ConnectPlatFormService",
                    "ConnectPlatformService",
                    Application.ProductVersion,
                    "ConnectPlatformService",
                    "AuthenticationProxy_Faulted");
            }
        }

        /// <summary>
        /// This method re-connects to the PRILETOR Session service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
       private void SessionProxy_Faulted(object sender, EventArgs e)
        {
            try
            {
                // The field is immediately overwritten by the out argument of the reconnect call
                // on the next line.
                this.sessionProxy = sender as ILWSession;
                // Reconnects to the stored server and session port; on failure the field ends as
                // null and LogonInfo.TheSessionProxy keeps the faulted channel.
                this.ConnectSessionService(this.theServerName, this.theSessionServicePort, out this.sessionProxy);
            }
            catch (Exception error)
            {
                LWErrorHandler.LogErrorToDB("Unable to reconnect to the Session service" + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    "ConnectSessionService",
                    "ConnectSessionService",
                    Application.ProductVersion,
                    "ConnectSessionService",
                    "SessionProxy_Faulted");
            }
        }

        /// <summary>
        /// This method re-connects to the PRILETOR License service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LicenseProxy_Faulted(object sender, EventArgs e)
        {
            try
            {
                // The field is immediately overwritten by the out argument of the reconnect call
                // on the next line.
                this.licenseProxy = sender as ILWLicense;
                // Reconnects to the stored server and license port with the full retry and prompt
                // handling; the result is not checked.
                this.ConnectLicenseService(this.theServerName, this.theLicenseServicePort, out this.licenseProxy);
            }
            catch (Exception error)
            {
                LWErrorHandler.LogErrorToDB("Unable to reconnect to the License service" + error.Message,
                    Error.SECURITY_LEVEL.Warning.ToString(),
                    Error.LOG_TYPE.Database.ToString(),
                    "ConnectLicenseService",
                    "ConnectLicenseService",
                    Application.ProductVersion,
                    "ConnectLicenseService",
                    "LicenseProxy_Faulted");
            }
        }

        /// <summary>
        /// This method re-connects to the PRILETOR Authentication service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="theAuthenticationProxy">The authentication proxy.</param>
        /// <returns>A flag indicating if a re-connect was needed and whether it was successfull.</returns>
        public bool ReConnectedAuthenticationServiceIfFaulted(ILWAuthentication theAuthenticationProxy)
        {
            // Reconnects only when the given proxy is non-null and its state is Faulted; &&
            // short-circuits, so a null or healthy proxy returns false without any connect
            // attempt. The new channel goes to the field and to LogonInfo, while assigning the out
            // argument only changes this method's parameter, so the caller's own reference is not
            // replaced.
            if ((theAuthenticationProxy != null) && (((ICommunicationObject)theAuthenticationProxy).State == CommunicationState.Faulted) && this.ConnectAuthenticationService(out theAuthenticationProxy))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method re-connects to the PRILETOR Session service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="theSessionProxy">The sessionProxy instance.</param>
        /// <returns>A flag indicating if a re-connect was needed and whether it was successfull.</returns>
        public bool ReConnectedSessionServiceIfFaulted(ILWSession theSessionProxy)
        {
            // Same three-step test for the session proxy (non-null, Faulted, successful
            // reconnect); false covers both no reconnect needed and a failed reconnect.
            if ((theSessionProxy != null) && (((ICommunicationObject)theSessionProxy).State == CommunicationState.Faulted) && this.ConnectSessionService(out theSessionProxy))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This method re-connects to the PRILETOR License service if the connection pipe
        /// has been faulted.
        /// </summary>
        /// <param name="theLicenseProxy">The licenseProxy.</param>
        /// <returns>
        /// A flag indicating if a re-connect was needed and whether it was successfull.
        /// </returns>
        public bool ReConnectedLicenseServiceIfFaulted(ILWLicense theLicenseProxy)
        {
            // The extra cast through object changes nothing at run time; the test and the result
            // follow the same rule as the authentication and session versions.
            if ((theLicenseProxy != null) && (((ICommunicationObject)(object)theLicenseProxy).State == CommunicationState.Faulted) && this.ConnectLicenseService(out theLicenseProxy))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
