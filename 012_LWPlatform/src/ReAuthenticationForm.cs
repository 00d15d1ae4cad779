/*
 * Shows a modal dialog that makes the user who is already logged in prove their identity again,
 * either as a re-verification or to resume after a timeout. On Load it localizes the labels, then
 * loads registry and exception settings from the authentication service. It then works out whether
 * the workstation uses AD or built-in authentication, and reads a SYSMGR option that decides
 * whether the user may type only the password or both user and password. On OK the input is
 * checked against LDAP (AD) or against the cached LogonInfo credentials. On success it writes a
 * SECURITYLOG row, refreshes LogonInfo.HSec and returns DialogResult.OK; Cancel returns
 * DialogResult.Cancel. The Load steps depend on each other's order, because later steps read
 * fields that earlier ones fill.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using System.Drawing;
using Microsoft.Practices.EnterpriseLibrary.Data;
using PRILETOR.LWServiceDataContracts;
using System.ServiceModel;
using PRILETOR.LWActivityMonitor;
using System.DirectoryServices;
using PRILETOR.LWALSContract;
using System.Linq;

/**
 * @defgroup Authenticate Authenticate
 * @brief Login.
 * @{
 */

namespace LWPlatform
{
    /// <summary>
    /// Callers set TheAuthenticationMode before showing the form. The mode picks the caption, which
    /// SYSMGR option is read, and which SECURITYLOG event type is written.
    /// </summary>
    public class ReAuthenticationForm : Form
    {
        #region Variables.
        /// <summary>
        /// Holds the SYSMGRVAL text read by Set_SEC_RESUME_PROC_Value; it stays empty when the
        /// query returns null or DBNull. It is also written to the DETAIL2 column of the log row,
        /// and empty is treated the same as PROMPT_PW.
        /// </summary>
        private string strSec_Resume_Proc_Value     = string.Empty;
        /// <summary>
        /// Set on Load from GetAuthenticationType. It is "AD", the built-in type, the registry
        /// value, or null when neither the service nor the registry gives one. Only the exact
        /// string "AD" switches the form to LDAP checking.
        /// </summary>
        private string strAuthenticationType        = string.Empty;
    
        /// <summary>
        /// Created in the constructor, and replaced by a fresh instance each time GetHSecValue
        /// runs.
        /// </summary>
        private Database theConnection              = null;
       
        /// <summary>
        /// Set by Set_SEC_RESUME_PROC_Value when the option is PROMPT_PW_USERID, so that both user
        /// and password are typed and checked.
        /// </summary>
        private bool bPROMPT_PW_USERID              = false;
        /// <summary>
        /// Set when the option is empty or PROMPT_PW. If neither flag is set and the type is not
        /// AD, the OK click leaves DialogResult unchanged.
        /// </summary>
        private bool bPROMPT_PW                     = false;
        
        /// <summary>
        /// Filled by InitializeSyscfgValues. GetAuthenticationType and GetLWRegGroupname read it as
        /// the fallback when the workstation exception list has no matching entry.
        /// </summary>
        LWRegistry theLWRegistry                    = null;
        LWWorkstationException theLWWorkstationException = null;
        List<LWUserException> theLWUserExceptionList    = null;

        /// <summary>
        /// Used in the constructor to fill theAuthenticationProxy, and in the catch blocks to
        /// reconnect faulted session or authentication proxies.
        /// </summary>
        private ConnectPlatformService theConnectPlatformService    = null;
        /// <summary>
        /// Filled through the out parameter in the constructor. It is used only to list workstation
        /// exceptions for the authentication type and the AD group.
        /// </summary>
        private ILWAuthentication theAuthenticationProxy        = null;

        private bool bSingleSignOn = false;
        /// <summary>
        /// NONE, like any mode other than REAUTHENTICATION, falls into the default branches, which
        /// behave exactly like SYSTEMTIMEOUT.
        /// </summary>
        private AuthenticationMode authenticationMode = AuthenticationMode.NONE;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the single sign on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [single sign on]; otherwise, <c>false</c>.
        /// </value>
        public bool SingleSignOn
        {
            get { return bSingleSignOn; }
            set { bSingleSignOn = value; }
        }
        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        /// <value>
        /// The authentication mode.
        /// </value>
        public AuthenticationMode TheAuthenticationMode
        {
            get { return authenticationMode; }
            set { authenticationMode = value; }
        }
        #endregion

