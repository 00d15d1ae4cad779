/*
 * Opens client channels over net.tcp to an email service and a messaging service, returns each
 * proxy through an out parameter and keeps it in a field. Each connect method records the server
 * and port, builds an unsecured binding, opens the channel and subscribes to its Faulted event.
 * Communication failures go to a reconnect helper that calls the connect method again, up to three
 * silent retries, and then asks the user whether to keep trying. A faulted channel triggers a
 * reconnect with the stored server and port. Both services share one server-name field, so
 * connecting either one changes the host that the other's fault handler later uses.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

using PRILETOR.LWServiceContracts;
using LWServiceConnector;
using System.Security.Cryptography.X509Certificates;
using LWPlatform;

namespace LWServiceConnector
{
    /*! This class is used to connect to the data service.  If the connection has not already been established, initialize the connection with a set of port arguments.
     *  The connection will be retried a specified number of times.
     *  If successful, provide an interface implmentation that defines the methods that can be called on the data service.  It also stores
     *  the service proxy object for later access.
     * */
    public class ConnectLWDataService
    {
        /// <summary>
        /// Shared by both services and overwritten by every connect call; the fault handlers
        /// reconnect to whatever host was set last.
        /// </summary>
        private string theServerName;
        /// <summary>
        /// Starts at "9003" from the constructor and is kept whenever a connect call passes a null
        /// or empty port.
        /// </summary>
        private string theEmailServicePort;
        private string theMessageServicePort;
        /// <summary>
        /// Last proxy opened; the out parameters of nested reconnect calls write straight into
        /// these fields.
        /// </summary>
        private ILWEmailService theEmailServiceProxy;
        private ILWMessaging theMessageServiceProxy;

        /// <summary>
        /// Retry counters run from 0 to 3 inside the reconnect helpers; only a Yes in the retry
        /// dialog resets them, so a success leaves the count where it was.
        /// </summary>
        private int messageServiceConnectionAttemptCount;
        private int emailServiceConnectionAttemptCount;


        public ConnectLWDataService()
        {
            theServerName = "localhost";
            theEmailServicePort = "9003";
            theMessageServicePort = "9003";
        }

        /*! This method connects to the email service.  The connection will be retried a specified number of times.
         *  If successful, provide an interface implementation that defines the methods that can be called on the email service by the service proxy.  The out parameter savess
         *  the service proxy object for later access using the ILWEmailService.
         * */
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ConnectEmailService(string serverName, string portNumber, out ILWEmailService emailServiceProxy)
        {
            // The out parameter has to be assigned before any return, and null is what the caller
            // gets on every failure path.
            emailServiceProxy = null;
            theServerName = serverName;
            // An empty port keeps the previous one, e.g. a first call with "" connects on 9003.
            theEmailServicePort = string.IsNullOrEmpty(portNumber) ? theEmailServicePort : portNumber;

            try
            {
                // Buffer and message limits are raised to int.MaxValue, the receive time-out has
                // no limit and transport security is off.
                var binding = new NetTcpBinding
                {
                    MaxBufferPoolSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    // The longest send time-out a socket takes: Mono hands it on as int milliseconds, which TimeSpan.MaxValue overflows.
                    SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue),
                    ReceiveTimeout = TimeSpan.MaxValue,
                    Security = { Mode = SecurityMode.None },
                };

                var endpoint = new EndpointAddress(new Uri("net.tcp://" + theServerName + ":" + theEmailServicePort + "/PRILETORService/LWEmailService"), EndpointIdentity.CreateDnsIdentity("localhost"));
                // The returned proxy also implements IClientChannel; Open makes the actual
                // connection and is where communication errors surface.
                emailServiceProxy = ChannelFactory<ILWEmailService>.CreateChannel(binding, endpoint);
                ((IClientChannel)emailServiceProxy).Open();

                ((IClientChannel)emailServiceProxy).Faulted += new EventHandler(EmailServiceProxy_Faulted);

                // The field is set only after Open and the Faulted subscription have both
                // succeeded.
                theEmailServiceProxy = emailServiceProxy;
                return true;
            }
            catch (FaultException fault)
            {
                // FaultException and CommunicationObjectFaultedException derive from
                // CommunicationException, so they must be caught first; all three are handled the
                // same way by retrying.
                if (!ReConnectEmailService(serverName, portNumber, fault))
                    return false;
            }
            catch (CommunicationObjectFaultedException commfault)
            {
                if (!ReConnectEmailService(serverName, portNumber, commfault))
                    return false;
            }
            catch (CommunicationException commException)
            {
                if (!ReConnectEmailService(serverName, portNumber, commException))
                    return false;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and returns false with no retry.
                LWErrorHandler.LogErrorToDB("Unable to connect to the email service. " + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "ConnectLWDataService", "ConnectEmailService");
                return false;
            }

            // Reached only after a retry reported success; the nested call stored its proxy in the
            // field, so it is copied to the caller's out parameter here.
            emailServiceProxy = theEmailServiceProxy;
            return emailServiceProxy != null;
        }

        /// <summary>
        /// Calls ConnectEmailService recursively, so each failed attempt nests one level deeper.
        /// Trace with the counter at 0 and the server down: counts 1, 2 and 3 are silent retries,
        /// and the fourth failure shows the dialog. Yes resets the count and allows three more
        /// attempts. No logs the error and returns false, and every nested level then returns false
        /// in turn.
        /// </summary>
        private bool ReConnectEmailService(string serverName, string portNumber, Exception ex)
        {
            var reconnected = false;

            // Try to reconnect
            if (emailServiceConnectionAttemptCount != 3)
            {
                emailServiceConnectionAttemptCount++;

                // Using the field as the out argument means the nested call first sets it to null.
                reconnected = ConnectEmailService(serverName, portNumber, out theEmailServiceProxy);
            }
            else if (MessageBox.Show(Localize.GetLocalText(0, "Unable to connect to service") +
                        Environment.NewLine + Localize.GetLocalText(0, "Do you want to re-try?"),
                        Localize.GetLocalText(0, "PRILETOR Email Service"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
            {
                emailServiceConnectionAttemptCount = 0;

                reconnected = ConnectEmailService(serverName, portNumber, out theEmailServiceProxy);
            }
            else
            {
                // Writes two log entries: the localized text with the exception message at ERROR,
                // then the exception itself at FATAL_ERROR.
                LWErrorHandler.LogErrorToDB(Localize.GetLocalText(0, "Unable to connect to the PRILETOR email service") + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "ConnectLWDataService", "ConnectMessageService");
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.FATAL_ERROR.ToString());
                reconnected = false;
            }

            return reconnected;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void EmailServiceProxy_Faulted(object sender, EventArgs e)
        {
            try
            {
                // Holds the faulted channel only briefly; the out argument on the next line
                // overwrites it.
                theEmailServiceProxy = (sender as ILWEmailService);

                // A faulted channel cannot be reused, so a new channel is opened with the last
                // server and port. The return value is ignored, so on failure the field is left
                // null.
                ConnectEmailService(theServerName, theEmailServicePort, out theEmailServiceProxy);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB("Unable to reconnect to the email service" + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.FATAL_ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "ConnectLWDataService", "EmailServiceProxy_Faulted");
            }
        }

        /*! This method connects to the Message service.  The connection will be retried a specified number of times. If successful, provide an interface implmentation 
         * that defines the methods that can be called on the message service by the service proxy.  It also stores the service proxy object for later access using the
         * ILWMessaging.
         * */
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        public bool ConnectMessageService(string serverName, string portNumber, out ILWMessaging messageServiceProxy)
        {
            // Mirrors ConnectEmailService, using its own port field, counter and fault handler.
            messageServiceProxy = null;
            theServerName = serverName;
            // A null or empty port keeps the current message port, "9003" unless an earlier call
            // changed it.
            theMessageServicePort = string.IsNullOrEmpty(portNumber) ? theMessageServicePort : portNumber;

            try
            {
                var binding = new NetTcpBinding
                {
                    MaxBufferPoolSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue),
                    ReceiveTimeout = TimeSpan.MaxValue,
                    Security = { Mode = SecurityMode.None },
                };


                var endpoint = new EndpointAddress(new Uri("net.tcp://" + theServerName + ":" + theMessageServicePort + 
                                                "/PRILETORService/LWMessaging"), EndpointIdentity.CreateDnsIdentity("localhost"));

                messageServiceProxy = ChannelFactory<ILWMessaging>.CreateChannel(binding, endpoint);
                ((IClientChannel)messageServiceProxy).Open();

                ((IClientChannel)messageServiceProxy).Faulted += new EventHandler(MessageServiceProxy_Faulted);

                // Stored only after Open and the Faulted subscription have both succeeded.
                theMessageServiceProxy = messageServiceProxy;

                return true;
            }
            catch (FaultException fault)
            {
                // The more specific communication exceptions are caught first; all three lead to
                // the same retry.
                if (!ReConnectMessageService(serverName, portNumber, fault))
                    return false;
            }
            catch (CommunicationObjectFaultedException commfault)
            {
                if (!ReConnectMessageService(serverName, portNumber, commfault))
                    return false;
            }
            catch (CommunicationException commException)
            {
                if (!ReConnectMessageService(serverName, portNumber, commException))
                    return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB("Unable to connect to the message service. " + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "ConnectLWDataService", "ConnectMessageService");
                return false;
            }

            // A retry succeeded and left its proxy in the field, which is handed back here.
            messageServiceProxy = theMessageServiceProxy;
            return messageServiceProxy != null;
        }


        /// <summary>
        /// Uses the same retry scheme as the email helper: three silent recursive attempts, then a
        /// blocking Yes/No dialog. Yes resets the counter to 0, and No logs the error and makes
        /// every nested level return false.
        /// </summary>
        private bool ReConnectMessageService(string serverName, string portNumber, Exception ex)
        {
            var reconnect = false;

            if (messageServiceConnectionAttemptCount != 3)
            {
                messageServiceConnectionAttemptCount++;

                reconnect = ConnectMessageService(serverName, portNumber, out theMessageServiceProxy);
            }
            else if (MessageBox.Show(Localize.GetLocalText(0, "Unable to connect to service") + Environment.NewLine + 
                                            Localize.GetLocalText(0, "Do you want to re-try?"),
                                            Localize.GetLocalText(0, "PRILETOR Messaging"), 
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.Yes)
            {

                messageServiceConnectionAttemptCount = 0;

                reconnect = ConnectMessageService(serverName, portNumber, out theMessageServiceProxy);
            }
            else
            {
                // Logs the localized text at ERROR and then the exception at FATAL_ERROR.
                LWErrorHandler.LogErrorToDB(Localize.GetLocalText(0, "Unable to connect to the PRILETOR Message service") + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "LWMessage.cs", "ConnectMessageService");
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.FATAL_ERROR.ToString());
                reconnect = false;
            }

            return reconnect;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void MessageServiceProxy_Faulted(object sender, EventArgs e)
        {
            try
            {
                // Overwritten straight away by the out argument of the reconnect call below.
                theMessageServiceProxy = (sender as ILWMessaging);

                // Opens a new message channel with the last server and port; the result is
                // ignored, so a failed reconnect leaves the field null.
                ConnectMessageService(theServerName, theMessageServicePort, out theMessageServiceProxy);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB("Unable to reconnect to the message service" + ex.Message, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.FATAL_ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "ConnectLWDataService", "MessageServiceProxy_Faulted");
            }
        }
    }
}
