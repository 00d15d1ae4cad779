/*
 * Logs a user on without showing the form, checks whether a logon session is already running,
 * disposes of the WCF proxies and fills the database list. State is shared through the form's
 * fields: theLWUser, strAuthenticationType, bSingleSignOn, Session and the proxies. It is also
 * shared through the static LogonInfo and DataBaseProperties holders, which later methods read
 * back. Nearly every service call follows one pattern: when a fault or communication error is
 * caught, theConnectPlatformService is asked to reconnect the proxy, and if it reports success the
 * method calls itself again with the same arguments; otherwise the error is logged. The catch
 * clauses must stay in their order: FaultException<LWError> before FaultException, and
 * CommunicationObjectFaultedException before CommunicationException, because C# rejects a derived
 * type caught after its base.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using PRILETOR.LWServiceDataContracts;
using PRILETOR.LWALSContract;
using PRILETOR.LWActivityMonitor;
using System.Data.Common;
using System.ServiceModel;

namespace LWPlatform
{
    public partial class LogonForm : Form
    {
        #region ClassMethods

        /// <summary> Authenticate user without showing the logon form.</summary>
        /// <param name="LogonUserName">User initals as string.</param>
        /// <param name="LogonPassword">User password as string.</param>
        /// <param name="LogonDatabaseName">Database name as string.</param>
        /// <param name="LogonLangID">Language ID as int.</param>
        private void AthenticateWithoutLogonform(string LogonUserName, string LogonPassword, string LogonDatabaseName, int LogonLangID)
        {
            // PasswordUser holds what GetUserFromPassword derives from the password, and
            // LoginUserExistsInDomain holds what the authentication service reports. Together they
            // decide, in the second try block, whether the "PRILETOR" type is forced.
            string PasswordUser = string.Empty;
            bool LoginUserExistsInDomain = false;

            // The wait cursor covers the first block's service calls. It is set back to default
            // once that block and its handlers finish, unless a retry returned early.
            this.Cursor = Cursors.WaitCursor;
            try
            {
                string selectedDataBase = "";
                // An explicit database name wins and is trimmed once, so LogonInfo and
                // DataBaseProperties hold the same value. For example, " SALES " becomes "SALES"
                // in both.
                if (!string.IsNullOrEmpty(LogonDatabaseName))
                {
                    selectedDataBase = LogonDatabaseName.Trim();
                    LogonInfo.DatabaseName = selectedDataBase;
                    DataBaseProperties.DataBase = selectedDataBase;
                }
                else
                {
                    // With no name given, the stored last choice is fetched. When
                    // LogonInfo.IsLogonForm is false, GetLastSelectedDatabaseName writes the
                    // service's answer into LogonInfo.DatabaseName, which is read back on the next
                    // line.
                    GetLastSelectedDatabaseName();
                    if (LogonInfo.DatabaseName != "" && LogonInfo.DatabaseName != null)
                    {
                        selectedDataBase = LogonInfo.DatabaseName.Trim();
                        DataBaseProperties.DataBase = LogonInfo.DatabaseName.Trim();
                        // The argument is overwritten so that AuthenticateUser in the second
                        // block, and any recursive retry, use the database found here.
                        LogonDatabaseName = LogonInfo.DatabaseName.Trim();
                    }
                    else
                    {
                        // Nothing stops here. The flag is cleared and flow goes on with
                        // selectedDataBase still empty, so the single sign-on lookup and
                        // AuthenticateUser still run.
                        LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Last selected database not found"), Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.WRITETOFILE.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "AuthenticateWithoutLogonForm");
                        LogonInfo.IsUserValidated = false;
                    }
                }

                // strAuthenticationType is a field. ISUserLoggedOn reads it again and only fetches
                // its own value when it is empty.
                strAuthenticationType = GetAuthenticationType();
                // Single sign-on is only looked at for types other than "PRILETOR". For
                // "PRILETOR", bSingleSignOn keeps whatever value it had before.
                if (strAuthenticationType != "PRILETOR")
                {
                    object objSingleSignOn = null;
                    // The workstation-specific setting for the selected database is asked for
                    // first. A null result sends the code to the registry value instead.
                    GetWorkStationExceptionSingleSignOn(ref objSingleSignOn, selectedDataBase);
                    if (objSingleSignOn == null)
                    {
                        if (theLWRegistry != null)
                            objSingleSignOn = theLWRegistry.AuthenticationSingleSignOn;

                        // The registry value is parsed as a Boolean string ("True"/"False", any
                        // case); other text throws FormatException, which the general handler
                        // logs. The workstation value is compared to "1" instead, so "1" gives
                        // true and "0" or "true" give false.
                        bSingleSignOn = Convert.ToBoolean(objSingleSignOn.ToString());
                    }
                    else
                    {
                        if (objSingleSignOn.ToString() == "1")
                            bSingleSignOn = true;
                        else
                            bSingleSignOn = false;
                    }

                    // With single sign-on, the Windows account name becomes both the user initials
                    // and the LDAP ID, and no password is sent.
                    if (objSingleSignOn != null && bSingleSignOn == true)
                    {
                        theLWUser.UserInitials = Environment.UserName;
                        theLWUser.LDAPUserID = Environment.UserName;
                        theLWUser.DatabaseName = selectedDataBase;
                        // The workstation ID may carry several parts joined by '|', and only the
                        // first part is sent. For example, "WS1|abc" sends "WS1".
                        var arrWS = LWSessionManagement.WorkStationID.Split(new char[] { '|' });
                        if (arrWS.Length > 0)
                            theLWUser.WorkstationID = arrWS[0];
                        else
                            theLWUser.WorkstationID = LWSessionManagement.WorkStationID;

                        // A successful check only fills the user text box. theLWUser is passed by
                        // reference, and the second block decides validation through
                        // AuthenticateUser.
                        if (theAuthenticationProxy.AuthenticateDomainUserWithoutPassword(ref theLWUser))
                        {
                            UserTextBox.Text = Environment.UserName.Trim();
                        }
                    }
                }
            }
            catch (System.ServiceModel.FaultException<LWError> FaultEx)
            {
                // A true result from the reconnect starts one more complete run with the same
                // arguments. Each further reconnected fault starts another.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    // The retry is a recursive call. It sets the cursor and the single sign-on
                    // state again and runs the second try block by itself, so this frame returns
                    // without running its own second try block.
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                    return;
                }
                else
                {
                    // A fault without an LWError detail is not logged. Either way, flow continues
                    // into the second try block.
                    LWError LWFaultException = FaultEx.Detail;
                    if (LWFaultException != null)
                    {
                        LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                            Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                            "Method:" + LWFaultException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                // Only faults without an LWError detail type reach this handler, because
                // FaultException<LWError> derives from FaultException and is caught first.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                    return;
                }
                else
                {
                    Authentication.LogError(FaultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                // CommunicationObjectFaultedException derives from CommunicationException, so it
                // has to be caught before the broader clause below.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                    return;
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                    return;
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception Ex)
            {
                // Other errors are logged to file with no reconnect. The second block then runs on
                // whatever state was set before the failure.
                LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.FILEANDDB.ToString());
            }

            // Restored here even after a handled error; the second block shows the wait cursor
            // again for its own calls.
            this.Cursor = Cursors.Default;

            try
            {
                Authentication authenticateLW = new Authentication();

                this.Cursor = Cursors.WaitCursor;
                try
                {
                    // The language ID is mapped to its name through Localize, and both are stored
                    // so that later code can use either.
                    LogonInfo.SelectedLanguage = (Localize.GetLanguage(LogonLangID)).Trim();
                    LogonInfo.SelectedLanguageID = LogonLangID;
                    PasswordUser = GetUserFromPassword(LogonPassword); 
                    // The domain check uses the login name passed in, not the Windows account name
                    // that single sign-on used.
                    LoginUserExistsInDomain = theAuthenticationProxy.IsUserExistInUserDomain(LogonUserName);   
                    
                    // The out parameter always replaces theLWUser, so values filled during single
                    // sign-on are discarded. With a running session, theLWUser holds that
                    // session's user until it is overwritten below.
                    if (theSessionProxy.IsSessionRunning(LWSessionManagement.WorkStationID, out theLWUser))
                    {
                        UserInitials = theLWUser.UserInitials;
                        // All three values are compared after ToUpperInvariant. For example, login
                        // "abc", session initials "ABC" and password user "Abc" all match, so the
                        // type becomes "PRILETOR".
                        if (LoginUserExistsInDomain && LogonUserName.ToUpperInvariant().Equals(UserInitials.ToUpperInvariant())
                            && PasswordUser.ToUpperInvariant().Equals(UserInitials.ToUpperInvariant()))
                        {
                            // This overrides the type read from GetAuthenticationType, so
                            // AuthenticateUser below gets "PRILETOR" for this user instead of the
                            // configured type.
                            strAuthenticationType = "PRILETOR";
                        }
                    }
                    else if (LoginUserExistsInDomain && PasswordUser.ToUpperInvariant().Equals(LogonUserName.ToUpperInvariant()))
                    {
                        // Without a running session, the same rule is checked against the login
                        // name alone. A domain user whose derived password user equals the login
                        // name, such as both "jd", gets "PRILETOR".
                        strAuthenticationType = "PRILETOR";
                    }
                    
                    // The caller's credentials are written back after the session lookup, so
                    // AuthenticateUser never authenticates with the running session's stored
                    // password.
                    theLWUser.UserInitials = LogonUserName;
                    theLWUser.Password = LogonPassword;
                    theLWUser.DatabaseName = LogonDatabaseName;
                    theLWUser.LanguageID = LogonLangID;
                    // The outcome is read below from LogonInfo.IsUserValidated. This method never
                    // sets that flag to true itself.
                    AuthenticateUser(ref theLWUser, strAuthenticationType);
                }
                catch (Exception Ex)
                {

                    // This inner handler catches every exception, service faults included. The
                    // outer reconnect handlers therefore see only errors from the validation
                    // branch below, and that branch still runs after a failure here.
                    LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " AuthWithoutLogonForm", Error.LOG_TYPE.NONE.ToString());
                }


                if (LogonInfo.IsUserValidated)
                {
                    // DialogResult is set before the instance check, so it stays OK even when a
                    // second instance causes the early return.
                    DialogResult = DialogResult.OK;

                    // Session management is skipped when the running program is "LSESSION6.EXE".
                    // The name is compared after trimming, without regard to case.
                    if (!LWSessionManagement.ApplicationName.Trim().ToUpperInvariant().Equals("LSESSION6.EXE"))
                    {
                        // A new session object is created for the validated database. If it
                        // reports another instance, the method shows a message and returns without
                        // flushing the error file.
                        Session = new LWSessionManagement(LogonInfo.DatabaseName);
                        if (Session.IsInstanceAlreadyRunning)
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "One instance of application is already running"), Localize.GetLocalText(0, "Session Management"));
                            return;
                        }

                        // Errors that were written to files under the application base directory
                        // are moved to the database only after a validated logon.
                        LWErrorHandler.WriteErrorFromFileToDB(AppDomain.CurrentDomain.BaseDirectory);
                    }

                }
                else
                {
                    // A failed validation is only logged. DialogResult keeps whatever value it
                    // already had.
                    LWErrorHandler.LogErrorToFile("Error while authenticating user!", Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, this.Name, "AthenticateWithoutLogonform");
                }
            }
            catch(System.ServiceModel.FaultException<LWError> FaultEx)
            {
                // Here the recursive retry needs no return, because nothing follows this try
                // statement.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                }
                else
                {
                    LWError LWFaultException = FaultEx.Detail;
                    if (LWFaultException != null)
                    {
                        LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                            Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                            "Method:" + LWFaultException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                }
                else
                {
                    Authentication.LogError(FaultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    AthenticateWithoutLogonform(LogonUserName, LogonPassword, LogonDatabaseName, LogonLangID);
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:AthenticateWithoutLogonform, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception Ex)
            {
                LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " AuthWOForm", Error.LOG_TYPE.NONE.ToString());
            }
        }

        /// <summary>Check whether launch application user is logged on ot not .</summary>
        /// <returns>A boolean indicating whether user is logged on or not.</returns>
        /// 
        /// <remark>
        /// Input parameters: None </remark>
        private Boolean ISUserLoggedOn()
        {
            try
            {
                // The session service looks the workstation up, and the out parameter replaces
                // theLWUser with the stored user when a session is found.
                if (theSessionProxy.IsSessionRunning(LWSessionManagement.WorkStationID, out theLWUser))
                {
                    DatabaseName = theLWUser.DatabaseName;
                    UserInitials = theLWUser.UserInitials;
                    // The running session's database, initials and password are copied into the
                    // form's fields for later use by the rest of the form.
                    UserPassword = theLWUser.Password;
                    // The connection string is fetched only when it is still empty, so a value set
                    // earlier is kept.
                    if(string.IsNullOrEmpty(LogonInfo.ConnectionString))
                        LogonInfo.ConnectionString = theSessionProxy.GetConnectionString(DatabaseName);
                    DataBaseProperties.DataBase = DatabaseName;
                    LogonInfo.SelectedLanguageID = theLWUser.LanguageID;
                    // The type is fetched only when no earlier call, such as
                    // AthenticateWithoutLogonform, has already set it.
                    if (string.IsNullOrEmpty(strAuthenticationType))
                        strAuthenticationType = GetAuthenticationType();

                    // Only the "AD" type resolves an LDAP ID, by mapping it from the initials.
                    if (strAuthenticationType == "AD")
                    {
                        theLWUser.LDAPUserID = GetLDAPUserIDFromUserInitial(UserInitials);
                    }
                    // Application.Exit only asks the message loops to stop; it does not end this
                    // method, so the explicit return false is what stops further work.
                    if (!CheckLicense(UserInitials, DatabaseName))
                    {
                        Application.Exit();
                        return false;
                    }

                    // The validated flag is read only after SetLogonInfoPropertyValues and SetTime
                    // have run on the session's user.
                    SetLogonInfoPropertyValues(theLWUser);

                    SetTime();

                    if (LogonInfo.IsUserValidated) // Added to introduce multi-session check.
                    {
                        // If AddSession fails, the failure is logged to the database and the
                        // method returns false, without a dangling-session check.
                        if (!AddSession())
                        {
                            LWErrorHandler.LogErrorToDB("ErrorAddingSession", Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                            Error.LOG_TYPE.NONE.ToString(), Environment.UserName, DatabaseName, LWSessionManagement.WorkStationID, "6.4",
                            "IsUserLoggedOn", "Method:");

                            return false;
                        }

                        // Session is non-null only if it was created earlier, for example by
                        // AthenticateWithoutLogonform. A dangling session sends the user through
                        // the logon flow again, as if none were running.
                        if (Session != null && Session.IsSessionDangling)
                        {
                            if (HideLanguageListBox)
                            {
                                this.LanguageGroupBox.Visible = false;
                                this.LanguageListBox.Visible = false;
                            }
                            if (LogonInfo.IsLogonForm)
                            {
                                this.TopMost = true;
                                // ShowDialog blocks until the form closes, and the result is false
                                // whatever the user does in the dialog.
                                this.ShowDialog();
                                return false;
                            }
                            else
                            {
                                // The login handler is called directly with null event arguments,
                                // so it must work without them. The dangling session is then
                                // logged and false is returned.
                                LoginButton_Click(this, null);
                                this.TopMost = true;

                                LWErrorHandler.LogErrorToDB("ErrorAddingSession: Dangling Session", Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                                Error.LOG_TYPE.NONE.ToString(), Environment.UserName, DatabaseName, LWSessionManagement.WorkStationID, "6.4",
                                "IsUserLoggedOn", "Method:");

                                return false;
                            }
                        }
                    }
                    else
                    {
                        // An unvalidated user is only logged here, and the method still returns
                        // true because a session was found.
                        LWErrorHandler.LogErrorToDB("IsUserLoggedOn: IsUserValidated: False" + LWSessionManagement.WorkStationID + ":" + theLWUser.UserInitials, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                        Error.LOG_TYPE.NONE.ToString(), Environment.UserName, DatabaseName, LWSessionManagement.WorkStationID, "6.4",
                        "IsUserLoggedOn", "Method:");
                    }

                    return true;
                }
                else
                {
                    // No running session: the language list may be hidden, and then the same
                    // form-or-button choice as for a dangling session is made.
                    if (HideLanguageListBox)
                    {
                        this.LanguageGroupBox.Visible = false;
                        this.LanguageListBox.Visible = false;
                    }

                    if (LogonInfo.IsLogonForm)
                    {
                        this.TopMost = true;
                        this.ShowDialog();
                        return false;
                    }
                    else
                    {
                        LoginButton_Click(this, null);
                        this.TopMost = true;
                        return false;
                    }
                }
            }
            catch (FaultException<LWError> FaultEx)
            {
                // A typed fault from the session service gets no reconnect. It is logged when it
                // has a detail, and control falls through to the final false.
                LWError LWFaultException = FaultEx.Detail;
                if (LWFaultException != null)
                {
                    LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                        Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                        "Method:" + LWFaultException.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException FaultEx)
            {
                // The session proxy is reconnected here, not the authentication proxy. The
                // recursive call is a full second check.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // The recursive retry's result is this call's result.
                    return ISUserLoggedOn();
                }
                else
                {
                    Authentication.LogError(FaultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:ISUserLoggedOn, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    return ISUserLoggedOn();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:ISUserLoggedOn, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException Ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    return ISUserLoggedOn();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:ISUserLoggedOn, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception Ex)
            {
                // Any other error is logged to file, and false is returned at once.
                LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " IsUserLoggedOn", Error.LOG_TYPE.NONE.ToString());
                return false;
            }
            // Reached after any handler that logged instead of returning, so every unrecovered
            // error ends as "not logged on".
            return false;
        }

        /// <summary>Delete current session</summary>
        /// <param name="ApplicationName">Module name as string.</param>
        public void DeleteSession(string ApplicationName)
        {
            
            // With no session object, nothing is deleted and the keyboard and mouse hook handlers
            // stay attached.
            if (Session != null)
            {
                Session.DeleteSession(ApplicationName);
                HookManager.MouseClickExt -= HookManager_MouseClickExt;
                HookManager.KeyPress -= new KeyPressEventHandler(HookManager_KeyPress);
            }
            

        }

        /// <summary>Cleans up the wcf services at the client</summary>
        private void CleanUpClient()
        {
            try
            {
                // Each proxy is disposed in its own try, so an error on one does not skip the
                // others. A faulted proxy is left alone, because disposing a faulted WCF channel
                // throws, and its field keeps its reference.
                if (theAuthenticationProxy != null && ((ICommunicationObject)theAuthenticationProxy).State != CommunicationState.Faulted)
                {
                    ((IDisposable)theAuthenticationProxy).Dispose();
                    // The field is cleared only after a successful dispose, so a later call does
                    // not dispose it twice.
                    theAuthenticationProxy = null;
                }
            }
            catch (FaultException<LWError> FaultEx)
            {
                LWError LWFaultException = FaultEx.Detail;
                if (LWFaultException != null)
                {
                    LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                        Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                        "Method:" + LWFaultException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException faultEx)
            {
                Authentication.LogError(faultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Authentication, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Authentication, ExceptionType:CommunicationException");
            }
            catch (Exception Ex)
            {
                LWErrorHandler.LogErrorToDB(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " CleanUpClient", Error.LOG_TYPE.NONE.ToString());
            }
            
            try
            {
                // The same check is made for the session proxy, independently of what happened to
                // the authentication proxy.
                if (theSessionProxy != null && ((ICommunicationObject)theSessionProxy).State != CommunicationState.Faulted)
                {
                    ((IDisposable)theSessionProxy).Dispose();
                    theSessionProxy = null;
                }
            }
            catch (FaultException<LWError> FaultEx)
            {
                LWError LWFaultException = FaultEx.Detail;
                if (LWFaultException != null)
                {
                    LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                        Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                        "Method:" + LWFaultException.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException faultEx)
            {
                Authentication.LogError(faultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Session, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:Session, ExceptionType:CommunicationException");
            }
            catch (Exception Ex)
            {
                LWErrorHandler.LogErrorToDB(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " Cleeanupclient2", Error.LOG_TYPE.NONE.ToString());
            }
            
            try
            {
                // The license proxy follows the same rule: it is disposed and cleared only when it
                // is not faulted.
                if (theLicenseProxy != null && ((ICommunicationObject)theLicenseProxy).State != CommunicationState.Faulted)
                {
                    ((IDisposable)theLicenseProxy).Dispose();
                    theLicenseProxy = null;
                }
            }
            catch (FaultException<LWError> FaultEx)
            {
                LWError LWFaultException = FaultEx.Detail;
                if (LWFaultException != null)
                {
                    LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                        Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                        "Method:" + LWFaultException.MethodName + ", ServiceName:License, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException faultEx)
            {
                Authentication.LogError(faultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:License, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException Ex)
            {
                Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:CleanUpClient, ServiceName:License, ExceptionType:CommunicationException");
            }
            catch (Exception Ex)
            {
                LWErrorHandler.LogErrorToDB(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " ClieanUpClient3", Error.LOG_TYPE.NONE.ToString());
            }
        }

        /// <summary>Populate the database list based on the user initials and filter the results based on current workstation name.</summary>

        private void FillDatabaseList()
        {
            try
            {
                // The list is asked for using the Windows account name, not the typed user name.
                // The workstation is registered only after the list call succeeds.
                string[] sArrDataBase = theAuthenticationProxy.GetDatabaseListForUser(Environment.UserName);
                theAuthenticationProxy.AddWorkStationToList(LogonInfo.WorkStationName);
                // An empty array leaves the list box as it was, and flow goes on to the
                // last-selected lookup.
                if (sArrDataBase.Length > 0)
                {
                    // A single database is selected and both list controls are hidden. The return
                    // skips the last-selected lookup, since there is nothing else to pick.
                    if (sArrDataBase.Length == 1)
                    {
                        DataBaseListBox.Items.Add(sArrDataBase[0]);
                        DataBaseListBox.SelectedItem = sArrDataBase[0];
                        this.DataBaseListBox.Visible = false;
                        this.DatabaseGroupBox.Visible = false;
                        // This is a static flag, so it stays set for any later LogonForm in the
                        // same process.
                        LogonForm.HideDatabaseListBox = true;
                        return;
                    }
                    else
                        this.DataBaseListBox.Items.AddRange(sArrDataBase);
                }
                
            }
            catch (FaultException<LWError> FaultEx)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    // The retry runs the whole method, including its own last-selected lookup.
                    // This frame then runs that lookup once more after the catch.
                    FillDatabaseList();
                }
                else
                {
                    LWError LWFaultException = FaultEx.Detail;
                    if (LWFaultException != null)
                    {
                        LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                            Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                            "Method:" + LWFaultException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException FaultEx)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    FillDatabaseList();
                }
                else
                {
                    Authentication.LogError(FaultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:FillDatabaseList, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    FillDatabaseList();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:FillDatabaseList, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    FillDatabaseList();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:FillDatabaseList, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception Ex)
            {
                LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " FillDatabaseList", Error.LOG_TYPE.NONE.ToString());
            }

            // Runs after a list of several databases, after an empty list and after any handled
            // error, so a stored choice can still be applied.
            GetLastSelectedDatabaseName();
        }

        /// <summary>Gets the last selected database name.</summary>
        private void GetLastSelectedDatabaseName()
        {
            string sDBName = string.Empty;
            try
            {
                // The stored choice is looked up by Windows account name, and the result may be
                // null.
                sDBName = theAuthenticationProxy.GetLastSelectedDatabaseName(Environment.UserName);
                if (LogonInfo.IsLogonForm)
                {
                    // On the logon form, the first list item whose text matches after ToUpper is
                    // selected; for example, stored "sales" selects "SALES". With no match, the
                    // selection is left unchanged.
                    for (int i = 0; i < DataBaseListBox.Items.Count; i++)
                    {
                        if (sDBName != null && DataBaseListBox.Items[i].ToString().ToUpper() == sDBName.ToUpper())
                        {
                            DataBaseListBox.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Without the form, the name goes straight into LogonInfo. A null answer
                    // leaves any earlier value in place.
                    if (sDBName != null)
                    {
                        LogonInfo.DatabaseName = sDBName;
                    }
                }
            }
            catch (FaultException<LWError> FaultEx)
            {
                // After a reconnect, the lookup is simply run again. It has no result to return,
                // because it works only through the list box or LogonInfo.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    GetLastSelectedDatabaseName();
                }
                else
                {
                    LWError LWFaultException = FaultEx.Detail;
                    if (LWFaultException != null)
                    {
                        LWErrorHandler.LogErrorToDB(LWFaultException.ErrorMessage, Error.SECURITY_LEVEL.LOW_WARNING.ToString(),
                            Error.LOG_TYPE.NONE.ToString(), LWFaultException.ApplicationName, LWFaultException.AssemblyName, LWFaultException.AssemblyVersion, LWFaultException.ClassName,
                            "Method:" + LWFaultException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException FaultEx)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    GetLastSelectedDatabaseName();
                }
                else
                {
                    Authentication.LogError(FaultEx, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:GetLastSelectedDatabaseName, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    GetLastSelectedDatabaseName();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:GetLastSelectedDatabaseName, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException Ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    GetLastSelectedDatabaseName();
                }
                else
                {
                    Authentication.LogError(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString(), Error.LOG_TYPE.NONE.ToString(), "LogonForm", "Method:GetLastSelectedDatabaseName, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception Ex)
            {
                // Other errors are logged to file only. The list selection or
                // LogonInfo.DatabaseName keeps its previous value.
                LWErrorHandler.LogErrorToFile(Ex, Error.SECURITY_LEVEL.LOW_WARNING.ToString() + " GetLastDB", Error.LOG_TYPE.NONE.ToString());
            }
        }
        #endregion

    }
}