        #region Constructor
        public ReAuthenticationForm()
        {
            // Builds the controls first, then opens the database and the authentication proxy. The
            // Load handler relies on both being ready.
            InitializeComponent();
            
            theConnection = LogonInfo.CreateDatabase();

            theConnectPlatformService = ConnectPlatformService.CreateInstance();
            theConnectPlatformService.ConnectAuthenticationService(out theAuthenticationProxy);

        }
        #endregion

        #region Refresh GUI


        /// <summary>
        /// To Refresh the labels
        /// </summary>
        private void RefreshGUI()
        {
            try
            {
                // Only REAUTHENTICATION gets the verification caption and note; every other mode
                // shows the timeout text.
                switch (TheAuthenticationMode)
                {
                    case AuthenticationMode.REAUTHENTICATION:
                        this.Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "User Verification");
                        lblNote.Text = Localize.GetLocalText(377, "You must reverify identity before proceeding");
                        break;
                    case AuthenticationMode.SYSTEMTIMEOUT:
                        this.Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Reactivation After Timeout");
                        lblNote.Text = Localize.GetLocalText(385, "Enter user information to resume PRILETOR application.");
                        break;
                    default:
                        this.Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Reactivation After Timeout");
                        lblNote.Text = Localize.GetLocalText(385, "Enter user information to resume PRILETOR application.");
                        break;
                }
                btnLoginButton.Text = Localize.GetLocalText(3, "OK");
                btnCancelButton.Text = Localize.GetLocalText(2, "Cancel");
                UserLabel.Text = Localize.GetLocalText(3267, "User");
                PasswordLabel.Text = Localize.GetLocalText(3948, "Password");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the form keeps the designer's default English
                // captions.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }
        }
        #endregion

