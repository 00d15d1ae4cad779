/*
 * Runs the logon form's start-up and keeps the session's activity, time-out and shutdown state in
 * step with the session, authentication and licence services. The constructor reads the control
 * file and licence, installs keyboard and mouse hooks, fills the database and language lists,
 * starts the timer and clears the workstation's time-out flag. The hook handlers refresh the
 * server's last activity time at most every 30 seconds, while timer_Tick keeps the service
 * channels in use, reads the time-out and idle state, and either locks the session behind
 * ReAuthenticationForm or calls KillProcess. KillProcess closes the session's processes with the
 * desktop last, clears the time-out flag, deletes the session and ends the application. Most
 * service calls follow one pattern: on a communication or fault exception, reconnect the session
 * proxy and retry once, otherwise log the error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using System.Windows.Forms;
using PRILETOR.LWServiceDataContracts;
using PRILETOR.LWActivityMonitor;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
 public partial class LogonForm : Form
    {
     // ************************************************************************
     //  Form   : LogonForm
     //  Notes  : Logon, activity tracking and system time-out handling
     // ************************************************************************

        //--- F U N C T I O N S -------------------------------------------------------------

        // ----------------
        // Public Functions
        // ----------------

        #region PUBLIC METHODS

        public LogonForm(string optionCode, List<string> lstMode)
        {
            // Holds the name of the stage being run, so a failure logged by the outer catch says
            // how far construction got.
            string step = string.Empty;
            // Exceptions not handled by the inner blocks reach the final catch and go to the file
            // log, with the step name appended straight to the security level text. A failure
            // while filling the lists, for example, is logged with the level "HIGH" followed by
            // "FillDatabase".
            try
            {
                // Visual styles are enabled before InitializeComponent, so the controls it creates
                // are drawn with them.
                Application.EnableVisualStyles();
                step = "InitialzeComponent";
                InitializeComponent();
                step = "WorkstationID";
                // The workstation name is the key for every session service call in this file,
                // next to the database name.
                WorkStationName = LWSessionManagement.WorkStationID;
                step = "LWUser";
                // The user object exists before any early return below, so it is set even when the
                // control file or licence check fails.
                theLWUser = new LWUser();
                // Counts only the two database configuration failures matched in the loop below,
                // and is never reset.
                int retryCount = 0;
                strOptionCode = optionCode;
                step = "SetModes";
                // SetModes runs once here. A second call on the same instance would throw on the
                // duplicate dictionary keys.
                SetModes(lstMode);
                step = "IsLoginForm";
                LogonInfo.IsLogonForm = true;
                step = "ReadAppSpec";
                // The control-file check, the licence check and the service setup run in this
                // order because each depends on the one before. Any failure returns early and
                // leaves the form built but with no hooks, lists or timer.
                ReadAppSpec();
                step = "CheckControlFIle";
                if (!CheckControlFileExist())
                {
                    return;
                }
                step = "LWSerialInfo";
                if (!LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true))
                {
                    return;
                }
                step = "StrCtlFilePath";
                // The control file path is stored for later use only after both the file check and
                // the licence check have passed.
                LogonInfo.StrControlFilePath = AppSpec.ControlFilePath;
                step = "InitializeComponent";
                // A false result returns before the hooks are attached, so key presses and clicks
                // never call the services on a form whose setup failed.
                if (!InitializeSingletonObject())
                {
                    return;
                }

                // A failure to install the hooks is swallowed on purpose. Logon still works, but
                // key presses and clicks never refresh the last activity time.
                try
                {
                    step = "GetCurrentThread";
                    // Both handlers attached below share mLastUpdateTime, so a key press and a
                    // click within the same 30 seconds lead to a single server update.
                    HookManager.SubscribeToEvents(GetCurrentThreadId());
                    HookManager.MouseClickExt += new EventHandler<MouseEventExtArgs>(HookManager_MouseClickExt);
                    HookManager.KeyPress += new KeyPressEventHandler(HookManager_KeyPress);
                }
                catch
                {
                }

                // retry while the database configuration is not yet available
                while (true)
                {
                    // All three list steps run again on every pass. If FillLanguageList throws the
                    // SYSCONFIGCS message, FillDatabaseList runs again on the next pass before the
                    // language list is tried again.
                    try
                    {
                        step = "FillDatabase";
                        FillDatabaseList();
                        FillLanguageList();
                        HideLanguageList();
                        break;
                    }
                    catch (Exception ex)
                    {
                        // This match compares the exact exception text, so changing the database
                        // names in configuration or the wording of the library message stops the
                        // retries.
                        if (ex.Message == "The requested database SYSCONFIGCS is not defined in configuration." || ex.Message == "The requested database LWI18NRES is not defined in configuration.")
                        {
                            // Trace: the first matching failure sets the count to 1 and continues,
                            // and the 500th sets it to 500, which falls through to the message
                            // box. So there are up to 500 attempts, with no wait between them.
                            retryCount++;
                            if (retryCount < 500)
                            {
                                continue;
                            }
                        }
                        // Any other exception, or the last matching one, shows this message once
                        // and leaves the loop. Construction then goes on with whatever the lists
                        // hold.
                        MessageBox.Show(Localize.GetLocalText(0, "In Exception"));
                        break;
                    }
                }

                step = "InitializeTimer";
                // The timer is set up only after the database and language lists have been filled
                // or given up on.
                InitializeTimer();
                step = "IsUserLoggedOn";
                ISUserLoggedOn();
                step = "SetSecRes";
                // Reads SEC_RESUME_PROC through LogonInfo.CreateDatabase. Failures are logged to
                // file only, so construction continues.
                Set_SEC_RESUME_PROC_Value();

                // Clears the time-out flag for the selected database at start-up, so a lock left
                // over from an earlier session does not carry into this one.
                try
                {
                    step = "UpdateSysTimeOut";
                    // Convert.ToString returns an empty string for a null SelectedItem, so this
                    // call is still made, with an empty database name, when nothing is selected.
                    theSessionProxy.UpdateSystemTimeOut(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem), false);
                }
                catch (FaultException<LWError> faultEx)
                {
                    // After a successful reconnect the call is tried exactly once more. If that
                    // retry throws, the error goes to the outer catch and is written to the file
                    // log instead of the database.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        // The catch order matters. FaultException<LWError> derives from
                        // FaultException, and both FaultException and
                        // CommunicationObjectFaultedException derive from CommunicationException.
                        // Putting a more general catch first would make the later, specific one
                        // unreachable, which C# rejects.
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem), false);
                    }
                    else
                    {
                        // A fault without an LWError detail is dropped here, and nothing is logged
                        // for it.
                        LWError error = faultEx.Detail;
                        if (error != null)
                        {
                            // The text names the method from the fault detail, for example
                            // "Method:UpdateSystemTimeOut, ServiceName:Session,
                            // ExceptionType:FaultException<LWError>".
                            LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException faultEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem), false);
                    }
                    else
                    {
                        // Authentication.LogError logs the exception message with this
                        // application's product name and this assembly's name and version,
                        // together with the given class name and method text.
                        Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException faultedEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem), false);
                    }
                    else
                    {
                        Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException commEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem), false);
                    }
                    else
                    {
                        Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the service catches, this one appends the step name to the security
                    // level.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString() + step, Error.LOG_TYPE.ERROR.ToString());
                }

                // Only runs when a database is selected. An empty list or no selection converts to
                // an empty string and skips the activity update.
                if (!string.IsNullOrEmpty(Convert.ToString(DataBaseListBox.SelectedItem)))
                {
                    try
                    {
                        // Records activity against the selected list entry, not
                        // LogonInfo.DatabaseName. The hooks and timer use LogonInfo.DatabaseName,
                        // which may still be empty at this point.
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem));
                    }
                    catch (FaultException<LWError> faultEx)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem));
                        }
                        else
                        {
                            LWError error = faultEx.Detail;
                            if (error != null)
                            {
                                LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                            }
                        }
                    }
                    catch (FaultException faultEx)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem));
                        }
                        else
                        {
                            Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException");
                        }
                    }
                    catch (CommunicationObjectFaultedException faultedEx)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem));
                        }
                        else
                        {
                            Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                        }
                    }
                    catch (CommunicationException commEx)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, Convert.ToString(DataBaseListBox.SelectedItem));
                        }
                        else
                        {
                            Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException");
                        }
                    }
                    catch (Exception ex)
                    {
                        // step still holds UpdateSysTimeOut here, so this block's errors are
                        // logged with the same appended text as the block above.
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString() + step, Error.LOG_TYPE.ERROR.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged to file with the CRITICAL type, so a failure before the database is
                // reachable is still recorded.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString() + step, Error.LOG_TYPE.CRITICAL.ToString());
            }
        }

        #endregion PUBLIC METHODS

        // *************************************************************

        // -----------------
        // Private Functions
        // -----------------

        #region PRIVATE METHODS

        //map the requested mode names to session types
        private void SetModes(List<string> lstMode)
        {
            // An unknown mode throws KeyNotFoundException. That is caught here, so the modes after
            // it in the list are not added. Null or empty entries are skipped. This must run only
            // once per instance, because the Add calls throw on duplicate keys.
            try
            {
                // Mode names given by the caller are matched after upper-casing. For example,
                // "read only" becomes "READ ONLY", which maps to "EXPLORER" and is then parsed as
                // SessionType.EXPLORER.
                modeDictionary.Add("FULL", "DESKTOP");
                modeDictionary.Add("LOGIN", "LOGIN");
                modeDictionary.Add("READ ONLY", "EXPLORER");
                modeDictionary.Add("AUTOMATION", "AUTOMATION");

                // A null list throws here, after the four dictionary entries were added. The catch
                // below logs it, and no modes are set.
                foreach (string mode in lstMode)
                {
                    if (!string.IsNullOrEmpty(mode))
                    {
                        // this.lstMode is the form's field, and the bare lstMode is the parameter
                        // that shadows it. Enum.Parse is case-sensitive, so each mapped value must
                        // match a SessionType member name exactly.
                        this.lstMode.Add((SessionType)Enum.Parse(typeof(SessionType), modeDictionary[mode.ToUpperInvariant()], false));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to the file log because SetModes runs before the database connection
                // is set up.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CRITICAL.ToString());
            }
        }

        //keyboard activity - refresh the last activity time at most every 30 seconds
        private void HookManager_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // The elapsed time comes from the difference in local-clock ticks since the last
                // update sent by either hook.
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - mLastUpdateTime.Ticks);
                // The comparison is strict: at exactly 30 seconds no update is sent, so the next
                // event after that is the first one that can send.
                if (elapsed.TotalSeconds > 30d)
                {
                    // The timestamp is set before the service call, so a failing call is not
                    // retried on every key press but only after the next 30 seconds. If the clock
                    // moves back, the elapsed time is negative and updates stop until it catches
                    // up.
                    mLastUpdateTime = DateTime.Now;
                    // Only a missing or faulted proxy is reconnected here. A closed proxy is used
                    // as it is, whereas timer_Tick also reconnects on Closed.
                    if (theSessionProxy == null || theSessionProxy != null && ((ICommunicationObject)theSessionProxy).State == CommunicationState.Faulted)
                    {
                        // ConnectSessionService replaces theSessionProxy through its out
                        // parameter, and timer_Tick and KillProcess use that same proxy later.
                        theConnectPlatformService.ConnectSessionService(out theSessionProxy);
                    }
                    // Nothing is sent before logon has set LogonInfo.DatabaseName.
                    if (theSessionProxy != null && !string.IsNullOrEmpty(LogonInfo.DatabaseName))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonInfo.DatabaseName);
                    }
                }
            }
            catch (FaultException<LWError> faultEx)
            {
                // In the hook handlers a successful reconnect is not followed by a retry. The
                // activity update waits for the next key press or click after another 30 seconds.
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    LWError error = faultEx.Detail;
                    if (error != null)
                    {
                        LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException faultEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_KeyPress(), ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException faultedEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_KeyPress(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException commEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_KeyPress(), ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Other errors are logged and swallowed, so a failing handler never interrupts the
                // user's input.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        //mouse activity - refresh the last activity time at most every 30 seconds
        private void HookManager_MouseClickExt(object sender, MouseEventExtArgs e)
        {
            try
            {
                // This is the same throttle as HookManager_KeyPress and uses the same timestamp,
                // so the 30 second window is shared by keyboard and mouse.
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - mLastUpdateTime.Ticks);
                if (elapsed.TotalSeconds > 30d)
                {
                    // Stamped before the call, for the same reason as in the key handler.
                    mLastUpdateTime = DateTime.Now;
                    if (theSessionProxy == null || theSessionProxy != null && ((ICommunicationObject)theSessionProxy).State == CommunicationState.Faulted)
                    {
                        theConnectPlatformService.ConnectSessionService(out theSessionProxy);
                    }
                    if (theSessionProxy != null && !string.IsNullOrEmpty(LogonInfo.DatabaseName))
                    {
                        // Skipped until logon has set LogonInfo.DatabaseName.
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonInfo.DatabaseName);
                    }
                }
            }
            catch (FaultException<LWError> faultEx)
            {
                // As in the key handler, a reconnect is not followed by a retry.
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    LWError error = faultEx.Detail;
                    if (error != null)
                    {
                        LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException faultEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_MouseClickExt(), ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException faultedEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_MouseClickExt(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException commEx)
            {
                if (!theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:HookManager_MouseClickExt(), ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged to the database and swallowed.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        //keep the services alive and handle system time-out / shutdown
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Set only in the non-LSESSION6 branch below. It decides whether the lock or
                // notify part at the end of the tick runs.
                bool raiseTimeOut = false;
                string exeName = Application.ExecutablePath;
                // Keeps only the file name after the last backslash. For example,
                // "C:\Apps\LSession6.exe" becomes "LSession6.exe", which is compared without
                // regard to case below.
                exeName = exeName.Substring(exeName.LastIndexOf("\\") + 1);

                // Minutes is the minutes part of the TimeSpan (0 to 59), not the total. A gap of 8
                // m 10 s passes this check, but a gap of 1 h 2 m does not. The three calls below
                // refresh the authentication, licence and session channels, and their results are
                // not used.
                if (DateTime.Now.Subtract(serviceCallTime).Minutes >= 8)
                {
                    // serviceCallTime is reset before the calls, so a failure waits for another
                    // window. A retried tick after a reconnect also skips this block.
                    serviceCallTime = DateTime.Now;

                    // A null, faulted or closed proxy is reconnected before use.
                    if (theAuthenticationProxy == null || theAuthenticationProxy != null && (((ICommunicationObject)theAuthenticationProxy).State == CommunicationState.Faulted || ((ICommunicationObject)theAuthenticationProxy).State == CommunicationState.Closed))
                    {
                        theConnectPlatformService.ConnectAuthenticationService(out theAuthenticationProxy);
                    }
                    // The language list is requested only to exercise the channel, and the result
                    // is discarded.
                    theAuthenticationProxy.GetLanguageList();

                    if (theLicenseProxy == null || theLicenseProxy != null && (((ICommunicationObject)theLicenseProxy).State == CommunicationState.Faulted || ((ICommunicationObject)theLicenseProxy).State == CommunicationState.Closed))
                    {
                        theConnectPlatformService.ConnectLicenseService(out theLicenseProxy);
                    }
                    // The licence count call passes the session type as text and the user's site.
                    // Its result is not read.
                    theLicenseProxy.GetSiteSessionAllocatedCount(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserSite);

                    if (theSessionProxy == null || theSessionProxy != null && (((ICommunicationObject)theSessionProxy).State == CommunicationState.Faulted || ((ICommunicationObject)theSessionProxy).State == CommunicationState.Closed))
                    {
                        theConnectPlatformService.ConnectSessionService(out theSessionProxy);
                    }
                    // The notify time is requested but not stored by this method.
                    theSessionProxy.GetActiveNotifyTime(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                }

                // Time-out and shutdown handling only start when activity notification is enabled
                // and a session proxy exists.
                if (!activityNotifyShutdownEnable || theSessionProxy == null)
                {
                    return;
                }

                bool isSystemTimeOut = false;
                // The server's time-out flag for this workstation and database, used both to raise
                // the time-out and to choose the notify branch at the end.
                isSystemTimeOut = theSessionProxy.IsSystemTimeOut(WorkStationName, LogonInfo.DatabaseName);

                // The LSESSION6.EXE process never raises a time-out from this block. It still
                // takes part in the shutdown and idle checks below.
                if (!exeName.ToUpperInvariant().Equals("LSESSION6.EXE"))
                {
                    // With a database and no server time-out, the result depends on whether this
                    // exe already has a session entry. With a server time-out, the time-out is
                    // raised directly.
                    if (!string.IsNullOrEmpty(LogonInfo.DatabaseName) && !isSystemTimeOut)
                    {
                        // If this application has no session entry yet, a purge request for the
                        // workstation ends the session's processes, but only for a session that is
                        // not dangling. If an entry already exists, a time-out is flagged.
                        if (!theSessionProxy.IsApplicationSessionAllreadyStarted(WorkStationName, exeName, LogonInfo.DatabaseName))
                        {
                            // A null Session never triggers a purge, even when the server requests
                            // one.
                            if (theSessionProxy.IsSessionPurge(WorkStationName, LogonInfo.DatabaseName) && Session != null && !Session.IsSessionDangling)
                            {
                                // The purge request is deleted before KillProcess. KillProcess
                                // ends the application or stops the timer, but this tick still
                                // runs to its end after KillProcess returns.
                                theSessionProxy.DeletePurgeSession(WorkStationName, LogonInfo.DatabaseName);
                                KillProcess();
                            }
                        }
                        else
                        {
                            raiseTimeOut = true;
                        }
                    }
                    else if (isSystemTimeOut)
                    {
                        raiseTimeOut = true;
                    }
                }

                // ShutDownTime takes priority over LockTime: when both are set, the idle time is
                // read here. The processes are only closed when the re-authentication dialog is
                // still open, which means the user let the lock screen wait past the shutdown
                // limit.
                if (ShutDownTime != 0)
                {
                    // activityIdleTime is a field, so the value read here is also what the lock
                    // check below compares with LockTime. For example, with ShutDownTime 30, an
                    // idle time of 31 and the lock dialog open, the dialog is closed and
                    // KillProcess runs.
                    activityIdleTime = theSessionProxy.GetActivityIdleTime(WorkStationName, LogonInfo.DatabaseName);
                    if (activityIdleTime > ShutDownTime && ShutDownTime != 0 && theReAuthenticationForm != null)
                    {
                        theReAuthenticationForm.Close();
                        theReAuthenticationForm = null;
                        KillProcess();
                    }
                }
                else if (LockTime != 0)
                {
                    // With both times at zero, activityIdleTime keeps its last value. The lock
                    // branch below needs a non-zero LockTime, so it is not reached in that case.
                    activityIdleTime = theSessionProxy.GetActivityIdleTime(WorkStationName, LogonInfo.DatabaseName);
                }

                // Without a raised time-out the tick ends here, whatever the idle time is.
                if (!raiseTimeOut)
                {
                    return;
                }

                // When the server already reports a time-out, this process only notifies its
                // client and shows no dialog.
                if (isSystemTimeOut)
                {
                    if (RaiseSystemTimeOutForClient != null)
                    {
                        RaiseSystemTimeOutForClient(true);
                    }
                }
                else if (!this.Visible && activityIdleTime > LockTime && LockTime != 0 && !IsTimeOut)
                {
                    // Lock conditions: the form is hidden, the idle time exceeds a non-zero
                    // LockTime, and no lock is active. With LockTime 15 and an idle time of 16
                    // this branch runs. The server flag is set before the session check, so it
                    // stays set even when the check below fails.
                    theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, true);
                    // The database object created here is not kept by this method.
                    LogonInfo.CreateDatabase();
                    // This check uses LWSessionManagement.ApplicationName, while the earlier check
                    // used the running exe's file name.
                    if (theSessionProxy.IsApplicationSessionAllreadyStarted(LWSessionManagement.WorkStationID, LWSessionManagement.ApplicationName, LogonInfo.DatabaseName))
                    {
                        if (RaiseSystemTimeOutForClient != null)
                        {
                            RaiseSystemTimeOutForClient(true);
                        }
                        // IsTimeOut is set before the modal dialog opens. A tick handled while the
                        // dialog is open therefore opens no second dialog, and the non-null
                        // theReAuthenticationForm lets the shutdown branch above close it.
                        IsTimeOut = true;
                        theReAuthenticationForm = new ReAuthenticationForm();
                        theReAuthenticationForm.TheAuthenticationMode = AuthenticationMode.SYSTEMTIMEOUT;
                        // Cancel ends every process in the session. A successful re-authentication
                        // clears the server flag, tells the client, and allows the next lock.
                        if (theReAuthenticationForm.ShowDialog() == DialogResult.Cancel)
                        {
                            KillProcess();
                        }
                        else
                        {
                            theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                            if (RaiseSystemTimeOutForClient != null)
                            {
                                RaiseSystemTimeOutForClient(false);
                            }
                            IsTimeOut = false;
                        }
                    }
                }
                else if (RaiseSystemTimeOutForClient != null)
                {
                    // The time-out was raised, but the lock conditions were not met, so the client
                    // is told there is no time-out.
                    RaiseSystemTimeOutForClient(false);
                }
            }
            catch (FaultException<LWError> faultEx)
            {
                // After a reconnect the whole tick runs once more. If the same fault repeats in
                // that run, it is not run again.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // Reruns the whole tick through RetryTimerTickOnce, which blocks a second
                    // nested run.
                    RetryTimerTickOnce(sender, e);
                }
                else
                {
                    LWError error = faultEx.Detail;
                    if (error != null)
                    {
                        // Logged only when the reconnect fails and the fault carries an LWError
                        // detail.
                        LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException faultEx)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    RetryTimerTickOnce(sender, e);
                }
                else
                {
                    Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:timer_Tick, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException faultedEx)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    RetryTimerTickOnce(sender, e);
                }
                else
                {
                    Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:timer_Tick, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException commEx)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    RetryTimerTickOnce(sender, e);
                }
                else
                {
                    Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:timer_Tick, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Other errors are logged to the database, and the timer keeps running.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        //run the tick once more after a reconnect, never nested deeper than one run
        private bool isTimerTickRetrying;

        /// <summary>
        /// Trace: a tick fails, the reconnect succeeds, and this sets the flag and reruns the tick.
        /// If that run fails and reconnects again, this call returns at once. The finally block
        /// then clears the flag, so the next timer tick can retry again.
        /// </summary>
        private void RetryTimerTickOnce(object sender, EventArgs e)
        {
            if (isTimerTickRetrying)
            {
                return;
            }
            isTimerTickRetrying = true;
            try
            {
                timer_Tick(sender, e);
            }
            finally
            {
                isTimerTickRetrying = false;
            }
        }

        //read the SEC_RESUME_PROC system option
        private void Set_SEC_RESUME_PROC_Value()
        {
            // The value is read through the database returned by LogonInfo.CreateDatabase. No
            // service is involved.
            Database database = null;
            try
            {
                database = LogonInfo.CreateDatabase();
                if (database != null)
                {
                    // This query reads SYSMGRVAL. GetChecksumVersion reads the SYSMGRLVAL column
                    // of the same table instead.
                    string sql_statement = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SEC_RESUME_PROC'";
                    object result = database.ExecuteScalar(CommandType.Text, sql_statement);
                    // With no matching row ExecuteScalar returns null, and a NULL column value
                    // comes back as DBNull. In both cases strSec_Resume_Proc_Value keeps its
                    // earlier value.
                    if (result != DBNull.Value && result != null)
                    {
                        strSec_Resume_Proc_Value = Convert.ToString(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        //read the CHECKSUMVERSION system option (defaults to 1)
        private int GetChecksumVersion()
        {
            // The default of 1 is returned when the database is missing, the row is absent, the
            // value is blank, or reading fails.
            int checksumVersion = 1;
            Database database = null;
            try
            {
                database = LogonInfo.CreateDatabase();
                if (database != null)
                {
                    string sql_statement = "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT = 'CHECKSUMVERSION'";
                    object result = database.ExecuteScalar(CommandType.Text, sql_statement);
                    // Blank or whitespace-only text is treated like a missing value, so it never
                    // reaches Convert.ToInt32.
                    if (result != DBNull.Value && result != null && !string.IsNullOrWhiteSpace(Convert.ToString(result)))
                    {
                        // Non-numeric text makes Convert.ToInt32 throw. The catch logs it, and the
                        // default of 1 is returned.
                        checksumVersion = Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
            return checksumVersion;
        }

        //close every process of the session, the desktop last, then end this application
        private void KillProcess()
        {
            // Exceptions outside the inner blocks, for example from DeleteProcess or
            // DeleteSession, are rethrown to the caller. When called from timer_Tick they land in
            // that method's catches.
            try
            {
                string appName = string.Empty;
                // An empty table is the fallback when the process list cannot be read, so the loop
                // below then closes nothing.
                DataTable processTable = new DataTable();
                bool hasDesktop;
                string desktopName;

                // If the process list cannot be read, processTable stays empty, no process is
                // closed, and the time-out flag and session are still cleared.
                try
                {
                    // Only the first table of the returned data set is read, and each of its rows
                    // must have an ApplicationName column.
                    processTable = theSessionProxy.GetSessionProcessDataset(WorkStationName, LogonInfo.DatabaseName).Tables[0];
                }
                catch (FaultException<LWError> faultEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        processTable = theSessionProxy.GetSessionProcessDataset(WorkStationName, LogonInfo.DatabaseName).Tables[0];
                    }
                    else
                    {
                        LWError error = faultEx.Detail;
                        if (error != null)
                        {
                            LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException faultEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        processTable = theSessionProxy.GetSessionProcessDataset(WorkStationName, LogonInfo.DatabaseName).Tables[0];
                    }
                    else
                    {
                        Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException faultedEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        processTable = theSessionProxy.GetSessionProcessDataset(WorkStationName, LogonInfo.DatabaseName).Tables[0];
                    }
                    else
                    {
                        Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException commEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        processTable = theSessionProxy.GetSessionProcessDataset(WorkStationName, LogonInfo.DatabaseName).Tables[0];
                    }
                    else
                    {
                        Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                hasDesktop = false;
                // The desktop is deferred and closed once after all other processes, even if it is
                // listed several times.
                desktopName = "LWDesktop_DotNet";
                foreach (DataRow row in processTable.Rows)
                {
                    // Names are upper-cased and the extension is removed, so
                    // "lwdesktop_dotnet.exe" matches the desktop name. The match ignores case.
                    appName = Convert.ToString(row["ApplicationName"]).ToUpper();
                    if (appName.Contains(".EXE"))
                    {
                        // The text from the last ".EXE" onward is removed. For example,
                        // "LWDESKTOP_DOTNET.EXE" becomes "LWDESKTOP_DOTNET".
                        appName = appName.Remove(appName.LastIndexOf(".EXE", StringComparison.CurrentCultureIgnoreCase));
                    }
                    // Under a Visual Basic product name no process from the list is closed,
                    // including the desktop.
                    if (!Application.ProductName.Equals("Visual Basic"))
                    {
                        if (appName.Equals(desktopName, StringComparison.OrdinalIgnoreCase))
                        {
                            hasDesktop = true;
                        }
                        else
                        {
                            // Every non-desktop process is closed by its name without the
                            // extension, in table order.
                            DeleteProcess(appName);
                        }
                    }
                }
                if (hasDesktop)
                {
                    // Runs after the loop, so the desktop is closed only once all other listed
                    // processes have been handled.
                    DeleteProcess(desktopName);
                }

                try
                {
                    // The time-out flag is cleared even when closing processes failed, so the
                    // workstation is not left locked on the server.
                    theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                }
                catch (FaultException<LWError> faultEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                    }
                    else
                    {
                        LWError error = faultEx.Detail;
                        if (error != null)
                        {
                            LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException faultEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                    }
                    else
                    {
                        Authentication.LogError(faultEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException faultedEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                    }
                    else
                    {
                        Authentication.LogError(faultedEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException commEx)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateSystemTimeOut(WorkStationName, LogonInfo.DatabaseName, false);
                    }
                    else
                    {
                        Authentication.LogError(commEx, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm", "Method:KillProcess, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                // The session is deleted after the time-out flag is cleared, whether or not the
                // flag update succeeded.
                DeleteSession();

                // The running exe's own name is reduced the same way. For example,
                // "C:\Tools\VB6.EXE" becomes "VB6".
                appName = Application.ExecutablePath;
                appName = appName.Substring(appName.LastIndexOf("\\") + 1);
                appName = appName.ToUpperInvariant();
                if (appName.Contains(".EXE"))
                {
                    appName = appName.Remove(appName.LastIndexOf(".EXE", StringComparison.CurrentCultureIgnoreCase));
                }
                // In a VB6 host, Application.Exit is skipped and only the timer is stopped and
                // disposed, so this tick handler no longer runs.
                if (!appName.Equals("VB6"))
                {
                    // Application.Exit returns to this method rather than ending it, so the
                    // calling tick finishes its remaining steps.
                    Application.Exit();
                }
                else
                {
                    // Stopping and disposing the timer ends all later ticks, and with them any
                    // further time-out or shutdown checks, for this host.
                    timer.Stop();
                    timer.Dispose();
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion PRIVATE METHODS

    }
}
