/*
 * Handles the logon dialog, which gathers user, password, database and language and signs the user
 * in. The click handler checks the license, validates the fields and calls AuthenticateUser. On
 * success, AuthenticateUser copies the user's data into the static LogonInfo and loads timeouts
 * from the SYSMGR table. The handler then registers the database and language with the
 * authentication service and creates the session object. SYSMGR and USERHEAD are read through
 * Enterprise Library Database objects built from LogonInfo, so LogonInfo.DatabaseName and the
 * connection string must be set first. On WCF communication errors the methods ask
 * theConnectPlatformService to reconnect the proxy, then call themselves again.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Diagnostics;
using System.Reflection;
using System.DirectoryServices;
using System.Linq;

using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using System.Security.Cryptography;
#region LWPlatform.LogonForm Class
namespace LWPlatform
{
    public partial class LogonForm : Form
    {
        /// <summary>
        /// Asks every process with the given name that runs in the caller's own Windows session to
        /// close its main window. CloseMainWindow only sends a close request, so a process may keep
        /// running. Close then releases this Process object's resources and does not end the
        /// process.
        /// </summary>
        public void DeleteProcess(string strProcessName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(strProcessName);
                uint currentSessionId;
                // The session id of the current process limits the loop to this user's session, so
                // same-named processes in other sessions on a shared machine are left alone.
                ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out currentSessionId);
                // GetUpperBound(0) is Length - 1, so an empty result array skips the loop
                // entirely.
                for (int p = 0; p <= processes.GetUpperBound(0); p++)
                {
                    if (processes[p].SessionId == currentSessionId && !processes[p].HasExited)
                    {
                        processes[p].CloseMainWindow();
                        processes[p].Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, for example access denied when reading HasExited, is logged under
                // the KillProcess tag and not rethrown.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " KillProcess: " + strProcessName, Error.LOG_TYPE.Crash.ToString());
            }
        }

        #region Set Timeouts from SYSMGR
        /// <summary>
        /// Reads three SYSMGR options, stored in minutes, and converts each to seconds, so a stored
        /// 15 becomes 900. Nothing happens unless LogonInfo.DatabaseName is set, which is why
        /// AuthenticateUser calls this only after SetLogonInfoPropertyValues. If an option row is
        /// missing, ExecuteScalar returns null and Convert.ToInt32 gives 0. A DBNull value throws
        /// instead, and the catch leaves the remaining options unread.
        /// </summary>
        private void SetTime()
        {
            Database db = null;
            string strSQL = "";
            string SysMgrOpt = "";
            try
            {
                if (!string.IsNullOrEmpty(LogonInfo.DatabaseName))
                {
                    db = LogonInfo.CreateDatabase();
                    if (db != null)
                    {
                        SysMgrOpt = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMSHUTDOWN'";
                        strSQL = SysMgrOpt;
                        ShutDownTime = Convert.ToInt32(db.ExecuteScalar(CommandType.Text, strSQL));           //To Get Timeout to Login the user Again(From Server or Terminal)  
                        //To get the Value in SECONDS
                        ShutDownTime = ShutDownTime * 60;
                        // Published on LogonInfo so that other code can read the shutdown interval
                        // without querying SYSMGR again.
                        LogonInfo.SystemShutDownTime = ShutDownTime;

                        SysMgrOpt = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMTIMEOUT'";
                        strSQL = SysMgrOpt;
                        LockTime = Convert.ToInt32(db.ExecuteScalar(CommandType.Text, strSQL)); //To Get Systime out of user from current database
                        //To get the Value in SECONDS
                        LockTime = LockTime * 60;
                        // The lock timeout is also mirrored onto LogonInfo, in seconds.
                        LogonInfo.SystemTimeOut = LockTime;

                        SysMgrOpt = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='ACTIVITYTIMEOUT'";
                        strSQL = SysMgrOpt;
                        // Unlike the two values above, ActivityTimeOut stays only in the form's
                        // field and is not copied to LogonInfo.
                        ActivityTimeOut = Convert.ToInt32(db.ExecuteScalar(CommandType.Text, strSQL));
                        ActivityTimeOut = ActivityTimeOut * 60;
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields assigned before the failing query keep their new values; the later ones
                // keep whatever they held before.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Returns the whole seconds since the last keyboard or mouse input, or 0 if the Win32 call
        /// fails or throws. For example, with TickCount at 125000 and the last input at 95000, the
        /// idle time is 30000 ms, which returns 30.
        /// </summary>
        private static int GetLastInputTime()
        {
            int idleTime = 0;
            try
            {
                LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
                // GetLastInputInfo requires cbSize to hold the structure's size before the call,
                // or the call fails.
                lastInputInfo.cbSize = Marshal.SizeOf(lastInputInfo);
                // This preset is overwritten when the call succeeds; when it fails, idleTime stays
                // 0 and the preset is never used.
                lastInputInfo.dwTime = Environment.TickCount;

                int currentSystemTime = Environment.TickCount;

                if (GetLastInputInfo(ref lastInputInfo))
                {
                    int lastInputTime = lastInputInfo.dwTime;
                    // Math.Abs keeps the difference non-negative if the sampled tick count is
                    // lower than the recorded input tick.
                    idleTime = Math.Abs(currentSystemTime - lastInputTime);
                }
                // Integer division truncates, so 1999 ms idle reports 1 second.
                return idleTime > 0 ? (idleTime / 1000) : idleTime;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " GetLastInput", Error.LOG_TYPE.Debug.ToString());
                return idleTime;
            }
        }

        /// <summary>
        /// Chooses a language id from the language list and reloads the form caption and every
        /// control caption through Localize.
        /// </summary>
        private void RefreshGUI()
        {
            try
            {
                if (LanguageListBox.Items.Count > 0)
                {
                    // While the list is still binding, SelectedValue can be the bound DataRowView
                    // rather than the value column. In that case, or when the list is empty,
                    // language id 1 is used.
                    if (LanguageListBox.SelectedValue.ToString() == "System.Data.DataRowView")
                    {
                        Localize.LocalizeConn(1);
                    }
                    else
                    {
                        Localize.LocalizeConn(int.Parse(LanguageListBox.SelectedValue.ToString()));
                    }
                }
                else
                {
                    Localize.LocalizeConn(1);
                }

                Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "User Login");
                btnLoginButton.Text = Localize.GetLocalText(3, "OK");
                btnCancelButton.Text = Localize.GetLocalText(2, "Cancel");
                UserLabel.Text = Localize.GetLocalText(3267, "User");
                PasswordLabel.Text = Localize.GetLocalText(3948, "Password");
                LanguageGroupBox.Text = Localize.GetLocalText(9463, "Select Language");
                UserGroupBox.Text = Localize.GetLocalText(21, "Login");
                DatabaseGroupBox.Text = Localize.GetLocalText(372, "Available Database");
            }
            catch (Exception ex)
            {
                // A failure here, such as int.Parse rejecting the selected value, is logged, and
                // captions already set keep their new text.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " RefreshGUI", Error.LOG_TYPE.Debug.ToString());
            }
        }

        #region LoginButton_Click

        /// <summary>
        /// Runs the whole sign-in for the OK button, and also for Enter in the password box. The
        /// order is: resolve the authentication type, check the license, validate the inputs,
        /// authenticate in a retry loop, then finish the session setup. The reconnect catches call
        /// this handler again from the start, so the license check and input validation run again
        /// too.
        /// </summary>
        private void LoginButton_Click(object sender, EventArgs e)
        {
            string initials = UserTextBox.Text.ToUpperInvariant().Trim();

            // The authentication type is looked up once and cached in the field; later clicks
            // reuse it.
            if (string.IsNullOrEmpty(strAuthenticationType))
            {
                strAuthenticationType = GetAuthenticationType();
            }

            if (strAuthenticationType == "AD")
            {
                // For "AD" the typed network id is replaced by the matching USERHEAD initials, or
                // kept as typed when no active match exists.
                initials = GetUserInitialFromLDAPUserID(UserTextBox.Text.ToUpperInvariant().Trim());
            }

            // The license check runs before the empty-field checks below, so it sees whatever the
            // boxes hold. A failed check ends the process: Application.Exit closes the forms and
            // Environment.Exit(0) terminates.
            if (!CheckLicense(initials, Convert.ToString(DataBaseListBox.SelectedItem)))
            {
                Application.Exit();
                Environment.Exit(0);
                return;
            }

            // Messages are gathered so that the user sees every missing entry in one warning
            // instead of one at a time.
            string logError = "";
            if (UserTextBox.Text.Trim().Length <= 0)
            {
                logError = Localize.GetLocalText(0, "Enter User Name") + "\n\r";
            }

            if (PasswordTextBox.Text.Trim().Length <= 0)
            {
                logError = logError + Localize.GetLocalText(0, "Enter Password") + "\n\r";
            }

            if (DataBaseListBox.SelectedItem == null)
            {
                logError = logError + Localize.GetLocalText(0, "Select Database") + "\n\r";
            }
            if (LanguageListBox.SelectedItem == null)
            {
                logError = logError + Localize.GetLocalText(9463, "Select Language") + "\n\r";
            }
            if (logError.Trim().Length > 0)
            {
                MessageBox.Show(logError, Localize.GetLocalText(0, "PRILETOR User Login"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                // Loops until authentication returns. Only an exception whose message says the
                // selected database is not defined in configuration is retried, up to 500 attempts
                // in all: the 500th such failure sets counter to 500 and stops. Any other
                // exception is logged and ends the loop at once.
                int counter = 0;
                for (; ; )
                {
                    try
                    {
                        LogonInfo.SelectedLanguage = LanguageListBox.SelectedItem.ToString();
                        LogonInfo.SelectedLanguageID = int.Parse(LanguageListBox.SelectedValue.ToString());

                        // The user object carries the initials as typed; the AD-mapped initials
                        // from above are used only for the license check.
                        this.theLWUser.UserInitials = this.UserTextBox.Text.ToUpperInvariant().Trim();
                        this.theLWUser.Password = this.PasswordTextBox.Text;
                        this.theLWUser.DatabaseName = Convert.ToString(DataBaseListBox.SelectedItem);
                        this.theLWUser.LanguageID = int.Parse(LanguageListBox.SelectedValue.ToString());

                        // A normal return breaks the loop whatever the result; the outcome is read
                        // afterwards from LogonInfo.IsUserValidated.
                        this.AuthenticateUser(ref theLWUser, strAuthenticationType);
                        break;
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "The requested database " + DataBaseListBox.SelectedItem.ToString() + " is not defined in configuration.")
                        {
                            counter = counter + 1;
                            if (counter < 500)
                            {
                                continue;
                            }
                        }
                        LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " LoginBuggonClick1", Error.LOG_TYPE.Debug.ToString());
                        break;
                    }
                }
                if (LogonInfo.IsUserValidated)
                {
                    // Setting DialogResult on a modal form closes it once this handler returns.
                    // The remaining steps still run first.
                    this.DialogResult = DialogResult.OK;
                    SetSelectedDatabaseAndLanguage();
                    AddSession();
                    string directory = AppDomain.CurrentDomain.BaseDirectory;
                    // Error entries written to a local file while no database was known are now
                    // copied into the database.
                    LWErrorHandler.WriteErrorFromFileToDB(directory);
                    Localize.LocalizeConn(LogonInfo.SelectedLanguageID);
                }
                else
                {
                    // The warning and password reset appear only when this form is the active
                    // logon form.
                    if (LogonInfo.IsLogonForm)
                    {
                        this.PasswordTextBox.Text = "";
                        this.PasswordTextBox.Focus();
                        MessageBox.Show(Localize.GetLocalText(0, "Invalid User Name or Password"), Localize.GetLocalText(371, "PRILETOR User Logon"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Cursor = Cursors.Default;
                    }
                }
            }
            catch (FaultException<LWError> efe)
            {
                // This catch must come before the plain FaultException,
                // CommunicationObjectFaultedException and CommunicationException catches.
                // FaultException<LWError> derives from FaultException, which derives from
                // CommunicationException, and C# rejects a catch placed after a more general one.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    this.LoginButton_Click(sender, e);
                }
                else
                {
                    // Detail holds the service-side error data, which is logged to the database
                    // with the service name attached.
                    LWError faultDetails = efe.Detail;
                    if (faultDetails != null)
                    {
                        LWErrorHandler.LogErrorToDB(faultDetails.ErrorMessage, Error.SECURITY_LEVEL.Level2.ToString() + "LoginBuggonClick2", Error.LOG_TYPE.Debug.ToString(), faultDetails.ApplicationName, faultDetails.AssemblyName, faultDetails.AssemblyVersion, faultDetails.ClassName, "Method:" + faultDetails.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                    }
                }

            }
            catch (FaultException fe)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    this.LoginButton_Click(sender, e);
                }
                else
                {
                    Authentication.LogError(fe, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:LoginButton_Click, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException comFe)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    this.LoginButton_Click(sender, e);
                }
                else
                {
                    Authentication.LogError(comFe, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:LoginButton_Click, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException comExcp)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    this.LoginButton_Click(sender, e);
                }
                else
                {
                    Authentication.LogError(comExcp, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:LoginButton_Click, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Any other error is logged to file and its message is shown to the user.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " LoginButtonClick3", Error.LOG_TYPE.Debug.ToString());
                MessageBox.Show(ex.Message, Localize.GetLocalText(0, "PRILETOR User Login"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }

        }
        #endregion

        #region AuthenticateUser
        /// <summary>
        /// Description:AuthenticateUser
        /// AuthenticateUser and sets the logoninfo object's properties.
        /// Validates the user for all settings and log errors for anomalies
        /// </summary>
        /// <param name="theLWUser">User to authenticate</param>
        /// <param name="strAuthenticationType">Authentication type</param>
        /// <returns>True if the user is validated</returns>
        private bool AuthenticateUser(ref LWUser theLWUser, string strAuthenticationType)
        {
            // Builds a UserValidation that carries this form's timeout and single sign-on flags
            // and runs the check. On success it fills LogonInfo, relocalizes and loads timeouts.
            // The returned value is true only on that path.
            try
            {
                // Callers read LogonInfo.IsUserValidated as the result of this attempt, so a value
                // left by an earlier session must not stand when this one fails.
                LogonInfo.IsUserValidated = false;
                UserValidation userValidation = new UserValidation()
                {
                    IsTimeOut = IsTimeOut,
                    SingleSignOn = SingleSignOn
                };

                bool validated = userValidation.AuthenticateUser(ref theLWUser, strAuthenticationType, 0);

                if (validated)
                {
                    // This call must come before SetTime, because SetTime reads
                    // LogonInfo.DatabaseName, which is assigned inside it.
                    SetLogonInfoPropertyValues(theLWUser);
                    // Uses the language id that the click handler stored on LogonInfo before
                    // calling here.
                    Localize.LocalizeConn(LogonInfo.SelectedLanguageID);
                    SetTime();

                    return true;
                }
            }
            catch (FaultException<LWError> efe)
            {
                // After a successful reconnect of the authentication proxy, the same user is
                // authenticated again by recursion; the result of that attempt becomes the result
                // here.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    LWError faultDetails = efe.Detail;
                    if (faultDetails != null)
                    {
                        LWErrorHandler.LogErrorToDB(faultDetails.ErrorMessage, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), faultDetails.ApplicationName, faultDetails.AssemblyName, faultDetails.AssemblyVersion, faultDetails.ClassName, "Method:" + faultDetails.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException)
            {
                // When a plain FaultException cannot be recovered by reconnecting, nothing is
                // logged and the method falls through to return false.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
            }
            catch (CommunicationObjectFaultedException comFe)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    Authentication.LogError(comFe, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException comExcp)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    return AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                else
                {
                    Authentication.LogError(comExcp, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:AuthenticateUser, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString());
            }
            // Reached on a rejected validation and on every failure that was not recovered by a
            // retry.
            return false;
        }

        #endregion

        #region SetLogonInfoPropertyValues
        /// <summary>
        /// Copies the validated user's fields into the static LogonInfo, which later code reads. It
        /// also expands the temp and user paths, looks up the e-mail address, and compares the
        /// checksum version. Any error is rethrown to AuthenticateUser's handlers.
        /// </summary>
        private void SetLogonInfoPropertyValues(LWUser theLWUser)
        {
            try
            {
                LogonInfo.UserID = theLWUser.UserID;
                LogonInfo.IsUserValidated = theLWUser.IsUserValidated;
                // UserInitials must be assigned before the SetpathByID calls below, because
                // SetpathByID substitutes %INITIALS% from LogonInfo.
                LogonInfo.UserInitials = theLWUser.UserInitials;
                LogonInfo.Password = theLWUser.Password;
                LogonInfo.DatabaseType = theLWUser.DatabaseType.ToString();
                LogonInfo.DatabaseName = theLWUser.DatabaseName;
                LogonInfo.UniqueUserPathByID = theLWUser.UniqueUserPathByID;
                LogonInfo.UniqueTempPathByID = theLWUser.UniqueTempPathByID;
                LogonInfo.DataPath = theLWUser.DataPath;
                LogonInfo.ExePath = theLWUser.ExePath;
                LogonInfo.TempPath = SetpathByID(theLWUser.UniqueTempPathByID, theLWUser.TempPath);
                LogonInfo.UserPath = SetpathByID(theLWUser.UniqueUserPathByID, theLWUser.UserPath);
                LogonInfo.SQCPath = theLWUser.SQCPath;
                LogonInfo.UserName = theLWUser.UserName;
                LogonInfo.SysMgrPassword = theLWUser.SysmgrPassword;
                // The lookup uses LogonInfo.DatabaseName, which is assigned a few lines above.
                LogonInfo.UserEmailAddress = GetUserEmailAddress(theLWUser.UserID, LogonInfo.DatabaseName);
                LogonInfo.LDAPUserID = theLWUser.LDAPUserID;
                int checkSumVersion = GetChecksumVersion();
                // A mismatch is only logged at Level1; login continues regardless.
                if (LogonInfo.CurrentChecksumVersionNumber != checkSumVersion)
                {
                    LWErrorHandler.LogErrorToDB(string.Format(@"There is ‘CHECKSUMVERSION’ value missmatch between SYSMGR (Checksum version value:'{0}') and ApplicationSpec.xml (Checksum version value:'{1}'). Please correct the ‘CHECKSUMVERSION’ value as per the required compliance.", checkSumVersion, LogonInfo.CurrentChecksumVersionNumber), Error.SECURITY_LEVEL.Level1.ToString(), Error.LOG_TYPE.Debug.ToString(),
                    LWSessionManagement.ApplicationName, "LWAuthenticate", "7.0", "LogonForm", "SetLogonInfoPropertyValues", "", "");
                }
                // The value read by GetChecksumVersion replaces the stored one whether or not it
                // matched.
                LogonInfo.CurrentChecksumVersionNumber = checkSumVersion;
            }
            catch
            {
                // A bare throw rethrows with the original stack trace intact.
                throw;
            }

        }

        /// <summary>
        /// Turns a configured path into a concrete folder. A value that is exactly %TEMP% or
        /// %APPDATA%, ignoring case, maps to a fixed subfolder with a trailing backslash, and
        /// UniquePathByID is ignored. Otherwise %COMPUTERNAME% and %INITIALS% are substituted
        /// (these matches are case-sensitive) and a suffix is chosen by id. For example,
        /// "D:\Work\%INITIALS%" with id 3, initials ABC and machine WS01 gives "D:\Work\ABC\WS01".
        /// A null Path throws.
        /// </summary>
        private string SetpathByID(int UniquePathByID, string Path)
        {
            if (Path.ToUpperInvariant().Equals("%TEMP%"))
            {
                return System.IO.Path.GetTempPath() + @"PRILETOR\";
            }
            else if (Path.ToUpperInvariant().Equals("%APPDATA%"))
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PRILETOR\";
            }
            else
            {
                Path = Path.Replace("%COMPUTERNAME%", System.Environment.MachineName);
                Path = Path.Replace("%INITIALS%", LogonInfo.UserInitials);
                switch (UniquePathByID)
                {
                    // For value 0 set C:\Windows\Temp\<Specified_Directory>
                    case 0:
                        return Path;
                    // For value 1 set C:\Windows\Temp\<Specified_Directory>\<LoggedIn_user>
                    case 1:
                        return Path + @"\" + System.Environment.UserName;
                    //For value 2 set C:\Windows\Temp\<Specified_Directory>\<Initials>            
                    case 2:
                        return Path + @"\" + @LogonInfo.UserInitials;
                    // For value 3 set C:\Windows\Temp\<Specified_Directory>\<Computername>
                    case 3:
                        return Path + @"\" + System.Environment.MachineName;
                    //In case of default the path is returned as for value 0
                    default:
                        return Path;

                }
            }
        }


        #endregion

        #region GetUserFromPassword
        /// <summary>
        ///Description:GetUserFromPassword
        /// For single sign-on on window authenticated network - get the user initials from the database 
        /// using user password.
        /// </summary>
        /// <param name="LogonPassword"> User login password</param>
        /// <returns>
        /// Returns user initials.
        /// </returns>
        private string GetUserFromPassword(string LogonPassword)
        {
            // Returns the uppercased initials of an active user whose ENCRYPT_PWD equals the
            // trimmed argument. An empty string means no match or an error, which is logged to
            // file.
            string userIntls = string.Empty;
            try
            {
                Database db = LogonInfo.CreateDatabase(LogonInfo.ConnectionString);
                // Single quotes are doubled so that the value stays inside the SQL string literal.
                // strSQL here is the form's field, not a local.
                strSQL = "SELECT UPPER(INITIALS) FROM USERHEAD WHERE ENCRYPT_PWD = '" + LogonPassword.Trim().Replace("'", "''") + "' AND CURRENT_STATE = 'ACTIVE'";
                object result = db.ExecuteScalar(CommandType.Text, strSQL);
                if (result != DBNull.Value && result != null)
                {
                    userIntls = Convert.ToString(result);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Crash.ToString());
            }

            return userIntls;
        }
        #endregion
        /// <summary>
        /// Function is used to return User Initial
        /// If User Initial not found then LDAP UserID i.e. Network User ID will be returned
        /// </summary>
        /// <param name="LDAPUserID">Network user ID</param>
        /// <returns>User initial or the LDAP user ID</returns>
        private string GetUserInitialFromLDAPUserID(string LDAPUserID)
        {
            // The input is the fallback result; it is returned unchanged when the column is
            // absent, no active user matches, or an error occurs.
            string userInitial = LDAPUserID;
            bool isLDAPUserIDExists = false;

            try
            {
                Database db = LogonInfo.CreateDatabase(LogonInfo.ConnectionString);
                // The condition 1<>1 returns no rows but still returns the table's columns. This
                // lets the code test for LDAPUSERID before querying a schema that may lack it.
                strSQL = "SELECT * FROM USERHEAD WHERE 1<>1";
                DataSet ds = db.ExecuteDataSet(CommandType.Text, strSQL);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("LDAPUSERID"))
                {
                    isLDAPUserIDExists = true;
                }
                if (isLDAPUserIDExists)
                {
                    // Both sides are uppercased, so the match ignores case; quotes in the id are
                    // doubled for the SQL literal.
                    strSQL = "SELECT UPPER(INITIALS) FROM USERHEAD WHERE UPPER(LDAPUSERID) = '" + LDAPUserID.ToUpperInvariant().Trim().Replace("'", "''") + "' AND CURRENT_STATE = 'ACTIVE'";
                    object result = db.ExecuteScalar(CommandType.Text, strSQL);
                    if (result != DBNull.Value && result != null)
                    {
                        userInitial = Convert.ToString(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Crash.ToString());
            }
            return userInitial;
        }
        /// <summary>
        /// Function is used to return LDAP User ID
        /// If LDAP UserID not found then User Initial will be returned
        /// </summary>
        /// <param name="userInitial">User initial</param>
        /// <returns>LDAP user ID or the user initial</returns>
        private string GetLDAPUserIDFromUserInitial(string userInitial)
        {
            // Performs the reverse of the lookup above: the result is the active user's uppercased
            // LDAPUSERID, or the given initials when the column is absent, no match is found, or
            // an error occurs.
            string network_userID = userInitial;
            bool isLDAPUserIDExists = false;

            try
            {
                Database db = LogonInfo.CreateDatabase(LogonInfo.ConnectionString);
                strSQL = "SELECT * FROM USERHEAD WHERE 1<>1";
                DataSet ds = db.ExecuteDataSet(CommandType.Text, strSQL);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("LDAPUSERID"))
                {
                    isLDAPUserIDExists = true;
                }
                if (isLDAPUserIDExists)
                {
                    // If several active rows share the initials, ExecuteScalar returns the first
                    // column of the first row returned.
                    strSQL = "SELECT UPPER(LDAPUSERID) FROM USERHEAD WHERE UPPER(INITIALS) = '" + userInitial.ToUpperInvariant().Trim().Replace("'", "''") + "' AND CURRENT_STATE = 'ACTIVE'";
                    object result = db.ExecuteScalar(CommandType.Text, strSQL);
                    if (result != DBNull.Value && result != null)
                    {
                        network_userID = Convert.ToString(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Crash.ToString());
            }
            return network_userID;
        }
        #region IsUserExistInUSERHEAD
        /// <summary>
        /// Description:IsUserExistInUSERHEAD
        /// </summary>
        /// <param name="LogonUserName">User initials</param>
        /// <param name="LogonPassword">User password</param>
        /// <returns>True if an active user matches</returns>
        private bool IsUserExistInUSERHEAD(string LogonUserName, string LogonPassword)
        {
            // Returns true when an active USERHEAD row matches the uppercased initials and the
            // password exactly as given, and false on no match or any error.
            Database db = null;
            string strSQL = string.Empty;
            try
            {

                // The ? markers are positional, so the parameters below must be added in the same
                // order: initials first, then password. Their empty names are not used for
                // binding.
                strSQL = "SELECT UNUMBER FROM USERHEAD WHERE UPPER(INITIALS)= ? AND PASSWORD = ? AND CURRENT_STATE='ACTIVE'";

                db = LogonInfo.CreateDatabase(LogonInfo.ConnectionString);
                System.Data.Common.DbCommand cmd = db.DbProviderFactory.CreateCommand();
                cmd = db.GetSqlStringCommand(strSQL);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Connection = db.CreateConnection();
                System.Data.Common.DbParameter oParameter = cmd.CreateParameter();
                oParameter.ParameterName = "";
                oParameter.Value = LogonUserName.ToUpper();
                cmd.Parameters.Add(oParameter);
                System.Data.Common.DbParameter oParameter1 = cmd.CreateParameter();
                oParameter1.ParameterName = "";
                oParameter1.Value = LogonPassword;
                cmd.Parameters.Add(oParameter1);

                object result = db.ExecuteScalar(cmd);
                if (result != null && result != DBNull.Value)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString() + " IsUserinUserHead", Error.LOG_TYPE.Debug.ToString());
                return false;
            }
        }
        #endregion

        #region AddSession
        /// <summary>
        /// Description:AddSession
        /// </summary>
        /// <returns>False if an instance of the application is already running</returns>
        private bool AddSession()
        {
            // Skips session registration for the one application name in the literal below.
            // Otherwise it returns false, after showing a message, when another instance is
            // already running. A session flagged as dangling is replaced by constructing a fresh
            // LWSessionManagement.
            bool rtValue = true;

            if (!LWSessionManagement.ApplicationName.Trim().ToUpperInvariant().Equals("LSESSION6.EXE"))
            {
                CreateSessionObject();
                if (Session.IsInstanceAlreadyRunning)
                {
                    System.Windows.Forms.MessageBox.Show(Localize.GetLocalText(0, "One instance of application is already running"), Localize.GetLocalText(0, "Session Management"));
                    rtValue = false;
                }
                else
                {
                    if (Session.IsSessionDangling)
                    {
                        CreateSessionObject();
                    }
                }
            }

            return rtValue;
        }

        private void CreateSessionObject()
        {
            // The session is tied to LogonInfo.DatabaseName, so this must run after login has set
            // that value.
            Session = new LWSessionManagement(LogonInfo.DatabaseName);
        }
        #endregion

        #region SetSelectedDatabaseAndLanguage
        /// <summary>
        /// Description:SetSelectedDatabaseAndLanguage
        /// </summary>
        private void SetSelectedDatabaseAndLanguage()
        {
            try
            {
                // Sends the Windows account name, not the typed initials, together with the chosen
                // database and language id.
                theAuthenticationProxy.SetSelectedDatabaseAndLanguage(Environment.UserName,
                        LogonInfo.DatabaseName, LogonInfo.SelectedLanguageID);
            }
            catch (FaultException<LWError> efe)
            {
                // Unlike the catches below, a FaultException<LWError> is only logged; no reconnect
                // or retry is attempted.
                LWError faultDetails = efe.Detail;
                if (faultDetails != null)
                {
                    LWErrorHandler.LogErrorToDB(faultDetails.ErrorMessage, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), faultDetails.ApplicationName, faultDetails.AssemblyName, faultDetails.AssemblyVersion, faultDetails.ClassName, "Method:" + faultDetails.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException fe)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    SetSelectedDatabaseAndLanguage();
                }
                else
                {
                    Authentication.LogError(fe, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:SetSelectedDatabaseAndLanguage, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException comFe)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    SetSelectedDatabaseAndLanguage();
                }
                else
                {
                    Authentication.LogError(comFe, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:SetSelectedDatabaseAndLanguage, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException comExcp)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    SetSelectedDatabaseAndLanguage();
                }
                else
                {
                    Authentication.LogError(comExcp, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString(), "LogonForm", "Method:SetSelectedDatabaseAndLanguage, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Level2.ToString(), Error.LOG_TYPE.Debug.ToString());
            }
        }
        #endregion

        #region CancelButton_Click
        /// <summary>
        /// Description: Cancel button clicked event
        /// If the user is logged in from LW desktop, then sets the session to invalidated. 
        /// Else, if the user is not logged in from LW desktop, then the application will be terminated.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // When TotalChildRunningFromLWDesktop is 0, only the validation flag and language
            // selection on LogonInfo are cleared. Otherwise the session is deleted and the
            // application is told to exit.
            if (LogonInfo.TotalChildRunningFromLWDesktop == 0)
            {
                LogonInfo.IsUserValidated = false;
                LogonInfo.SelectedLanguage = "";
                LogonInfo.SelectedLanguageID = 0;
            }
            else
            {
                DeleteSession();
                Application.Exit();
            }

            // Set on both paths, so the modal dialog closes with Cancel.
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion


        /// <summary>
        /// This method handles the Keypress so when the Enter key is pressed
        /// the login is started.
        /// </summary>
        private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as '\r'; it starts the same login as the OK button.
            if (e.KeyChar == '\r')
            {
                LoginButton_Click(sender, e);
                // Marking the key handled stops the text box from processing Enter further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Description:LanguageListBox_SelectedIndexChanged
        /// Refreshes the localized texts for the selected language.
        /// </summary>
        private void LanguageListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The wait cursor covers the localization reload, which can query for every caption.
            Cursor = Cursors.WaitCursor;
            RefreshGUI();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Get workstation exception where singlesignon is set.
        /// </summary>
        private void GetWorkStationExceptionSingleSignOn(ref object SingleSignOnValue, string strDatabaseName)
        {
            // Does nothing when there is no authentication proxy, leaving SingleSignOnValue as the
            // caller passed it.
            if (theAuthenticationProxy != null)
            {
                // The system id is the part of WorkStationID before the first '|'; without a '|'
                // it is the whole id.
                string[] wsIDArray = LWSessionManagement.WorkStationID.Split('|');
                string systemId = string.Empty;
                if (wsIDArray.Length > 0)
                {
                    systemId = wsIDArray[0];
                }
                else
                {
                    systemId = LWSessionManagement.WorkStationID;
                }
                List<LWWorkstationException> workstationException = theAuthenticationProxy.GetWorkstationExceptionList(systemId, strDatabaseName);
                // Exception codes are compared after ToUpper, so their case in the data does not
                // matter.
                LWWorkstationException SingleSignon = workstationException.FirstOrDefault(we => we.WSExceptionCode.ToUpper().Equals("AUTHENTICATIONTYPE"));
                // The single sign-on value is read only when an AUTHENTICATIONTYPE exception
                // exists and its value is not the built-in type named in the literal. If the
                // AUTHENTICATIONSINGLESIGNON entry is missing, "0" is stored. In every other case
                // the ref argument is unchanged.
                if (SingleSignon != null && !SingleSignon.WSRegistryValue.ToUpper().Equals("PRILETOR"))
                {
                    SingleSignon = workstationException.FirstOrDefault(we => we.WSExceptionCode.ToUpper().Equals("AUTHENTICATIONSINGLESIGNON"));
                    if (SingleSignon != null)
                    {
                        SingleSignOnValue = SingleSignon.WSRegistryValue;
                    }
                    else
                    {
                        SingleSignOnValue = "0";
                    }
                }
            }
        }
    }
}
#endregion