        #region Set_SEC_RESUME_PROC_Value
        /// <summary>
        /// Set_SEC_RESUME_PROC_Value
        /// </summary>
        private void Set_SEC_RESUME_PROC_Value()
        {
            try
            {
                // Without a database neither prompt flag is set and both text boxes stay editable
                // as designed.
                if (theConnection != null)
                {
                    string sqlcmd = string.Empty;

                    // REAUTHENTICATION reads the SEC_VERIFY_PROC option; every other mode reads
                    // SEC_RESUME_PROC.
                    switch (TheAuthenticationMode)
                    {
                        case AuthenticationMode.REAUTHENTICATION:
                            sqlcmd = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SEC_VERIFY_PROC'";
                            break;
                        case AuthenticationMode.SYSTEMTIMEOUT:
                            sqlcmd = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SEC_RESUME_PROC'";
                            break;
                        default:
                            sqlcmd = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT = 'SEC_RESUME_PROC'";
                            break;
                    }
                    object result = theConnection.ExecuteScalar(CommandType.Text, sqlcmd);
                    // Both checks are needed: a missing row gives null and a NULL column gives
                    // DBNull, and in both cases the field stays empty.
                    if (result != DBNull.Value && result != null)
                    {
                        strSec_Resume_Proc_Value = Convert.ToString(result);
                    }
                    // The comparison is case-insensitive through ToUpperInvariant, so "prompt_pw"
                    // also gives the password-only prompt. An empty option gives the same prompt.
                    if (string.IsNullOrEmpty(strSec_Resume_Proc_Value) || strSec_Resume_Proc_Value.ToUpperInvariant().Equals("PROMPT_PW"))
                    {
                        // The fixed user shown is the LDAP ID for AD, or the user initials
                        // otherwise. The box is made read-only and taken out of the tab order, so
                        // focus goes straight to the password.
                        if (strAuthenticationType == "AD")
                        {
                            UserTextBox.Text = LogonInfo.LDAPUserID;
                        }
                        else
                        {
                            UserTextBox.Text = LogonInfo.UserInitials;
                        }
                        UserTextBox.ReadOnly = true;
                        PasswordTextBox.ReadOnly = false;
                        UserTextBox.TabStop = false;
                        PasswordTextBox.Focus();
                        bPROMPT_PW = true;
                    }
                    else if (strSec_Resume_Proc_Value.ToUpperInvariant().Equals("PROMPT_PW_USERID"))
                    {
                        bPROMPT_PW_USERID = true;
                        UserTextBox.ReadOnly = false;
                        PasswordTextBox.ReadOnly = false;
                        UserTextBox.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }
        }
        #endregion

        #region Update Security Log
        /// <summary>
        /// Update Security Log
        /// </summary>
        public void UpdateSecurityLogTable()
        {
            string stSQLCmd = null;
            int num_activearsessions = 0;
            try
            {

                // The license count comes from the session service and is inlined into the SQL as
                // a plain integer. A communication failure here goes to the CommunicationException
                // retry below.
                num_activearsessions = LogonInfo.TheSessionProxy.GetTotalNoOfLicenseAllocated();

                // REAUTHENTICATION logs USER_VERIFY with "Verify User". Every other mode logs
                // APP_RESUME with "Resume after timeout".
                switch (TheAuthenticationMode)
                {
                    case AuthenticationMode.REAUTHENTICATION:
                        // The date is inlined in the syntax that QueryDateTime produces for the
                        // configured database type. The other values use BuildParameterName, so
                        // the parameter prefix matches the provider.
                        stSQLCmd = "INSERT INTO SECURITYLOG (EVENT_TYPE,EVENT_DATE,MACHINE_ID,PROGRAM_ID,USERID,DETAIL1,DETAIL2,ACTIVESESSIONS) values ('USER_VERIFY'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + theConnection.BuildParameterName("MACHINE_ID") + "," + theConnection.BuildParameterName("PROGRAM_ID") + "," + theConnection.BuildParameterName("USERID") + ",'Verify User'," + theConnection.BuildParameterName("DETAIL2") + "," + num_activearsessions.ToString() + ")";
                        break;
                    case AuthenticationMode.SYSTEMTIMEOUT:
                        stSQLCmd = "INSERT INTO SECURITYLOG (EVENT_TYPE,EVENT_DATE,MACHINE_ID,PROGRAM_ID,USERID,DETAIL1,DETAIL2,ACTIVESESSIONS) values ('APP_RESUME'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + theConnection.BuildParameterName("MACHINE_ID") + "," + theConnection.BuildParameterName("PROGRAM_ID") + "," + theConnection.BuildParameterName("USERID") + ",'Resume after timeout'," + theConnection.BuildParameterName("DETAIL2") + "," + num_activearsessions.ToString() + ")";
                        break;
                    default:
                        stSQLCmd = "INSERT INTO SECURITYLOG (EVENT_TYPE,EVENT_DATE,MACHINE_ID,PROGRAM_ID,USERID,DETAIL1,DETAIL2,ACTIVESESSIONS) values ('APP_RESUME'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + theConnection.BuildParameterName("MACHINE_ID") + "," + theConnection.BuildParameterName("PROGRAM_ID") + "," + theConnection.BuildParameterName("USERID") + ",'Resume after timeout'," + theConnection.BuildParameterName("DETAIL2") + "," + num_activearsessions.ToString() + ")";
                        break;
                }
                // The parameter names added below must match those built into the SQL text; null
                // values are replaced with empty strings.
                using (DbCommand command = theConnection.GetSqlStringCommand(stSQLCmd))
                {
                    theConnection.AddInParameter(command, "MACHINE_ID", DbType.String, LWSessionManagement.WorkStationID ?? string.Empty);
                    theConnection.AddInParameter(command, "PROGRAM_ID", DbType.String, Convert.ToString(SessionEnum.PROGRAM_ID));
                    theConnection.AddInParameter(command, "USERID", DbType.String, LogonInfo.UserName ?? string.Empty);
                    theConnection.AddInParameter(command, "DETAIL2", DbType.String, strSec_Resume_Proc_Value ?? string.Empty);
                    theConnection.ExecuteNonQuery(command);
                }
                // After the insert, HSec is set to the highest HSECLOG stored for this user, or 0
                // if the lookup finds nothing or fails.
                LogonInfo.HSec = GetHSecValue();
            }
            catch (FaultException<LWError> ex)
            {
                LWError error = ex.Detail;
                if (error != null)
                {
                    LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.MEDIUM.ToString(),
                          Error.LOG_TYPE.SYSTEM.ToString(), error.ApplicationName, error.AssemblyName,
                          error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                  "ReAuthenticationForm", "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException ex)
            {
                Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                  "ReAuthenticationForm", "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException ex)
            {
                // If the session proxy can be reconnected, the whole method runs again, including
                // the license count and the insert. Otherwise the error is logged and the
                // application exits.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(LogonInfo.TheSessionProxy))
                {
                    UpdateSecurityLogTable();
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                     "ReAuthenticationForm", "Method:UpdateSecurityLogTable, ServiceName:Session, ExceptionType:CommunicationException");
                    Application.Exit();
                }
            }
            catch (Exception ex)
            {
                // Other failures are only logged. The OK handler still sets DialogResult.OK after
                // this returns.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.HIGH.ToString());
            }
        }

        /// <summary>
        /// Gets the h sec value.
        /// </summary>
        /// <returns></returns>
        private int GetHSecValue()
        {
            string sqlcmd = null;
            int nHSecValue = 0;
            try
            {
                // Replaces the shared theConnection field, so later calls on this form use the new
                // instance.
                theConnection = LogonInfo.CreateDatabase();

                sqlcmd = "SELECT MAX(HSECLOG) FROM SECURITYLOG WHERE USERID=" + theConnection.BuildParameterName("USERID");
                using (DbCommand command = theConnection.GetSqlStringCommand(sqlcmd))
                {
                    theConnection.AddInParameter(command, "USERID", DbType.String, LogonInfo.UserName ?? string.Empty);
                    object result = theConnection.ExecuteScalar(command);
                    if (result != DBNull.Value && result != null)
                    {
                        nHSecValue = Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.HIGH.ToString());
            }
            return nHSecValue;
        }

        #endregion

        #region IsvalidUser

        /// <summary>
        /// To validate for valid domain user
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool IsValidUser(string username, string password)
        {
            string strRoot = string.Empty;
            // Reads defaultNamingContext from RootDSE under the process's own credentials, giving
            // a base such as "DC=corp,DC=local" to build the search root from.
            DirectoryEntry de = new DirectoryEntry(@"LDAP://RootDSE");
            strRoot = de.Properties["defaultNamingContext"].Value.ToString();
            de.Dispose();
            // Binds with the typed username and password. Wrong credentials surface as an
            // exception from FindOne, which is caught and returns false.
            DirectoryEntry deRoot = new DirectoryEntry(@"LDAP://" + strRoot, username, password);
            DirectorySearcher ds = new DirectorySearcher(deRoot);
            ds.SearchRoot = deRoot;
            ds.Filter = string.Format("(samAccountName={0})", username);
            ds.SearchScope = SearchScope.Subtree;
            try
            {
                SearchResult searchUserPropertiesResult = ds.FindOne();
                // An empty group name rejects the user, so AD verification needs a group in the
                // workstation exceptions or the registry.
                string ADGroupName = GetLWRegGroupname();
                if (ADGroupName.CompareTo("") == 0)
                {
                    return false;
                }
                bool isMatchFound = false;
                // Each memberOf entry is a distinguished name. For "CN=Sales,OU=Groups,DC=corp",
                // splitting on '=' and taking index 1 gives "Sales,OU", and splitting that on ','
                // gives "Sales". That value is compared case-insensitively with the configured
                // group.
                ResultPropertyValueCollection memberOfPropertyResult = searchUserPropertiesResult.Properties["memberOf"];
                if (memberOfPropertyResult.Count > 0)
                {
                    foreach (Object obj in memberOfPropertyResult)
                    {
                        if (obj.ToString().Split(new char[] { '=' })[1].Split(new char[] { ',' })[0].Trim().Equals(ADGroupName.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            isMatchFound = true;
                            break;
                        }
                    }
                }
                // The non-short-circuit & evaluates both sides, and true is returned only when a
                // result exists and a group matched.
                if ((searchUserPropertiesResult != null) & isMatchFound)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return false;
            }
        }
        /// <summary>
        /// Gets the LW reg groupname.
        /// </summary>
        /// <returns></returns>
        private string GetLWRegGroupname()
        {
            string adGroupName = string.Empty;
            try
            {
                // Split always returns at least one element, so the name used is the part before
                // the first '|', or the whole ID when there is no '|'.
                string[] workStationNames = LWSessionManagement.WorkStationID.Split(new char[] { '|' });
                string workStationName = string.Empty;
                if (workStationNames.Length > 0)
                {
                    workStationName = workStationNames[0];
                }
                else
                {
                    workStationName = LWSessionManagement.WorkStationID;
                }
                var workStationExepArr = theAuthenticationProxy.GetWorkstationExceptionList(workStationName, LogonInfo.DatabaseName);
                // Looks for the AUTHENTICATIONTYPE entry for this database and workstation,
                // compared case-insensitively. Only when its value is exactly "AD"
                // (case-sensitive) is AUTHENTICATIONGROUP looked up.
                LWWorkstationException getadgroupname = workStationExepArr.FirstOrDefault(we => we.DatabaseName.Trim().ToUpper().Equals(LogonInfo.DatabaseName.Trim().ToUpper(), StringComparison.OrdinalIgnoreCase)
                                                        && we.WorkstationID.Trim().ToUpper().Equals(workStationName.Trim().ToUpper(), StringComparison.OrdinalIgnoreCase)
                                                        && we.WSExceptionCode.Trim().ToUpper().Equals("AUTHENTICATIONTYPE"));
                if (getadgroupname != null && getadgroupname.WSRegistryValue.Equals("AD"))
                {
                    getadgroupname = workStationExepArr.FirstOrDefault(we => we.DatabaseName.Trim().ToUpper().Equals(LogonInfo.DatabaseName.Trim().ToUpper(), StringComparison.OrdinalIgnoreCase)
                                                        && we.WorkstationID.Trim().ToUpper().Equals(workStationName.Trim().ToUpper(), StringComparison.OrdinalIgnoreCase)
                                                        && we.WSExceptionCode.Trim().ToUpper().Equals("AUTHENTICATIONGROUP"));
                    if (getadgroupname != null && !string.IsNullOrEmpty(getadgroupname.WSRegistryValue))
                    {
                        adGroupName = getadgroupname.WSRegistryValue;
                    }
                }
                // The registry group is used only when the service gave no group and
                // InitializeSyscfgValues has already loaded the registry.
                if (string.IsNullOrEmpty(adGroupName.Trim()) && theLWRegistry != null)
                {
                    adGroupName = theLWRegistry.AuthenticationGroup;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.MEDIUM.ToString());
            }
            return adGroupName;
        }
        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        /// <returns></returns>
        private string GetAuthenticationType()
        {
            string authenticationType = null;
            try
            {
                string[] workStationNames = LWSessionManagement.WorkStationID.Split(new char[] { '|' });
                string workStationName = string.Empty;
                if (workStationNames.Length > 0)
                {
                    workStationName = workStationNames[0];
                }
                else
                {
                    workStationName = LWSessionManagement.WorkStationID;
                }
                var workStationExepArr = theAuthenticationProxy.GetWorkstationExceptionList(workStationName, LogonInfo.DatabaseName);
                LWWorkstationException authenticationtype = workStationExepArr.FirstOrDefault(we => we.WSExceptionCode.ToUpper().Equals("AUTHENTICATIONTYPE"));
                if (authenticationtype != null)
                {
                    // Only the built-in name, in any case, keeps built-in checking. Any other
                    // value, such as "ad" or "Ldap", becomes "AD".
                    if (authenticationtype.WSRegistryValue.ToUpper().Equals("PRILETOR"))
                    {
                        authenticationType = "PRILETOR";
                    }
                    else
                    {
                        authenticationType = "AD";
                    }
                }
                // Falls back to the registry only when no entry exists. This is why Load calls
                // InitializeSyscfgValues before this method.
                if (string.IsNullOrEmpty(authenticationType) && theLWRegistry != null)
                {
                    authenticationType = theLWRegistry.AuthenticationType;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.LOW.ToString());
            }
            return authenticationType;
        }
        #endregion

        #region InitializeSyscfgValues
        /// <summary>
        /// To Initializ the Syscfg values
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="databaseName"></param>
        private void InitializeSyscfgValues(string userName, string databaseName)
        {
            try
            {
                // Uses the proxy held by LogonInfo, not this form's own proxy; when that proxy is
                // null all three fields stay null.
                if (LogonInfo.TheAuthenticationProxy != null)
                {
                    theLWRegistry = LogonInfo.TheAuthenticationProxy.GetRegistryDetail(databaseName);
                    theLWWorkstationException = LogonInfo.TheAuthenticationProxy.GetWorkstationException(LWSessionManagement.WorkStationID);
                    theLWUserExceptionList = new List<LWUserException>();
                    // userName is Environment.UserName, the Windows login name passed from Load,
                    // not the application user.
                    theLWUserExceptionList.AddRange(LogonInfo.TheAuthenticationProxy.GetUserException(userName));
                }
            }
            catch (FaultException<LWError> ex)
            {
                LWError error = ex.Detail;
                if (error != null)
                {
                    LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.MEDIUM.ToString(),
                          Error.LOG_TYPE.SYSTEM.ToString(), error.ApplicationName, error.AssemblyName,
                          error.AssemblyVersion, error.ClassName, "Method:" + error.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                  "ReAuthenticationForm", "Method:InitializeSyscfgValues, ServiceName:Authenticatio, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException ex)
            {
                Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                  "ReAuthenticationForm", "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException ex)
            {
                // After a successful reconnect of the LogonInfo proxy the method calls itself with
                // the same arguments. Otherwise it logs the error and exits the application.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(LogonInfo.TheAuthenticationProxy))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SYSTEM.ToString(),
                     "ReAuthenticationForm", "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationException");
                    Application.Exit();
                }
            }
            catch
            {
                // Any other exception is rethrown to the Load handler.
                throw;
            }
        }
        #endregion

        #region Form Events

        private void btnLoginButton_Click(object sender, EventArgs e)
        {
            // The AD check runs first, whatever the prompt flags say. The typed user must equal
            // LDAPUserID ignoring case and surrounding spaces, and then the LDAP bind checks the
            // password and group.
            if (strAuthenticationType == "AD")
            {
                if (UserTextBox.Text.Trim().Equals((LogonInfo.LDAPUserID ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase)
                    && IsValidUser(UserTextBox.Text.ToUpperInvariant().Trim(), PasswordTextBox.Text))
                {
                    UpdateSecurityLogTable();
                    // Setting DialogResult on a modal form closes it and returns OK to the caller.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Authentication failed!"));
                    return;
                }
            }
            else if (bPROMPT_PW_USERID)
            {
                // The initials are compared ignoring case, while the password must match exactly,
                // including case.
                if (LogonInfo.UserInitials.ToUpperInvariant().Equals(UserTextBox.Text.ToUpperInvariant())
                    && LogonInfo.Password.Equals(PasswordTextBox.Text))
                {
                    UpdateSecurityLogTable();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Authentication failed!"));
                    return;
                }
            }
            else if (bPROMPT_PW)
            {
                // Only the password is checked; the user box was filled and locked by
                // Set_SEC_RESUME_PROC_Value.
                if (LogonInfo.Password.Equals(PasswordTextBox.Text))
                {
                    UpdateSecurityLogTable();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Authentication failed!"));
                    return;
                }
            }
        }

        private void btnCancelButton_Click(object sender, EventArgs e)
        {
            // Closes the modal form with Cancel and writes no log row.
            DialogResult = DialogResult.Cancel;
        }

        private void ReAuthenticationForm_Load(object sender, EventArgs e)
        {
            // The order matters. Labels come first. Settings must be loaded before the
            // authentication type can fall back to the registry, and that type must be known
            // before the prompt setup chooses which user to display.
            RefreshGUI();
            InitializeSyscfgValues(Environment.UserName, LogonInfo.DatabaseName);
            strAuthenticationType = GetAuthenticationType();
            Set_SEC_RESUME_PROC_Value();
        }

        private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in the password box runs the same check as the OK button. Handled stops the
            // character from being processed further by the text box.
            if (e.KeyChar == (char)Keys.Return)
            {
                btnLoginButton_Click(sender, e);
                e.Handled = true;
            }
        }

        private void TextBox_Enter(object sender, EventArgs e)
        {
            try
            {
                // Selecting all text on focus means that typing replaces the old content.
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                    textBox.SelectAll();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.MEDIUM.ToString());
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container for components; it is disposed in Dispose when present.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private PictureBox LogoPictureBox;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel3;
        private Label lblNote;
        private TableLayoutPanel tableLayoutPanel2;
        private Button btnLoginButton;
        private Button btnCancelButton;
        private TextBox PasswordTextBox;
        private Label UserLabel;
        private Label PasswordLabel;
        private TextBox UserTextBox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stacks the logo above a group box holding the note, the user and password fields, and
        /// the OK and Cancel buttons. It wires the Load, Click, Enter and KeyPress handlers, and
        /// shows the form as a fixed, centered, top-most dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReAuthenticationForm));
            this.LogoPictureBox = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.UserTextBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.UserLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.btnCancelButton = new System.Windows.Forms.Button();
            this.btnLoginButton = new System.Windows.Forms.Button();
            this.lblNote = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LogoPictureBox
            // 
            this.LogoPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.LogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tableLayoutPanel1.SetColumnSpan(this.LogoPictureBox, 2);
            this.LogoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("LogoPictureBox.Image")));
            this.LogoPictureBox.Location = new System.Drawing.Point(23, 23);
            this.LogoPictureBox.Name = "LogoPictureBox";
            this.LogoPictureBox.Padding = new System.Windows.Forms.Padding(12, 9, 0, 0);
            this.LogoPictureBox.Size = new System.Drawing.Size(247, 61);
            this.LogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.LogoPictureBox.TabIndex = 15;
            this.LogoPictureBox.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.LogoPictureBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(282, 286);
            this.tableLayoutPanel1.TabIndex = 16;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.lblNote, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.PasswordTextBox, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.UserLabel, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.PasswordLabel, 0, 3);
            this.tableLayoutPanel3.Controls.Add(this.UserTextBox, 0, 2);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 6;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(230, 153);
            this.tableLayoutPanel3.TabIndex = 0;
            // 
            // UserTextBox
            // 
            this.UserTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserTextBox.Location = new System.Drawing.Point(3, 55);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.Size = new System.Drawing.Size(200, 21);
            this.UserTextBox.TabIndex = 0;
            this.UserTextBox.Enter += new System.EventHandler(this.TextBox_Enter);
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordLabel.Location = new System.Drawing.Point(3, 79);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(53, 13);
            this.PasswordLabel.TabIndex = 12;
            this.PasswordLabel.Text = "Password";
            // 
            // UserLabel
            // 
            this.UserLabel.AutoSize = true;
            this.UserLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserLabel.Location = new System.Drawing.Point(3, 39);
            this.UserLabel.Name = "UserLabel";
            this.UserLabel.Size = new System.Drawing.Size(29, 13);
            this.UserLabel.TabIndex = 10;
            this.UserLabel.Text = "User";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordTextBox.Location = new System.Drawing.Point(3, 95);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.Size = new System.Drawing.Size(200, 21);
            this.PasswordTextBox.TabIndex = 1;
            this.PasswordTextBox.UseSystemPasswordChar = true;
            this.PasswordTextBox.Enter += new System.EventHandler(this.TextBox_Enter);
            this.PasswordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordTextBox_KeyPress);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 29F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel2.Controls.Add(this.btnLoginButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnCancelButton, 2, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 119);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(230, 34);
            this.tableLayoutPanel2.TabIndex = 16;
            // 
            // btnCancelButton
            // 
            this.btnCancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelButton.Location = new System.Drawing.Point(113, 3);
            this.btnCancelButton.Name = "btnCancelButton";
            this.btnCancelButton.Size = new System.Drawing.Size(75, 25);
            this.btnCancelButton.TabIndex = 3;
            this.btnCancelButton.Text = "Cancel";
            this.btnCancelButton.UseVisualStyleBackColor = true;
            this.btnCancelButton.Click += new System.EventHandler(this.btnCancelButton_Click);
            // 
            // btnLoginButton
            // 
            this.btnLoginButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLoginButton.Location = new System.Drawing.Point(32, 3);
            this.btnLoginButton.Name = "btnLoginButton";
            this.btnLoginButton.Size = new System.Drawing.Size(75, 25);
            this.btnLoginButton.TabIndex = 2;
            this.btnLoginButton.Text = "OK";
            this.btnLoginButton.UseVisualStyleBackColor = true;
            this.btnLoginButton.Click += new System.EventHandler(this.btnLoginButton_Click);
            // 
            // lblNote
            // 
            this.lblNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblNote.Location = new System.Drawing.Point(3, 0);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(224, 39);
            this.lblNote.TabIndex = 14;
            this.lblNote.Text = "You must reverify identity before proceeding";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel3);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(23, 90);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(236, 172);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            // 
            // ReAuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(282, 286);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReAuthenticationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRILETOR - Reactivation After Timeout";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ReAuthenticationForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
/** @} */
