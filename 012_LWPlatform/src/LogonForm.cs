/*
 * Signs a user in from the arguments the caller passes, without waiting for input on the form.
 * Each of the three constructors shown follows the same sequence. It loads app settings, checks
 * the control file and its license data, and initializes shared objects. It then attaches global
 * mouse and keyboard hooks and the timer, gets a database connection string from the session
 * service, checks the user's license and authenticates. Results go into the static LogonInfo: on
 * failure its identity and database fields are cleared, and on success the UI language is applied.
 * Session-service calls are retried once when ReConnectedSessionServiceIfFaulted reports a
 * reconnect; otherwise the error is logged and the constructor carries on. A failed gate returns
 * early, leaving the form built but with no logon done, and an outer catch writes anything
 * unexpected to a file.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Linq;
using System.Collections.Generic;

using PRILETOR.LWActivityMonitor;
using PRILETOR.LWServiceDataContracts;
using PRILETOR.LWALSContract;
using System.Diagnostics.Eventing.Reader;
using System.ServiceModel;

namespace LWPlatform
{
    public partial class LogonForm : Form
    {
        #region Public variable

        private LWSessionManagement Session;
        /// <summary>
        /// This is a WinForms timer, so its Tick handlers run on the UI thread that owns this form,
        /// not on a pool thread.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        private int activityIdleTime;
        /// <summary>
        /// None of the service proxies is assigned in the constructors shown, yet theSessionProxy
        /// is called in each of them. It therefore has to hold a live proxy by the time the
        /// connection-string step runs; if it is null, that step fails with an exception that only
        /// the general catch handles.
        /// </summary>
        private ILWAuthentication theAuthenticationProxy;
        private ILWSession theSessionProxy;
        private ILWLicense theLicenseProxy;
        private LWUser theLWUser;
        /// <summary>
        /// This is the reconnect helper. Every catch around a session call hands it theSessionProxy
        /// and repeats the call only when it returns true.
        /// </summary>
        private ConnectPlatformService theConnectPlatformService;
        private LWRegistry theLWRegistry;
        private LWWorkstationException theLWWorkstationException;
        private List<LWUserException> theLWUserExceptionList;
        private ReAuthenticationForm theReAuthenticationForm;
        /// <summary>
        /// The control fields below are created in the usual WinForms way by InitializeComponent.
        /// That is why InitializeComponent is the first call in every constructor.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox LogoPictureBox;
        private System.Windows.Forms.GroupBox UserGroupBox;
        private System.Windows.Forms.TextBox UserTextBox;
        private System.Windows.Forms.Label UserLabel;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.GroupBox LanguageGroupBox;
        private System.Windows.Forms.ListBox LanguageListBox;
        private System.Windows.Forms.GroupBox DatabaseGroupBox;
        private System.Windows.Forms.ListBox DataBaseListBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button btnCancelButton;
        private System.Windows.Forms.Button btnLoginButton;
        /// <summary>
        /// The delegate type SystemTimeOutForClient fixes the handler signature. Raise this event
        /// through a null check, since nothing guarantees that a subscriber is attached.
        /// </summary>
        public event SystemTimeOutForClient RaiseSystemTimeOutForClient;

        /// <summary>
        /// These static properties share one value across every LogonForm instance and any other
        /// code that reads them. A value set while one form is being built is therefore seen by all
        /// later forms.
        /// </summary>
        public static int ShutDownTime { get => nShutDownTime; set => nShutDownTime = value; }
        public static int LockTime { get => nLockTime; set => nLockTime = value; }
        public static int ActivityTimeOut { get => nActivityLockTime; set => nActivityLockTime = value; }
        public static bool SingleSignOn { get => bSingleSignOn; set => bSingleSignOn = value; }
        public static bool HideLanguageListBox { get => bHideLanguageListBox; set => bHideLanguageListBox = value; }
        public static bool HideDatabaseListBox { get => bHideDatabaseListBox; set => bHideDatabaseListBox = value; }
        /// <summary>
        /// Unlike the static settings above, this flag belongs to each instance and starts as true
        /// from its field initializer.
        /// </summary>
        public bool ActivityNotifyAndShutdownEnable { get => activityNotifyShutdownEnable; set => activityNotifyShutdownEnable = value; }


        #endregion

        #region Private variable

        /// <summary>
        /// This DataSet is created empty along with the form; nothing in the constructors shown
        /// fills it.
        /// </summary>
        private System.Data.DataSet dsDBInfo = new System.Data.DataSet();
        /// <summary>
        /// The credential and database strings start as empty strings rather than null, so length
        /// or equality checks on them are safe until something assigns null.
        /// </summary>
        private string UserInitials = "";
        private string UserPassword = "";
        private string DatabaseName = "";
        private string WorkStationName = string.Empty;
        /// <summary>
        /// Both timestamps are taken when the form object is created, not when it is shown or when
        /// logon finishes. Any elapsed time measured from them includes the whole constructor run,
        /// service calls included.
        /// </summary>
        private System.DateTime mLastUpdateTime = System.DateTime.Now;
        private System.DateTime serviceCallTime = System.DateTime.Now; 

        private bool activityNotifyShutdownEnable = true;
        private string strSQL = string.Empty;
        private string strSec_Resume_Proc_Value = string.Empty;

        // Listing the mode of Platform to launch
        List<SessionType> lstMode = new List<SessionType>();

        // Option Code calling from the Control File
        string strOptionCode = string.Empty;
        /// <summary>
        /// Each constructor has a parameter also named lstMode, a List&lt;string&gt;. Inside the
        /// constructor body it hides the List&lt;SessionType&gt; field declared above, so
        /// SetModes(lstMode) there receives the caller's strings, not this field.
        /// </summary>
        Dictionary<string, string> modeDictionary = new Dictionary<string, string>();
        #endregion

        #region Native methods

        /// <summary>
        /// SetLastError lets the caller read the Win32 error code through Marshal.GetLastWin32Error
        /// when the call returns false. The out value is the Remote Desktop session that the given
        /// process id runs in.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        /// <summary>
        /// This returns the native OS thread id, which differs from Thread.ManagedThreadId. It is
        /// the value handed to HookManager.SubscribeToEvents in each constructor.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        /// <summary>
        /// This fills the struct with the tick count of the last user input. The struct's size
        /// field must be set before the call, or the call returns false and the struct is left
        /// unchanged.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        #endregion

        #region Constructors

        /// <summary>
        /// Authentication Manual
        /// </summary>
        /// <param name="LogonPassword"></param>
        /// <param name="LogonDatabaseName"></param>
        /// <param name="LogonLangID"></param>
        /// <param name="optionCode"></param>
        /// <param name="lstMode"></param>
        [Obsolete("This constructor is obsolete from version 6.4")]
        public LogonForm(string LogonPassword, string LogonDatabaseName, int LogonLangID,
            string optionCode, List<string> lstMode
            )
        {
            // This is the password-only variant, marked Obsolete so callers get a compiler
            // warning. The user name is derived from the password itself. Unlike the other two
            // constructors, it fetches the connection string before any user or license check.
            string sLoginUserName = string.Empty;
            try
            {
                // InitializeComponent runs first so the designer controls exist before any later
                // step, or any hook handler attached below, can reach them.
                InitializeComponent();

                Application.EnableVisualStyles();
                // WorkStationName comes from a static member of LWSessionManagement, not from the
                // Session field. It is the key later sent with UpdateLastActivityTime.
                WorkStationName = LWSessionManagement.WorkStationID;
                theLWUser = new LWUser();

                strOptionCode = optionCode;

                // Setting the mode
                SetModes(lstMode);

                // Variable to keep track of form to which app is launched
                LogonInfo.IsLogonForm = false;

                // App settings from AppSpec.xml
                ReadAppSpec();

                // Check the existance of lvcont.ini file
                if (!CheckControlFileExist())
                    return;

    

                // This checks the license data at AppSpec.ControlFilePath, which is only
                // meaningful after ReadAppSpec and the file-existence check above. A false result
                // ends the constructor before the path is stored in LogonInfo.
                if (!LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true))
                    return;

                // Save Control File Path to LogonInfo
                LogonInfo.StrControlFilePath = AppSpec.ControlFilePath;


                // A false return stops here, before hooks or the timer are attached, so a form
                // built along this path tracks no activity.
                if (!InitializeSingletonObject())
                    return;

                // Hook manager subscribing mouse movement and keyboard entry
                HookManager.SubscribeToEvents(GetCurrentThreadId());
                // The handlers are added with +=. Constructing another LogonForm therefore adds
                // another pair, and HookManager keeps a reference to this form through them.
                HookManager.MouseClickExt += new EventHandler<MouseEventExtArgs>(HookManager_MouseClickExt);
                HookManager.KeyPress += new KeyPressEventHandler(HookManager_KeyPress);

                // UpDate and Activate timer only if singleSignOn or Idle form enabled
                InitializeTimer();

                // Get connection string from LWSession
                try
                {
                    // The catch clauses run from most to least specific. FaultException<LWError>
                    // derives from FaultException, and FaultException and
                    // CommunicationObjectFaultedException both derive from CommunicationException.
                    // Putting a base type earlier would make the later clauses unreachable, and
                    // the compiler rejects that order.
                    LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                }
                catch (FaultException<LWError> ex)
                {
                    // The call is retried exactly once after a reported reconnect. An exception
                    // from the retry is not caught by the sibling clauses below. It goes to the
                    // outer catch, which logs it to file and skips every remaining step.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        // If Detail is null, nothing is logged at all, and
                        // LogonInfo.ConnectionString keeps whatever value it held before.
                        LWError theLWError = ex.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                theLWError.AssemblyName, theLWError.AssemblyVersion,
                                theLWError.ClassName, "Method:" + theLWError.MethodName +
                                @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                );
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                            );
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                            );
                    }
                }
                catch (CommunicationException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                            );
                    }
                }
                catch (Exception ex)
                {
                    // A non-WCF error is logged to the database, and the constructor still
                    // continues to the user lookup with whatever connection string LogonInfo
                    // holds.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                // Get corresponding UserName from the given password
                sLoginUserName = GetUserFromPassword(LogonPassword);
                // A null or empty name means no user was found for the password. The failure is
                // logged to file under this form's Name and the constructor ends; it does not
                // change LogonInfo.IsUserValidated.
                if (string.IsNullOrEmpty(sLoginUserName))
                {
                    LWErrorHandler.LogErrorToFile("Error while authenticating user!", Error.SECURITY_LEVEL.LOW.ToString(),
    Error.LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName,
    System.Reflection.Assembly.GetExecutingAssembly().FullName, Name, "LogonForm");

                    return;
                }

                // Verify the license for the given database and user
                if (!CheckLicense(sLoginUserName, LogonDatabaseName))
                    return;

                // Validate user
                AthenticateWithoutLogonform(sLoginUserName, LogonPassword, LogonDatabaseName, LogonLangID);

                // AthenticateWithoutLogonform reports its outcome only through
                // LogonInfo.IsUserValidated, which is read here. On failure, the string fields are
                // set to empty and DatabaseName and DatabaseType to null, so nothing from the
                // attempt remains in LogonInfo.
                if (!LogonInfo.IsUserValidated)
                {
                    LogonInfo.UserInitials = "";
                    LogonInfo.UserName = "";
                    LogonInfo.DatabaseName = null;
                    LogonInfo.DatabaseType = null;
                    LogonInfo.LDAPUserID = string.Empty;
                }

                else
                {
                    // Localization uses LogonInfo.SelectedLanguageID, not the LogonLangID argument
                    // directly.
                    Localize.LocalizeConn(LogonInfo.SelectedLanguageID);

                    // Update last activity time to VALVOFENLogonInfo
                    try
                    {
                        // In this constructor, the activity time is sent only after a successful
                        // authentication. The other two constructors send it whether or not the
                        // user was validated.
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    catch (FaultException<LWError> ex)
                    {
                        // This is the same single retry used for the connection string. A second
                        // failure escapes to the outer catch.
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                        }
                        else
                        {
                            // As in the connection-string step, a fault without Detail passes
                            // without any log entry.
                            LWError theLWError = ex.Detail;
                            if (theLWError != null)
                            {
                                LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                    Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                    theLWError.AssemblyName, theLWError.AssemblyVersion,
                                    theLWError.ClassName, "Method:" + theLWError.MethodName +
                                    @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                    );
                            }
                        }
                    }
                    catch (FaultException ex)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                        }
                        else
                        {
                            Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                                "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                                );
                        }
                    }
                    catch (CommunicationObjectFaultedException ex)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                        }
                        else
                        {
                            Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                                "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                                );
                        }
                    }
                    catch (CommunicationException ex)
                    {
                        if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                        }
                        else
                        {
                            Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                                "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                                );
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unexpected error here is logged to the database only; the user stays
                        // validated in LogonInfo.
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // This outermost catch receives exceptions from every step above, including failed
                // retries raised inside the inner catch clauses. It logs them to file with the
                // ERROR_FILE type, and the caller still receives a constructed form.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR_FILE.ToString());
            }
        }

        /// <summary>
        /// Authentication Manual
        /// </summary>
        /// <param name="LogonUserName"></param>
        /// <param name="LogonPassword"></param>
        /// <param name="LogonDatabaseName"></param>
        /// <param name="optionCode"></param>
        /// <param name="lstMode"></param>
        public LogonForm(string LogonUserName, string LogonPassword, string LogonDatabaseName,
            string optionCode, List<string> lstMode
            )
        {
            // This variant takes an explicit user name but no language. The language comes from
            // the last selection. The connection string is fetched twice: first as a gate before
            // the license check, then again with reconnect handling after it.
            try
            {
                InitializeComponent();

                Application.EnableVisualStyles();
                // As in the other constructors, the workstation id and a new LWUser are set up
                // before any setting or license step runs.
                WorkStationName = LWSessionManagement.WorkStationID;
                theLWUser = new LWUser();

                // Value passed in Main function or calling exe
                strOptionCode = optionCode;

                // Setting the mode
                SetModes(lstMode);

                // Variable to keep track of form to which app is launched
                LogonInfo.IsLogonForm = false;

                // App settings from AppSpec.xml
                // Get properties like SingleSignOn, SessionIdleTimeout
                // Store in varaibles
                ReadAppSpec();

                // Check the existance of lvcont.ini file
                if (!CheckControlFileExist())
                    return;

                // This is the same control-file license gate as in the other constructors. It runs
                // only after the control file has been confirmed to exist.
                if (!LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true))
                    return;

                // Save Control File Path to LogonInfo
                LogonInfo.StrControlFilePath = AppSpec.ControlFilePath;

                // SingletonObject.dll
                if (!InitializeSingletonObject())
                    return;

                // Hook manager subscribing mouse movement and keyboard entry
                HookManager.SubscribeToEvents(GetCurrentThreadId());
                // These are attached before InitializeTimer, in the same order as the other
                // constructors, so input is already being watched when the timer starts.
                HookManager.MouseClickExt += new EventHandler<MouseEventExtArgs>(HookManager_MouseClickExt);
                HookManager.KeyPress += new KeyPressEventHandler(HookManager_KeyPress);

                // UpDate and Activate timer only if singleSignOn or Idle form enabled
                InitializeTimer();

                // Failures in this block are logged to file only and do not stop the constructor.
                try
                {
                    // Trim throws NullReferenceException on a null name; the catch below then
                    // skips the language step, so SelectedLanguageID keeps its earlier value. The
                    // trimmed name is stored in LogonInfo, but the service calls below receive the
                    // untrimmed LogonDatabaseName. For example, "DB1 " is stored as "DB1" while
                    // "DB1 " is sent to the service.
                    LogonInfo.DatabaseName = LogonDatabaseName.Trim();

                    // LanguageID assigned to LastSelectedLanguageID
                    GetLastSelectedLanguage();

                    // Set LanguageID as 0 (English) if LastSelectedLanguageID= -1
                    if (LogonInfo.SelectedLanguageID == -1)
                        LogonInfo.SelectedLanguageID = 0;
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                // Proxy call
                // Get DB connection string from LWSession
                // Pass LogonDatabaseName as argument
                // Assigned value to LogonInfo.ConnectionString
                try
                {
                    // The return inside this try leaves the whole constructor. A null or empty
                    // result stops everything before the license check and authentication. An
                    // exception, by contrast, is logged and the constructor continues.
                    LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    if (string.IsNullOrEmpty(LogonInfo.ConnectionString))
                        return;
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                // Assigning LogonID to UserName whose name is misleading
                // LogonForm is eqauled to LoginID while the function call is from outside the app.
                string sLoginUserName = LogonUserName;
                // The authentication type is looked up only while strAuthenticationType is still
                // empty, so a value already set is reused. The later comparison with "AD" is
                // ordinal and case-sensitive: "ad" keeps the user name unchanged.
                if (string.IsNullOrEmpty(strAuthenticationType))
                    // Get Authentication type set for the workstation from the setting table.
                    // Authentication type can be USERTABLE or AD
                    strAuthenticationType = GetAuthenticationType();

                // if authenticationType = AD, get the users initial from LDAPID
                if (strAuthenticationType == "AD")
                    sLoginUserName = GetUserInitialFromLDAPUserID(LogonUserName);

                // Verify the license for the given database and user
                if (!CheckLicense(sLoginUserName, LogonDatabaseName))
                    return;

                // Proxy call function returning ConnectionString
                try
                {
                    // Get DB connection string from LWSession
                    LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                }
                catch (FaultException<LWError> ex)
                {
                    // This is the second fetch of the connection string, this time with
                    // reconnect-and-retry handling. A successful result overwrites the value
                    // stored by the first fetch.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        // A fault without Detail is passed over silently, and the value from the
                        // first fetch stays in LogonInfo.
                        LWError theLWError = ex.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                theLWError.AssemblyName, theLWError.AssemblyVersion,
                                theLWError.ClassName, "Method:" + theLWError.MethodName +
                                @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                );
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                            );
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                            );
                    }
                }
                catch (CommunicationException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                            );
                    }
                }
                catch (Exception ex)
                {
                    // Non-WCF errors are logged to the database, and authentication still runs.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }

                // Proxy call
                // Validate user
                AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonInfo.SelectedLanguageID);

                // Authentication received the original LogonUserName, while under AD the license
                // check used the initials derived from it. The two calls can therefore see
                // different identifiers for the same person.
                if (!LogonInfo.IsUserValidated)
                {
                    LogonInfo.UserInitials = "";
                    LogonInfo.UserName = "";
                    LogonInfo.DatabaseName = null;
                    LogonInfo.DatabaseType = null;
                    LogonInfo.LDAPUserID = string.Empty;
                }

                else
                {

                    // This runs only for a validated user; the failed branch above does no
                    // localization.
                    Localize.LocalizeConn(LogonInfo.SelectedLanguageID);
                }

                // Update LastActivityTime to VALVOFENLogonInfo
                try
                {
                    // This runs for validated and rejected users alike, even after the failed
                    // branch has reset LogonInfo.DatabaseName to null. It sends the constructor's
                    // own database name and WorkStationName, not LogonInfo fields.
                    theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                }
                catch (FaultException<LWError> ex)
                {
                    // This is the same single retry as elsewhere. If it fails, the exception
                    // reaches the outer catch and is logged to file.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        LWError theLWError = ex.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                theLWError.AssemblyName, theLWError.AssemblyVersion,
                                theLWError.ClassName, "Method:" + theLWError.MethodName +
                                @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                );
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                            );
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                            );
                    }
                }
                catch (CommunicationException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                            );
                    }
                }
                catch (Exception ex)
                {
                    // A non-WCF error is logged to the database and does not undo the result of
                    // authentication.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled above, including one from a retry, is written to file
                // with the ERROR_FILE type.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR_FILE.ToString());
            }
        }

        /// <summary>
        /// Authentication Manual
        /// </summary>
        /// <param name="LogonUserName"></param>
        /// <param name="LogonPassword"></param>
        /// <param name="LogonDatabaseName"></param>
        /// <param name="LogonLangID"></param>
        /// <param name="optionCode"></param>
        /// <param name="lstMode"></param>
        public LogonForm(string LogonUserName, string LogonPassword, string LogonDatabaseName, int LogonLangID,
            string optionCode, List<string> lstMode)
        {
            // This variant takes an explicit user name and language. It does no language lookup
            // and no connection-string gate before the license check; it fetches the connection
            // string once, with reconnect handling, after the check passes.
            try
            {
                InitializeComponent();

                Application.EnableVisualStyles();
                WorkStationName = LWSessionManagement.WorkStationID;
                // A new LWUser is created for each form instance, so nothing is carried over from
                // an earlier LogonForm.
                theLWUser = new LWUser();
               
                // Value passed in Main function or calling exe
                // Get value from calling exe
                strOptionCode = optionCode;

                // Setting the mode
                SetModes(lstMode);

                // Variable to keep track of form to which app is launched
                LogonInfo.IsLogonForm = false;

                // App settings from AppSpec.xml
                // Get properties like SingleSignOn, SessionIdleTimeout
                // Store in varaibles
                ReadAppSpec();
                
                // Check the existance of lvcont.ini file
                if (!CheckControlFileExist())
                    return;

                // A false result from the license data at AppSpec.ControlFilePath ends the
                // constructor before LogonInfo.StrControlFilePath is stored.
                if (!LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true))
                    return;
            

                // Save Control File Path to LogonInfo
                LogonInfo.StrControlFilePath = AppSpec.ControlFilePath;

                // SingletonObject.dll
                if (!InitializeSingletonObject())
                    return;

                // Hook manager subscribing mouse movement and keyboard entry
                HookManager.SubscribeToEvents(GetCurrentThreadId());
                // As in the other variants, each instance adds its own pair of handlers.
                HookManager.MouseClickExt += new EventHandler<MouseEventExtArgs>(HookManager_MouseClickExt);
                HookManager.KeyPress += new KeyPressEventHandler(HookManager_KeyPress);

                // UpDate and Activate timer only if singleSignOn or Idle form enabled
                InitializeTimer();

                // Assigning LogonID to UserName whose name is misleading
                // LogonForm is eqauled to LoginID while the function call is from outside the app.
                string sLoginUserName = LogonUserName;
                // As above, an authentication type that is already set is reused. Only the exact
                // value "AD" switches to the LDAP-to-initials mapping for the license check; any
                // other value keeps the given name.
                if (string.IsNullOrEmpty(strAuthenticationType))
                    // Get Authentication type set for the workstation from the setting table.
                    // Authentication type can be USERTABLE or AD
                    strAuthenticationType = GetAuthenticationType();

                // if authenticationType = AD, get the users initial from LDAPID
                if (strAuthenticationType == "AD")
                    sLoginUserName = GetUserInitialFromLDAPUserID(LogonUserName);

                // Verify the license for the given database and user
                if (!CheckLicense(sLoginUserName, LogonDatabaseName))
                    return;

                // Proxy call function returning ConnectionString
                try
                {
                    // Get DB connection string from LWSession
                    LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                }
                catch (FaultException<LWError> ex)
                {
                    // A successful reconnect triggers one retry. Any error from that retry escapes
                    // to the outer catch and skips authentication.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        // With a null Detail nothing is logged, and the connection string keeps
                        // its previous value.
                        LWError theLWError = ex.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                theLWError.AssemblyName, theLWError.AssemblyVersion,
                                theLWError.ClassName, "Method:" + theLWError.MethodName +
                                @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                );
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                            );
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                            );
                    }
                }
                catch (CommunicationException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                            );
                    }
                }
                catch (Exception ex)
                {
                    // Non-WCF errors are logged to the database, and the constructor moves on to
                    // authentication regardless.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }
                
                // Proxy call
                // Validate user
                AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);

                // LogonLangID reached AthenticateWithoutLogonform unchanged; unlike the
                // language-less variant, no -1 substitution applies here. Only the validation flag
                // decides which branch runs.
                if (!LogonInfo.IsUserValidated)
                {
                    LogonInfo.UserInitials = "";
                    LogonInfo.UserName = "";
                    LogonInfo.DatabaseName = null;
                    LogonInfo.DatabaseType = null;
                    LogonInfo.LDAPUserID = string.Empty;
                }

                else
                {
                    // Localization reads LogonInfo.SelectedLanguageID, which may differ from the
                    // LogonLangID argument if authentication changed it.
                    Localize.LocalizeConn(LogonInfo.SelectedLanguageID);
                }

                // Update LastActivityTime to VALVOFENLogonInfo
                try
                {
                    // This is called whether or not the user was validated, with the constructor's
                    // database name rather than the LogonInfo value that the failed branch may
                    // have cleared.
                    theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                }
                catch (FaultException<LWError> ex)
                {
                    // This is the same single retry as elsewhere; a second failure is handled by
                    // the outer catch.
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        // As in the other handlers, a null Detail means the failure goes
                        // unrecorded.
                        LWError theLWError = ex.Detail;
                        if (theLWError != null)
                        {
                            LWErrorHandler.LogErrorToDB(theLWError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(),
                                Error.LOG_TYPE.ERROR.ToString(), theLWError.ApplicationName,
                                theLWError.AssemblyName, theLWError.AssemblyVersion,
                                theLWError.ClassName, "Method:" + theLWError.MethodName +
                                @", ServiceName:Session, ExceptionType:FaultException<LWError>"
                                );
                        }
                    }
                }
                catch (FaultException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:FaultException"
                            );
                    }
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationObjectFaultedException"
                            );
                    }
                }
                catch (CommunicationException ex)
                {
                    if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    {
                        theSessionProxy.UpdateLastActivityTime(WorkStationName, LogonDatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString(), "LogonForm",
                            "Method:LogonForm(), ServiceName:Session, ExceptionType:CommunicationException"
                            );
                    }
                }
                catch (Exception ex)
                {
                    // A non-WCF error is logged to the database, and the validation outcome stays
                    // as it is.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR.ToString());
                }
            }
            catch (Exception ex)
            {
                // This catch collects everything the inner handlers let through, including failed
                // retries, and logs it to file. The form object is still handed back to the
                // caller.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.ERROR_FILE.ToString());
            }
        }

        #endregion
    }
}
