/*
 * Keeps a workstation's records in a remote session service in step with the running programs and
 * logs logons and logoffs to SECURITYLOG. Construction builds the workstation ID, starts a timer
 * that reports activity at half the configured interval, deletes records whose process has ended
 * or restarted, then registers the workstation record before the program's own. In the per-program
 * teardown the program's record goes first, and the workstation record, site licence entry and
 * LSession6 go once no program record remains. Service calls mostly follow one pattern: after a
 * communication failure, a successful reconnect repeats the step, otherwise the error is logged.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Data; 

namespace LWPlatform
{
    using System.Security.Principal;
    using System.Web;
    using System.ServiceModel;
    using PRILETOR.LWServiceDataContracts;
    using PRILETOR.LWALSContract;
    
    /// <summary>
    /// Instance state comes from one constructor run: the workstation ID, the notify timer and the
    /// IsloggedIn flag are fixed there. The static members (ShutDownTime, LockTime, WorkStationID,
    /// ApplicationName, TimeBomb, the NotifySession overloads and DeleteLSessionExe) work without
    /// an instance. Session, licence and database access all go through static members of
    /// LogonInfo.
    /// </summary>
    public class LWSessionManagement
    {
        private Database db;
        /// <summary>
        /// Set when the constructor finds stale records it cannot rebuild into a live session,
        /// either directly after SessionDangling returns true or inside CheckDanglingSession. The
        /// constructor then returns early and does not attach the GetActiveSessions handler, so
        /// callers should read this flag after construction.
        /// </summary>
        public bool IsSessionDangling = false;
        /// <summary>
        /// Set to 1 when AddSession creates a new workstation record and to 0 when it only
        /// refreshes an existing one. AddApplicationSession sends the value to the service, so
        /// AddSession must run before it.
        /// </summary>
        private int IsloggedIn;
        private static int nShutDownTime;
        private static int nLockTime;
        /// <summary>
        /// Milliseconds, filled by GetActiveNotifyTimeInterval. Because it is static, each
        /// constructor run overwrites it for every instance. The constructor divides it by 60000 to
        /// compare it with a gap measured in minutes.
        /// </summary>
        private static int activeNotifyTimeInterval;
        /// <summary>
        /// Holds the Process returned by the most recent start in StartLSessionExe.
        /// DeleteLSessionExe finds instances by name instead of through this field.
        /// </summary>
        private static Process ObjlSessionProcess;
        /// <summary>
        /// WorkStationID captured once in the constructor; every service call of the instance uses
        /// this copy, while the static NotifySession overloads compute WorkStationID afresh.
        /// </summary>
        private string WorkStationName;
        /// <summary>
        /// Raises activeNotifyTimeTimer_Tick. Created and started in the constructor, then stopped
        /// and disposed by ActiveNotifyTimeTimerStop.
        /// </summary>
        private System.Timers.Timer activeNotifyTimeTimer;

        /// <summary>
        /// Copied from LogonInfo.TheAuthenticationProxy on each construction; being static, it
        /// holds the copy made by the latest instance.
        /// </summary>
        private static ILWAuthentication theAuthenticationProxy;
        /// <summary>
        /// Every retry path goes through this object: its ReConnected...IfFaulted calls decide
        /// whether a failed service call is repeated or only logged.
        /// </summary>
        private ConnectPlatformService theConnectPlatformService;

        /// <summary>
        /// Shared by SessionDangling and the parameterless DeleteSession; each replaces it with a
        /// fresh GetSessionProcessDataset result before reading it.
        /// </summary>
        private DataSet dsConn = new DataSet();
        
        /// <summary>
        /// Win32 call that maps a process ID to its Windows (Terminal Services) session ID. It is
        /// used to keep LSession6 handling within the caller's own logon session.
        /// </summary>
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        public static int ShutDownTime
        {
            get { return nShutDownTime; }
            set { nShutDownTime=value; }
        }

        public static int LockTime
        {
            get { return nLockTime; }
            set { nLockTime=value; }
        }

        private bool isInstanceAlreadyRunning;

        public bool IsInstanceAlreadyRunning
        {
            get { return isInstanceAlreadyRunning; }
        }

        /// <summary>
        /// Nothing escapes the constructor: service faults are logged to the database, everything
        /// else to file, and the object comes back partly built. Callers learn the outcome through
        /// IsSessionDangling and LogonInfo.IsUserValidated. The GetActiveSessions hook is attached
        /// only when the constructor reaches its last step.
        /// </summary>
        public LWSessionManagement(string DatabaseName)
        {
            try
            {
                this.theConnectPlatformService = ConnectPlatformService.CreateInstance();
                theAuthenticationProxy = LWPlatform.LogonInfo.TheAuthenticationProxy;
                
                this.WorkStationName = WorkStationID;

                // Read before the timer is built because the tick period derives from it. For
                // example, a setting of 10 minutes gives 600000 here.
                activeNotifyTimeInterval = this.GetActiveNotifyTimeInterval();
            
                activeNotifyTimeTimer = new System.Timers.Timer();
                // Integer halving of a millisecond value: 600000 gives a tick every 300000 ms.
                activeNotifyTimeTimer.Interval = activeNotifyTimeInterval / 2; //Update ActiveNotifyTime every halfway
                activeNotifyTimeTimer.Elapsed += new ElapsedEventHandler(this.activeNotifyTimeTimer_Tick);
                // The timer starts before the session checks below, so a tick can run on a
                // thread-pool thread while the constructor is still registering. A tick needs only
                // WorkStationName, which is already set.
                this.ActiveNotifyTimeTimerStart();

                db = LogonInfo.CreateDatabase();

                // Stale records are cleared first. If any were found, the constructor stops here
                // with IsSessionDangling set, and no session is added or checked further.
                if (SessionDangling())
                {
                    this.IsSessionDangling = true;
                    return;
                }

                // Not yet registered for this workstation, executable name and database. The
                // workstation record must exist before the program's record, and AddSession sets
                // IsloggedIn, which AddApplicationSession sends.
                if (!(LogonInfo.TheSessionProxy.IsApplicationSessionAllreadyStarted(this.WorkStationName, ApplicationName, LogonInfo.DatabaseName)))
                {
                    AddSession();
                    AddApplicationSession();
                }
                else
                {
                    Process objCurrentProcess = Process.GetCurrentProcess();
                    // Strips the extension to get a name for GetProcessesByName, so
                    // 'LWExp_DotNet.exe' becomes 'LWExp_DotNet'. The search runs on an upper-cased
                    // copy, but Remove cuts the original, so case is kept. A name without '.EXE'
                    // gives index -1, Remove throws, and the constructor's general catch logs it.
                    string ApplicationProcessName = ApplicationName.Remove(ApplicationName.ToUpper().LastIndexOf(".EXE"));
                    Process[] ObjInstanceRunning = Process.GetProcessesByName(ApplicationProcessName);

                    if (ObjInstanceRunning.Length != 0)
                    {
                        for (int i = 0; i <= ObjInstanceRunning.GetUpperBound(0); i++)
                        {
                            // Only instances in this Windows session count, matched by
                            // Process.SessionId. The loop also visits the current process when its
                            // name matches.
                            if (ObjInstanceRunning[i].SessionId == objCurrentProcess.SessionId)
                            {
                                // The record must match on start time as well, converted to UTC as
                                // it was when stored. An instance whose start time differs from
                                // the registered one is passed over.
                                DateTime objStartTime = ConvertLocalDateTimeToUTC(ObjInstanceRunning[i].StartTime);
                                if (LogonInfo.TheSessionProxy.IsApplicationSessionAllreadyStarted_StartTime(this.WorkStationName, ApplicationName, objStartTime, LogonInfo.DatabaseName))
                                {
                                    // The gap is compared in whole minutes. With 600000 ms this is
                                    // 10, so a record last notified more than 12 minutes ago
                                    // counts as abandoned. A gap of 12 or less means a live
                                    // instance keeps it current.
                                    int totalMinutes = activeNotifyTimeInterval / 60000;
                                    int dbLastNotified = LogonInfo.TheSessionProxy.GetDiffBetweenActiveNotifyDateTimeAndCurrentDateTime(this.WorkStationName, LogonInfo.DatabaseName);

                                    if (dbLastNotified > totalMinutes + 2)
                                    {
                                        // An abandoned record is deleted and rebuilt. If no
                                        // workstation record is left to rebuild into,
                                        // CheckDanglingSession has already set IsSessionDangling
                                        // and the constructor returns.
                                        if (CheckDanglingSession())
                                            return;
                                    }
                                    else
                                    {
                                        // A live instance holds this record, so the user counts as
                                        // validated and nothing is registered again.
                                        LogonInfo.IsUserValidated = true;
                                    }

                                }

                            }
                        }
                    }
                    else
                    {
                        // A registered record with no process of this name running anywhere is
                        // handled like an abandoned one.
                        if (CheckDanglingSession())
                            return;

                    }
                }

                // Reached only when no dangling state ended the constructor early. From here on,
                // each raise of LogonInfo.GetActiveSessions refreshes LogonInfo.ActiveSessions
                // through this instance.
                LogonInfo.GetActiveSessions += new LogonInfo.Change(LogonInfo_GetActiveSessions);
            }
            catch (FaultException<LWError> ex)
            {
                // The catches follow the type hierarchy, since C# requires a derived type to be
                // caught before its base. FaultException<LWError> derives from FaultException, and
                // both FaultException and CommunicationObjectFaultedException derive from
                // CommunicationException. The constructor never reconnects or retries, and a fault
                // whose Detail is null leaves no log entry.
                LWError errorMsg = ex.Detail;

                if (errorMsg != null)
                {
                    LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                               (Error.SECURITY_LEVEL.DB).ToString(),
                                                               (Error.LOG_TYPE.DB).ToString(),
                                                               errorMsg.ApplicationName,
                                                               errorMsg.AssemblyName,
                                                               errorMsg.AssemblyVersion,
                                                               errorMsg.ClassName,
                                                                       "Method:" + errorMsg.MethodName +
                                                                       ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                // Faults without LWError detail and the two communication failures below go
                // through LogError, which adds this assembly's version to the database entry.
                LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                (Error.LOG_TYPE.DB).ToString(),
                                "LWSessionManagement",
                                "Method:LWSessionManagement(), ServiceName:Session, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException ex)
            {
                LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                               (Error.LOG_TYPE.DB).ToString(),
                               "LWSessionManagement",
                               "Method:LWSessionManagement(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException ex)
            {
                LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                (Error.LOG_TYPE.DB).ToString(),
                                "LWSessionManagement",
                                "Method:LWSessionManagement(), ServiceName:Session, ExceptionType:CommunicationException");
            }
            catch (Exception ex)
            {
                // Anything else, such as an error from a process lookup or from building the
                // timer, goes to the file log instead of the database.
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                           (Error.LOG_TYPE.DB).ToString());
            }
        }

        /// <summary>
        /// Seconds from dtStart to the local current time, including fractions: a start 90 s ago
        /// gives 90.0, and a start in the future gives a negative value.
        /// </summary>
        private double GetTotalSeconds(DateTime dtStart)
        {
            TimeSpan timeSpan = ( DateTime.Now - dtStart);
            
            return timeSpan.TotalSeconds;
        }

        /// <summary>
        /// Deletes this executable's record through DeleteSession(name, true), which also calls
        /// DeleteWorkStationSession. If the workstation record survives, this program registers
        /// into it again. If it is gone, the session is flagged dangling and true tells the
        /// constructor to stop.
        /// </summary>
        private bool CheckDanglingSession()
        {
            bool retval = false;

            try
            {
                this.DeleteSession(ApplicationName, true);


                // DeleteWorkStationSession removes the workstation record only when the service
                // reports no program record left. A surviving record therefore means other records
                // still exist or the removal failed.
                if (LogonInfo.TheSessionProxy.IsWorkstationSessionRunning(this.WorkStationName))
                {
                    // AddSession finds the record running, so it takes its update branch and sets
                    // IsloggedIn to 0 before the program's record is added again.
                    AddSession();
                    AddApplicationSession();
                }
                else
                {
                    IsSessionDangling = true;
                    retval = true;
                }
            }
            catch (FaultException<LWError> ex)
            {
                // This retry shape recurs below: a successful reconnect repeats the whole method
                // from its first step, so every step must tolerate running again. A failed
                // reconnect logs the error, and the method returns its default.
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    CheckDanglingSession();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    CheckDanglingSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:CheckDanglingSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    CheckDanglingSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:CheckDanglingSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    CheckDanglingSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:CheckDanglingSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch
            {
                // Any exception other than the communication ones passes up unchanged. From the
                // constructor it reaches the general catch and is logged to file.
                throw;
            }

            return retval;
        }

        /// <summary>
        /// Handler for LogonInfo.GetActiveSessions, attached at the end of the constructor. If a
        /// communication failure is not followed by a successful reconnect, ActiveSessions keeps
        /// its earlier value. Only an unexpected exception resets it to 0.
        /// </summary>
        private void LogonInfo_GetActiveSessions()
        {
            // The same licence count that UpdateSecurityLogTable writes to ACTIVESESSIONS.
            try { LogonInfo.ActiveSessions = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated(); }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogonInfo_GetActiveSessions();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogonInfo_GetActiveSessions();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:LogonInfo_GetActiveSessions, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogonInfo_GetActiveSessions();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:LogonInfo_GetActiveSessions, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogonInfo_GetActiveSessions();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:LogonInfo_GetActiveSessions, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            { 
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
                LogonInfo.ActiveSessions = 0;
            }
        }      

        /// <summary>
        /// Elapsed handler, run by System.Timers.Timer on a thread-pool thread every half interval.
        /// It stores the current UTC time through UpdateActiveNotifyTime, and the constructor's
        /// staleness test later measures the gap from that stored time. Every exception is caught
        /// here, so a failed report only skips one update.
        /// </summary>
        private void activeNotifyTimeTimer_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The timestamp is taken before any reconnect, so a slow reconnect does not shift
                // it. A retried tick takes a new time of its own.
                DateTime nowDate = System.DateTime.UtcNow;
                // The reconnect check runs first whatever it answers, and both branches then send
                // the same update.
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    LogonInfo.TheSessionProxy.UpdateActiveNotifyTime(this.WorkStationName, nowDate, LogonInfo.DatabaseName);
                }
                else
                {
                    LogonInfo.TheSessionProxy.UpdateActiveNotifyTime(this.WorkStationName, nowDate, LogonInfo.DatabaseName);
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.activeNotifyTimeTimer_Tick(sender, e);
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.activeNotifyTimeTimer_Tick(sender, e);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:activeNotifyTimeTimer_Tick, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.activeNotifyTimeTimer_Tick(sender, e);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:activeNotifyTimeTimer_Tick, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.activeNotifyTimeTimer_Tick(sender, e);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:activeNotifyTimeTimer_Tick, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }

        /// <summary>
        /// Restarts the timer built in the constructor. This works only before
        /// ActiveNotifyTimeTimerStop, because after disposal starting the timer throws
        /// ObjectDisposedException.
        /// </summary>
        public void ActiveNotifyTimeTimerStart()
        {
            activeNotifyTimeTimer.Start();
        }

        /// <summary>
        /// Stopping and disposing is one-way, so activity reports end for this instance. An Elapsed
        /// callback already queued can still run after Stop.
        /// </summary>
        public void ActiveNotifyTimeTimerStop()
        {
            activeNotifyTimeTimer.Stop();
            activeNotifyTimeTimer.Dispose();
        }

        /// <summary>
        /// Returns milliseconds. The ACTIVITY_NOTIFY_TIME value in SYSMGR is read as minutes; when
        /// it is missing, NULL or 0, the minutes come from GetIntervalFromSystemShutdownTime. A
        /// value of 10 gives 600000, and a missing value with SYSTEMSHUTDOWN at 15 gives 900000. No
        /// database object, or any failure such as a non-numeric value, gives 0.
        /// </summary>
        private int GetActiveNotifyTimeInterval()
        {
            int interval = 0;
            Database dbase = null;
            string strSQL = "";

            try
            {
                dbase = LogonInfo.CreateDatabase();
                if (dbase != null)
                {
                    strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='ACTIVITY_NOTIFY_TIME'";
                    object objTime = dbase.ExecuteScalar(System.Data.CommandType.Text, strSQL);
                    // ExecuteScalar returns null when no row matches and DBNull.Value when the
                    // column is NULL; both take the fallback.
                    if (((objTime == DBNull.Value)) || (objTime == null))
                    {
                        interval = GetIntervalFromSystemShutdownTime() * 60000;
                    }
                    else 
                    {
                        if (Convert.ToInt32(objTime.ToString()) == 0)
                        {
                            interval = GetIntervalFromSystemShutdownTime() * 60000;
                        }
                        else
                        {
                            interval = Convert.ToInt32(objTime.ToString());
                            // Converted to milliseconds in int arithmetic, which holds settings up
                            // to 35791 minutes.
                            interval = interval * 60000;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
            return interval;
        }

        /// <summary>
        /// Returns minutes, taken in order from SYSTEMSHUTDOWN, then SYSTEMTIMEOUT when the first
        /// is 0, then 5 when both are 0. With SYSTEMSHUTDOWN at 0 and SYSTEMTIMEOUT at 20, the
        /// result is 20.
        /// </summary>
        private int GetIntervalFromSystemShutdownTime()
        {
            int retValue = 0;
            Database dbase = null;
            string strSQL = "";

            try
            {
                dbase = LogonInfo.CreateDatabase();
                if (dbase != null)
                {

                    strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMSHUTDOWN'";
                    // A missing row comes back as null, which Convert.ToInt32 turns into 0, so the
                    // next setting is tried. A NULL column comes back as DBNull and throws
                    // InvalidCastException instead, which ends in the catch with 0 returned.
                    retValue = Convert.ToInt32(dbase.ExecuteScalar(System.Data.CommandType.Text, strSQL));
                    if (retValue == 0)
                    {
                        strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMTIMEOUT'";
                        retValue = Convert.ToInt32(dbase.ExecuteScalar(System.Data.CommandType.Text, strSQL));
                        if (retValue == 0)
                        {
                            // Reached only when the value is 0, so the result is 5 minutes.
                            retValue = retValue + 5;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
            return retValue;
        }
        
        /// <summary>
        /// Finds this workstation's records whose process has ended or been restarted, deletes them
        /// through DeleteSession(name, true), and returns true if it deleted any. Columns are read
        /// by position: 0 as a process name, 1 as the application name to delete, 2 as the
        /// registered start time. It returns false when the service reports no programs or when a
        /// call fails.
        /// </summary>
        private bool SessionDangling()
        {
            bool isDangling = false;

            try
            {
                int totalApp = LogonInfo.TheSessionProxy.GetNoOfApplicationRunningOnWorkstation(this.WorkStationName);

                if (totalApp > 0)
                {
                    // Each pass refetches the dataset and looks only at row 0, so passes move on
                    // only as deletions change what the service returns first. A pass that deletes
                    // nothing sees the same row again. The pass count stays at the totalApp value
                    // read before the loop.
                    for (int i = 0; i < totalApp; i++) //in case there are multiple session on the same machine
                    {
                        dsConn = LogonInfo.TheSessionProxy.GetSessionProcessDataset(this.WorkStationName, LogonInfo.DatabaseName);

                        if (dsConn.Tables[0].Rows.Count != 0)
                        {
                            Process[] ObjInstanceRunning = Process.GetProcessesByName(dsConn.Tables[0].Rows[0].ItemArray[0].ToString());

                            Process objCurrentProcess = Process.GetCurrentProcess();

                            // No process of that name runs in any Windows session, so the program
                            // this record describes has ended and the record goes.
                            if (ObjInstanceRunning.Length == 0)
                            {
                                DeleteSession(dsConn.Tables[0].Rows[0].ItemArray[1].ToString(), true);
                                isDangling = true;
                            }
                            else if (ObjInstanceRunning.Length == 1 && string.Compare(objCurrentProcess.ProcessName, ObjInstanceRunning[0].ProcessName) == 0)
                            {
                                // Exactly one such process, and it shares this program's name, so
                                // start times decide whether the record is current. With two or
                                // more processes, or with a different name, the record is kept.
                                DateTime DtStartTime = ConvertLocalDateTimeToUTC(ObjInstanceRunning[0].StartTime);
                                // Both sides go through string form, so only the precision
                                // ToString keeps takes part in the comparison. The local start
                                // time is converted to UTC to match the stored value.
                                if (Convert.ToDateTime(DtStartTime.ToString()) != Convert.ToDateTime(dsConn.Tables[0].Rows[0].ItemArray[2].ToString()))
                                {
                                    // A different start time means the record belongs to an
                                    // earlier run of the same program.
                                    DeleteSession(dsConn.Tables[0].Rows[0].ItemArray[1].ToString(), true);
                                    isDangling = true;
                                }
                            }
                        }
                    }

                    // Reached only when totalApp is above 0; a count of 0 falls through to the
                    // final return false.
                    return isDangling;
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.SessionDangling();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.SessionDangling();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:SessionDangling, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.SessionDangling();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:SessionDangling, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.SessionDangling();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:SessionDangling, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }

            return false;
        }

        /// <summary>
        /// Returns true while the licence expiry date is today or later. DateTime.MinValue is read
        /// as no expiry date set. A control file that can't be read gives false.
        /// </summary>
        public static bool TimeBomb(string FileName)
        {
            // This call fills LWLicense.TimeBomb from the given file before it is read. When it
            // fails, TimeBomb still holds an earlier file's date or MinValue, so it is not read.
            if (!LWLicense.LWSerialInfoEx(FileName, true))
            {
                return false;
            }
            if (LWLicense.TimeBomb >= DateTime.Today || LWLicense.TimeBomb == DateTime.MinValue)
            {
                return true;
            }
            
            return false;
        }
           
        /// <summary>
        /// Get Windows Workstation Name or ID
        /// </summary>
        public static string WorkStationID
        {
            // The result keys the session records in every service call and SESSIONS query. Under
            // web authentication it is the ASP.NET session ID, so each browser session counts as
            // its own workstation. Otherwise it joins, with '|', the machine name, then CLIENTNAME
            // and SESSIONNAME when CLIENTNAME is set (as in Remote Desktop sessions), then the
            // user's relative ID.
            get {

                if (LogonInfo.IsWebAuthentication)
                {
                    return HttpContext.Current.Session.SessionID;
                }

                string sit = string.Empty;
                WindowsIdentity windowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();

                // Only accounts with a domain SID contribute the user suffix (none outside Windows,
                // where the identity has no SID).
                if (windowsIdentity != null && Environment.OSVersion.Platform == PlatformID.Win32NT
                    && windowsIdentity.User.AccountDomainSid != null)
                {

                    // Removes the domain SID prefix and every dash, leaving the relative ID. A
                    // user SID of S-1-5-21-10-20-30-1001 with domain SID S-1-5-21-10-20-30 gives
                    // 1001.
                    sit = windowsIdentity.User.Value.Replace(Convert.ToString(windowsIdentity.User.AccountDomainSid), string.Empty)
                                .Replace("-", string.Empty).Trim();
                }

                if (!string.IsNullOrEmpty(sit))
                {
                    sit = "|" + sit;
                }

                if (!string.IsNullOrEmpty(Environment.MachineName))
                {
                    // A '#' in SESSIONNAME becomes '_'. Machine HOST1, CLIENTNAME PC7, SESSIONNAME
                    // RDP-Tcp#3 and relative ID 1001 give 'HOST1|PC7|RDP-Tcp_3|1001'; without
                    // CLIENTNAME the same user gives 'HOST1|1001'.
                    return Environment.MachineName + (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CLIENTNAME")) ? sit : "|" + Environment.GetEnvironmentVariable("CLIENTNAME") + "|" + Environment.GetEnvironmentVariable("SESSIONNAME").Replace("#", "_") + sit);
                }
                else
                {
                    // An empty machine name leaves CLIENTNAME plus the suffix, such as 'PC7|1001',
                    // or just '|1001' when CLIENTNAME is unset, since null concatenates as empty
                    // text.
                    return Environment.GetEnvironmentVariable("CLIENTNAME") + sit;
                }
               
            }
        }

        /// <summary>
        /// File name of the running executable with its extension: C:\Apps\LWExp_DotNet.exe gives
        /// 'LWExp_DotNet.exe'. A path without a backslash comes back whole, because LastIndexOf
        /// gives -1 and the substring starts at 0. Records are registered and looked up under this
        /// name.
        /// </summary>
        public static string ApplicationName
        {
            get {

                string ExePath = Application.ExecutablePath;
                return ExePath.Substring(ExePath.LastIndexOf("\\") + 1);

            }
        }

        /// <summary>
        /// Creates the workstation record when the service has none, otherwise refreshes it. A new
        /// record also gets site licence details and a USER_LOGON row in SECURITYLOG. Both branches
        /// start LSession6 for the two named programs, and IsloggedIn records which branch ran.
        /// </summary>
        private void AddSession()
        {
            try
            {
                string ApplicationName = Application.ExecutablePath.Substring(Application.ExecutablePath.LastIndexOf("\\") + 1);

                // A local name hides the static ApplicationName property. The value is cut at
                // '.EXE' and upper-cased only for the name test below, so 'LWExp_DotNet.exe'
                // becomes 'LWEXP_DOTNET'.
                string AppName = ApplicationName.Remove(ApplicationName.ToUpperInvariant().LastIndexOf(".EXE"));
                AppName = AppName.ToUpperInvariant();

                if (!LogonInfo.TheSessionProxy.IsWorkstationSessionRunning(WorkStationName))
                { 
                    //This workstation is first time log on
                    IsloggedIn = 1; //checking to log on

                    DateTime nowDate = DateTime.UtcNow;

                    // Both time arguments get the same UtcNow value. The site value is passed as
                    // it stands; the FLOATING default below is set after this call, so it reaches
                    // AddSiteDetails and later DeleteSiteSession but not this record.
                    LogonInfo.TheSessionProxy.AddSession(this.WorkStationName, nowDate, nowDate, LogonInfo.UserID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserInitials, LogonInfo.Password, LogonInfo.SelectedLanguageID, LogonInfo.SelectedLanguage, LogonInfo.SessionConsumedBySite);

                    // Adding license details for a consumed site
                    try
                    {
                        if (string.IsNullOrWhiteSpace(LogonInfo.SessionConsumedBySite))
                        {
                            LogonInfo.SessionConsumedBySite = "FLOATING";
                        }
                        
                        // Licence errors are handled apart from session errors. A reconnect of the
                        // licence proxy allows one direct retry. An exception from that retry is
                        // not caught here but by the outer handlers, which may repeat all of
                        // AddSession.
                        LogonInfo.TheLicenseProxy.AddSiteDetails(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                    }
                    catch (FaultException<LWError> ex)
                    {
                        if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(LogonInfo.TheLicenseProxy))
                        {
                            LogonInfo.TheLicenseProxy.AddSiteDetails(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        }
                        else
                        {
                            LWError errorMsg = ex.Detail;

                            if (errorMsg != null)
                            {
                                LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                           (Error.SECURITY_LEVEL.DB).ToString(),
                                                                           (Error.LOG_TYPE.DB).ToString(),
                                                                           errorMsg.ApplicationName,
                                                                           errorMsg.AssemblyName,
                                                                           errorMsg.AssemblyVersion,
                                                                           errorMsg.ClassName,
                                                                                   "Method:" + errorMsg.MethodName +
                                                                                   ", ServiceName:License, ExceptionType:FaultException<LWError>");
                            }
                        }
                    }
                    catch (FaultException ex)
                    {
                        if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(LogonInfo.TheLicenseProxy))
                        {
                            LogonInfo.TheLicenseProxy.AddSiteDetails(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        }
                        else
                        {
                            LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                            (Error.LOG_TYPE.DB).ToString(),
                                            "LWSessionManagement",
                                            "Method:AddSession, ServiceName:License, ExceptionType:FaultException");
                        }
                    }
                    catch (CommunicationObjectFaultedException ex)
                    {
                        if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(LogonInfo.TheLicenseProxy))
                        {
                            LogonInfo.TheLicenseProxy.AddSiteDetails(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        }
                        else
                        {
                            LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                           (Error.LOG_TYPE.DB).ToString(),
                                           "LWSessionManagement",
                                           "Method:AddSession, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                        }
                    }
                    catch (CommunicationException ex)
                    {
                        if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(LogonInfo.TheLicenseProxy))
                        {
                            LogonInfo.TheLicenseProxy.AddSiteDetails(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        }
                        else
                        {
                            LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                            (Error.LOG_TYPE.DB).ToString(),
                                            "LWSessionManagement",
                                            "Method:AddSession, ServiceName:License, ExceptionType:CommunicationException");
                        }
                    }

                    // Written only for a new workstation record; the update branch adds no
                    // SECURITYLOG row.
                    UpdateSecurityLogTable(SessionEnum.EVENT_TYPE.USER_LOGON.ToString());

                    // Only these two upper-cased names start LSession6; other programs register
                    // without it.
                    if (AppName.Equals("LWEXP_DOTNET") || AppName.Equals("LWDESKTOP_DOTNET"))
                    {
                        StartLSessionExe();
                    }
                }
                else
                {
                    IsloggedIn = 0;

                    // The update branch refreshes LogonInfo.HSec itself, while the new-record
                    // branch gets it from UpdateSecurityLogTable.
                    LogonInfo.HSec = GetHSecValue(LogonInfo.UserName);
                    DateTime nowDate = DateTime.UtcNow;

                    LogonInfo.TheSessionProxy.UpdateSession(WorkStationName, nowDate, LogonInfo.Session_Type.ToString());

                    if (AppName.Equals("LWEXP_DOTNET") || AppName.Equals("LWDESKTOP_DOTNET"))
                    {
                        StartLSessionExe();
                    }

                }
            }
            catch (FaultException<LWError> ex)
            {
                // A repeat runs the IsWorkstationSessionRunning test again, so a record created
                // before the failure sends the second attempt down the update branch.
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddSession();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:AddSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:AddSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:AddSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }

        /// <summary>
        /// Makes sure an LSession6 process runs in the caller's Windows session. If none runs
        /// anywhere, or none has this process's session ID, it starts LSession6.exe from the
        /// startup folder with 'LANG:' plus the language ID, such as 'LANG:3'. Nothing starts when
        /// the file is missing.
        /// </summary>
        private static void StartLSessionExe()
        {
            try
            {
                Process[] ObjInstanceRunning;//instance of LSession6 exe
                
                ObjInstanceRunning = Process.GetProcessesByName("LSession6");

                uint processId = (uint)(Process.GetCurrentProcess().Id);
                uint currentSession = 0;
                // Windows session ID of this process, compared with each LSession6 instance's
                // Process.SessionId.
                ProcessIdToSessionId(processId, out currentSession);

                if (ObjInstanceRunning.Length == 0)
                {
                    if (System.IO.File.Exists(Application.StartupPath + "\\" + "LSession6.exe"))
                    {
                        ObjlSessionProcess = new Process();
                        ObjlSessionProcess = Process.Start(Application.StartupPath + "\\" + "LSession6.exe", "LANG:" + LogonInfo.SelectedLanguageID.ToString());

                        // Blocks the calling thread, during construction the constructor's own,
                        // for LogonInfo.LSession6LaunchDelayTime milliseconds before AddSession
                        // goes on.
                        System.Threading.Thread.Sleep(LogonInfo.LSession6LaunchDelayTime);
                    }
                }
                else
                {
                    bool lsessionNotRunning = false;

                    // The flag is set at the first instance found in this session, and a new
                    // process starts only when the loop finds none.
                    for (int i = 0; i <= ObjInstanceRunning.GetUpperBound(0); i++)
                    {
                        if (ObjInstanceRunning[i].SessionId == currentSession)
                        {
                            lsessionNotRunning = true;
                            break;
                        }
                    }

                    if (!lsessionNotRunning)
                    {
                        if (System.IO.File.Exists(Application.StartupPath + "\\" + "LSession6.exe"))
                        {
                            ObjlSessionProcess = new Process();
                            ObjlSessionProcess = Process.Start(Application.StartupPath + "\\" + "LSession6.exe", "LANG:" + LogonInfo.SelectedLanguageID.ToString());

                            System.Threading.Thread.Sleep(LogonInfo.LSession6LaunchDelayTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.APP).ToString());
            }
        }
               
        /// <summary>
        /// Registers this program under the workstation record unless it is already registered. The
        /// start time sent is the process start converted to UTC, which SessionDangling and the
        /// constructor later compare with running processes.
        /// </summary>
        private void AddApplicationSession()
        {
            try
            {
                string ExePath = Application.ExecutablePath;
                string AppName = ExePath.Substring(ExePath.LastIndexOf("\\") + 1);
                DateTime StartTime;

                if (LogonInfo.IsWebAuthentication)
                {
                    // Here the ID is the web session, so checking for any existing record keeps
                    // one 'WebTop' record per browser session.
                    if (!LogonInfo.TheSessionProxy.IsAnyApplicationSessionRunningOnWorkstation(this.WorkStationName))
                    {
                        // Disposing releases only the Process object; the running process is not
                        // affected.
                        using (Process process = Process.GetCurrentProcess())
                        {
                            StartTime = this.ConvertLocalDateTimeToUTC(process.StartTime);
                            LogonInfo.TheSessionProxy.AddApplicationSession(this.WorkStationName, "WebTop", "WebTop", StartTime, IsloggedIn, LogonInfo.DatabaseName);
                        }
                    }

                }
                else if (!(LogonInfo.TheSessionProxy.IsApplicationSessionAllreadyStarted(this.WorkStationName, AppName, LogonInfo.DatabaseName)))
                {
                  using (Process process = Process.GetCurrentProcess())
                    {
                        string appName = process.ProcessName;
                        
                        StartTime = this.ConvertLocalDateTimeToUTC(process.StartTime);
                        // AppName is the executable's file name and appName the process name. Both
                        // are stored, with IsloggedIn as set by AddSession.
                        LogonInfo.TheSessionProxy.AddApplicationSession(this.WorkStationName, AppName, appName, StartTime, IsloggedIn, LogonInfo.DatabaseName);
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddApplicationSession();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddApplicationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:AddApplicationSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddApplicationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:AddApplicationSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.AddApplicationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:AddApplicationSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }
               
        /// <summary>
        /// Public teardown for one program. It removes the record matching this workstation, the
        /// given name, this process's name and its UTC start time. Only when the service reports
        /// success does it call DeleteWorkStationSession.
        /// </summary>
        public void DeleteSession(string ApplicationName)
        {
            try
            {
                // Because the start time is part of the match, a record left by an earlier run of
                // the same program is not removed here.
                using (Process process = Process.GetCurrentProcess())
                {
                    string processName = process.ProcessName;

                    bool bDelWorkSessionOk = LogonInfo.TheSessionProxy.DeleteApplicationSessionByProcess(this.WorkStationName, ApplicationName, processName, ConvertLocalDateTimeToUTC(process.StartTime), LogonInfo.DatabaseName);

                    if (bDelWorkSessionOk)
                    {
                        this.DeleteWorkStationSession();
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession(ApplicationName);
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession(ApplicationName);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession(ApplicationName);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession(ApplicationName);
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // The method name is appended to the level text in the file entry.
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString() + " DeleteSession",
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }

        /// <summary>
        /// Removes the workstation record, its site licence entry and this session's LSession6
        /// instances, and logs LOGOFF, but only when the service reports no program record on the
        /// workstation. There is no general catch here: other errors go to the caller, and each
        /// caller shown in this class has one.
        /// </summary>
        private void DeleteWorkStationSession()
        {
            try
            {
                if (!LogonInfo.TheSessionProxy.IsAnyApplicationSessionRunningOnWorkstation(this.WorkStationName))
                {
                    // The session record goes first, then the site licence entry with the same
                    // workstation, database and session type, then LSession6. The LOGOFF row comes
                    // last, so the licence count it reads is taken after these removals.
                    LogonInfo.TheSessionProxy.DeleteSession(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                    
                    LogonInfo.TheLicenseProxy.DeleteSiteSession(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);

                    DeleteLSessionExe();

                    UpdateSecurityLogTable(SessionEnum.EVENT_TYPE.LOGOFF.ToString());
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteWorkStationSession();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteWorkStationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteWorkStationSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteWorkStationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:DeleteWorkStationSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteWorkStationSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteWorkStationSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
        }
        
        /// <summary>
        /// Writes one SECURITYLOG row for USER_LOGON or LOGOFF; any other flag writes nothing.
        /// ACTIVESESSIONS is the service's licence count plus one on logon, so a reported 4 is
        /// stored as 5 on logon and as 4 on logoff. If the count cannot be fetched and no reconnect
        /// succeeds, 0 is used, or 1 on logon.
        /// </summary>
        public void UpdateSecurityLogTable(string strFlag)
        {
            string strSQL = null;
            int iTotalLicenseAllocated = 0;
            Database db = null;

            try
            {
                try { iTotalLicenseAllocated = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated(); }
                catch(FaultException<LWError> ex)
                {
                    // A reconnect allows one direct retry. An exception from that retry reaches
                    // the general catch below, and then no row is written.
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        iTotalLicenseAllocated = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                    }
                    else
                    {
                        LWError errorMsg = ex.Detail;

                        if (errorMsg != null)
                        {
                            LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                       (Error.SECURITY_LEVEL.DB).ToString(),
                                                                       (Error.LOG_TYPE.DB).ToString(),
                                                                       errorMsg.ApplicationName,
                                                                       errorMsg.AssemblyName,
                                                                       errorMsg.AssemblyVersion,
                                                                       errorMsg.ClassName,
                                                                               "Method:" + errorMsg.MethodName +
                                                                               ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch(FaultException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        iTotalLicenseAllocated = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                        (Error.LOG_TYPE.DB).ToString(),
                                        "LWSessionManagement",
                                        "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        iTotalLicenseAllocated = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                       (Error.LOG_TYPE.DB).ToString(),
                                       "LWSessionManagement",
                                       "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        iTotalLicenseAllocated = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                        (Error.LOG_TYPE.DB).ToString(),
                                        "LWSessionManagement",
                                        "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }
                
                db = LogonInfo.CreateDatabase();
                

                // Event dates use local time, formatted by QueryDateTime for the configured
                // database type.
                if (strFlag.Equals(SessionEnum.EVENT_TYPE.USER_LOGON.ToString()))
                {
                    iTotalLicenseAllocated = iTotalLicenseAllocated + 1;
                    // Embedded text has its single quotes doubled so it stays inside its SQL
                    // literal, so ab'c is written as ab''c.
                    strSQL = "INSERT INTO SECURITYLOG (EVENT_TYPE,EVENT_DATE,MACHINE_ID,PROGRAM_ID,USERID,DETAIL1,DETAIL2,ACTIVESESSIONS) values ('" + SessionEnum.EVENT_TYPE.USER_LOGON.ToString() + "'," + LWAuthenticateUtility.QueryDateTime(System.DateTime.Now, LogonInfo.DatabaseType) + ",'" + this.WorkStationName.Replace("'", "''") + "','" + SessionEnum.PROGRAM_ID + "','" + LogonInfo.UserName.Replace("'", "''") + "','Starting Session','" + SessionEnum.DETAIL2.PROMPT_PW_USERID.ToString() + "'," + iTotalLicenseAllocated.ToString() + ")";
                    db.ExecuteScalar(System.Data.CommandType.Text, strSQL);
                    // Read after the insert, so the MAX over the user's rows includes the row just
                    // written.
                    LogonInfo.HSec = GetHSecValue(LogonInfo.UserName);
                }
                else if (strFlag.Equals(SessionEnum.EVENT_TYPE.LOGOFF.ToString()))
                {   strSQL = "INSERT INTO SECURITYLOG (EVENT_TYPE,EVENT_DATE,MACHINE_ID,PROGRAM_ID,USERID,DETAIL1,DETAIL2,ACTIVESESSIONS) values ('" + SessionEnum.EVENT_TYPE.LOGOFF.ToString() + "'," + LWAuthenticateUtility.QueryDateTime(System.DateTime.Now, LogonInfo.DatabaseType) + ",'" + this.WorkStationName.Replace("'", "''") + "','" + SessionEnum.PROGRAM_ID + "','" + LogonInfo.UserName.Replace("'", "''") + "','Ending Session',' '," + iTotalLicenseAllocated.ToString() + ")";
                    db.ExecuteScalar(System.Data.CommandType.Text, strSQL);
                }
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString() + " UpdateSecurityLog",
                                                                    (Error.LOG_TYPE.APP).ToString());

            }
            finally
            {
                db = null;
            }
        }

        /// <summary>
        /// Highest HSECLOG value among the user's SECURITYLOG rows. It returns 0 when the user has
        /// no rows or the query fails.
        /// </summary>
        private int GetHSecValue(string userName)
        {
            string strSQL = null;
            int iHSec = 0;
            

            try
            {
                Database db = LogonInfo.CreateDatabase();
                strSQL = "SELECT MAX(HSECLOG) FROM SECURITYLOG WHERE USERID='" + userName.Replace("'", "''") + "'";
                object objHSec = db.ExecuteScalar(System.Data.CommandType.Text, strSQL);

                // MAX over no rows gives a NULL that arrives as DBNull.Value, and a missing result
                // gives null; both leave 0.
                if (objHSec != DBNull.Value && objHSec != null)
                {
                    iHSec = Convert.ToInt32(objHSec);
                }

            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.APP).ToString());

            }

            return iHSec;
        }
              
        /// <summary>
        /// Closes each LSession6 instance in the caller's Windows session that has not exited,
        /// leaving instances in other sessions running. CloseMainWindow only asks the process to
        /// close through its main window and returns; Close then releases this Process object, not
        /// the process.
        /// </summary>
        public static void DeleteLSessionExe()
        {
            try
            {
                uint processId = (uint)(Process.GetCurrentProcess().Id);
                uint currentSession = 0;
                ProcessIdToSessionId(processId, out currentSession);


                Process[] ObjInstanceRunning;
                ObjInstanceRunning = Process.GetProcessesByName("LSession6");

                // GetUpperBound(0) is -1 for an empty array, so nothing runs when no instance is
                // found.
                for (int i = 0; i <= ObjInstanceRunning.GetUpperBound(0); i++)
                {
                    if ((ObjInstanceRunning[i].SessionId == currentSession) && ObjInstanceRunning[i].HasExited == false)
                    {
                        ObjInstanceRunning[i].CloseMainWindow();
                        ObjInstanceRunning[i].Close();
                    }
                }
              
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString() + " DeleteLSessionExe",
                                                                    (Error.LOG_TYPE.APP).ToString());
            }
        }
        
        /// <summary>
        /// Removes the program's record by workstation and name alone, so unlike the public
        /// overload it also clears records of ended or earlier runs. It then calls
        /// DeleteWorkStationSession.
        /// </summary>
        private void DeleteSession(string AppName, bool IsDangling)
        {
            try
            {
                Process objCurrentProcess = Process.GetCurrentProcess();
            
                // One direct retry after a reconnect. An exception from that retry skips
                // DeleteWorkStationSession and is logged to file by the outer catch.
                try { LogonInfo.TheSessionProxy.DeleteApplicationSession(this.WorkStationName, AppName, LogonInfo.DatabaseName); }
                catch (FaultException<LWError> ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        LogonInfo.TheSessionProxy.DeleteApplicationSession(this.WorkStationName, AppName, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        LWError errorMsg = ex.Detail;

                        if (errorMsg != null)
                        {
                            LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                       (Error.SECURITY_LEVEL.DB).ToString(),
                                                                       (Error.LOG_TYPE.DB).ToString(),
                                                                       errorMsg.ApplicationName,
                                                                       errorMsg.AssemblyName,
                                                                       errorMsg.AssemblyVersion,
                                                                       errorMsg.ClassName,
                                                                               "Method:" + errorMsg.MethodName +
                                                                               ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        LogonInfo.TheSessionProxy.DeleteApplicationSession(this.WorkStationName, AppName, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                        (Error.LOG_TYPE.DB).ToString(),
                                        "LWSessionManagement",
                                        "Method:DeleteSession, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        LogonInfo.TheSessionProxy.DeleteApplicationSession(this.WorkStationName, AppName, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                       (Error.LOG_TYPE.DB).ToString(),
                                       "LWSessionManagement",
                                       "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException ex)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                    {
                        LogonInfo.TheSessionProxy.DeleteApplicationSession(this.WorkStationName, AppName, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                        (Error.LOG_TYPE.DB).ToString(),
                                        "LWSessionManagement",
                                        "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }

                // Runs even when the delete above failed and was logged. DeleteWorkStationSession
                // removes nothing while the service still reports a program record.
                DeleteWorkStationSession();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString() + " DeleteSession",
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }
        
        /// <summary>
        /// Ends the whole workstation session at once. It kills the other registered programs
        /// running in this Windows session, then removes the workstation record and its site
        /// licence entry, with no per-program check and no LOGOFF row.
        /// </summary>
        private void DeleteSession()
        {
            try
            {
                dsConn = LogonInfo.TheSessionProxy.GetSessionProcessDataset(this.WorkStationName, LogonInfo.DatabaseName);

                if (dsConn.Tables[0].Rows.Count > 0)
                {
                    Process objCurrentProcess = Process.GetCurrentProcess();
                    string CurrentAppName = objCurrentProcess.ProcessName;
                    long CurrentAppProcessId = objCurrentProcess.SessionId;

                    for (int i = 0; i < dsConn.Tables[0].Rows.Count; i++)
                    {
                        // Column 1 serves both as the name compared with this process's name and
                        // as the process name looked up. Rows naming this process are skipped, so
                        // it does not kill itself.
                        string AppName = dsConn.Tables[0].Rows[i].ItemArray[1].ToString();
                        if (string.Compare(CurrentAppName, AppName) != 0)//kill other application which is in the same session
                        {
                            Process[] ObjInstanceRunning = Process.GetProcessesByName(AppName);
                            // Only the first process returned for a name is tested, and only when
                            // its SessionId equals CurrentAppProcessId, which holds
                            // objCurrentProcess.SessionId.
                            if (ObjInstanceRunning.Length > 0 && ObjInstanceRunning[0].SessionId == CurrentAppProcessId)
                            {
                                // Kill ends the process at once, without the close request that
                                // DeleteLSessionExe uses.
                                ObjInstanceRunning[0].Kill();
                            }
                        }
                    }
                }

                // Runs even when no row came back, so the session records are removed either way.
                LogonInfo.TheSessionProxy.DeleteSession(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());

                LogonInfo.TheLicenseProxy.DeleteSiteSession(this.WorkStationName, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
            }
            catch (FaultException<LWError> ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession();
                }
                else
                {
                    LWError errorMsg = ex.Detail;

                    if (errorMsg != null)
                    {
                        LWErrorHandler.LogErrorToDB(errorMsg.ErrorMessage,
                                                                   (Error.SECURITY_LEVEL.DB).ToString(),
                                                                   (Error.LOG_TYPE.DB).ToString(),
                                                                   errorMsg.ApplicationName,
                                                                   errorMsg.AssemblyName,
                                                                   errorMsg.AssemblyVersion,
                                                                   errorMsg.ClassName,
                                                                           "Method:" + errorMsg.MethodName +
                                                                           ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteSession, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                   (Error.LOG_TYPE.DB).ToString(),
                                   "LWSessionManagement",
                                   "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    this.DeleteSession();
                }
                else
                {
                    LogError(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                    (Error.LOG_TYPE.DB).ToString(),
                                    "LWSessionManagement",
                                    "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());
            }
        }
               
        /// <summary>
        /// Writes straight to the SESSIONS table instead of going through the service. If any row
        /// has this WorkStationID, its ActivityNotifyDateTime is set to the local current time and
        /// true is returned. No row, or any failure, gives false. The ID has its quotes doubled for
        /// the literal.
        /// </summary>
        public static bool NotifySession()
        {
            Database db = null;

            try
            {
                db = LogonInfo.CreateDatabase();

                // COUNT(*) always returns one row, so ExecuteScalar yields a number, and the
                // update runs only when at least one record matches.
                string strSQL = "SELECT COUNT(*) FROM SESSIONS  WHERE WorkstationID='" + LWSessionManagement.WorkStationID.Replace("'", "''") + "'";
                int retValue = Convert.ToInt32(db.ExecuteScalar(System.Data.CommandType.Text, strSQL).ToString());
                if (retValue > 0)
                {
                    strSQL = "UPDATE SESSIONS  SET ActivityNotifyDateTime=" + LWAuthenticateUtility.QueryDateTime(System.DateTime.Now, LogonInfo.DatabaseType) + " WHERE WorkstationID='" + LWSessionManagement.WorkStationID.Replace("'", "''") + "'";

                    db.ExecuteScalar(System.Data.CommandType.Text, strSQL);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                    (Error.LOG_TYPE.DB).ToString());

                return false;
            }
        }

        /// <summary>
        /// Same check and update through OleDb on the given connection string. The finally block
        /// closes the connection on every return, including the returns from try and catch.
        /// </summary>
        public static bool NotifySession(string ConnectionString)
        {
            // Created before the try, so a malformed connection string throws to the caller
            // instead of returning false.
            OleDbConnection conn = new OleDbConnection(ConnectionString);

            try
            {
                // OleDb binds '?' placeholders by position, so the parameter name is only a label.
                // The time is still inserted as a literal from QueryDateTime.
                string strSQL = "SELECT COUNT(*) FROM SESSIONS  WHERE WorkstationID=?";

                conn.Open();
                OleDbCommand cmdSession = new OleDbCommand(strSQL, conn);
                cmdSession.CommandType = System.Data.CommandType.Text;
                cmdSession.Parameters.AddWithValue("WorkstationID", LWSessionManagement.WorkStationID);

                int retValue = Convert.ToInt32(cmdSession.ExecuteScalar().ToString());
                if (retValue > 0)
                {
                    strSQL = "UPDATE SESSIONS  SET ActivityNotifyDateTime=" + LWAuthenticateUtility.QueryDateTime(System.DateTime.Now, LogonInfo.DatabaseType) + " WHERE WorkstationID=?";

                    OleDbCommand cmd = new OleDbCommand(strSQL, conn);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("WorkstationID", LWSessionManagement.WorkStationID);
                    cmd.ExecuteScalar();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, (Error.SECURITY_LEVEL.DB).ToString(),
                                                                        (Error.LOG_TYPE.DB).ToString());

                return false;
            }
            finally
            {
                conn.Close();
            }
        }
        
        private string GetSite(int userNumber)
        {
            string strSit = string.Empty;

            Database db = LogonInfo.CreateDatabase();

            return strSit;
        }

        /// <summary>
        /// Converts a local time such as Process.StartTime to UTC through the local time zone, so
        /// 14:00 local at UTC+2 gives 12:00. A time inside a daylight-saving gap is invalid in that
        /// zone, and ConvertTimeToUtc throws ArgumentException, which the bare rethrow hands to the
        /// caller.
        /// </summary>
        private DateTime ConvertLocalDateTimeToUTC(DateTime localDateTime)
        {
            try
            {
                DateTime.SpecifyKind(localDateTime, DateTimeKind.Local);
                return TimeZoneInfo.ConvertTimeToUtc(localDateTime, TimeZoneInfo.Local);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends ex.Message to the database log with LOG_TYPE MEM, the product name,
        /// 'LWSessionManagement' as assembly name and this assembly's version. className and
        /// methodName go in as given; callers put method, service and exception type into
        /// methodName. If building or sending that entry fails, the new exception is logged through
        /// the other LogErrorToDB overload.
        /// </summary>
        private static void LogError(Exception ex, string security_Level, string log_Type, string className, string methodName)
        {
            string AssemblyVersion = "";
            int versionHead = 0;
            int versionTail = 0;

            try
            {
                AssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().FullName;

                // Cuts the version out of the assembly's full name. From 'Name, Version=a.b.c.d,
                // Culture=neutral, ...' it first keeps everything after 'Version=', then
                // everything before the next comma, giving 'a.b.c.d'.
                versionHead = AssemblyVersion.IndexOf("Version");
                AssemblyVersion = AssemblyVersion.Substring(versionHead + "Version=".Length, AssemblyVersion.Length - versionHead - "Version=".Length);

                versionTail = AssemblyVersion.IndexOf(",");
                AssemblyVersion = AssemblyVersion.Substring(0, versionTail);
                
                LWErrorHandler.LogErrorToDB(ex.Message,
                                                           (Error.SECURITY_LEVEL.DB).ToString(),
                                                           (Error.LOG_TYPE.MEM).ToString(),
                                                           Application.ProductName,
                                                           "LWSessionManagement",
                                                           AssemblyVersion,
                                                           className,
                                                           methodName);
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp,
                                                           (Error.SECURITY_LEVEL.DB).ToString(),
                                                           (Error.LOG_TYPE.MEM).ToString());
            }

        }
                
    }//LWSessionManagement
}//LWPlatform
