/*
 * Prepares the logon form for a chosen database and connects it to the platform services. When the
 * user picks a database, the selection handler loads registry, workstation-exception and
 * user-exception settings through the authentication proxy. It then decides whether single sign-on
 * applies, and on a passwordless domain logon it fills in and locks the credential boxes. The
 * other helpers connect the authentication, session and license services, check for a control
 * file, read the application spec, and refresh configuration keys. The service proxies and
 * platform connection that InitializeSingletonObject stores in fields are what the selection
 * handler and InitializeSyscfgValues call, and InitializeSyscfgValues does nothing while the
 * authentication proxy is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.ServiceModel;
using System.IO;
using System.Reflection;

using PRILETOR.LWServiceDataContracts;
using PRILETOR.LWALSContract;

namespace LWPlatform
{
    public partial class LogonForm : System.Windows.Forms.Form
    {
        #region "PrivateMethod"
        /// <summary>
        /// Runs on each database selection. Both boxes are unlocked and cleared first so that a
        /// locked single sign-on state from the previously selected database never carries over to
        /// the new one.
        /// </summary>
        private void DataBaseListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UserTextBox.ReadOnly = false;
            PasswordTextBox.ReadOnly = false;

            UserTextBox.Text = "";
            PasswordTextBox.Text = "";

            // The wait cursor is put back to the default after all the catch blocks, so it is
            // restored whether the body finishes or one of the handlers below catches an
            // exception.
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            String databaseName = "";
            // Holds the single sign-on flag from a workstation exception, or from the registry
            // when no workstation value exists; null means neither source supplied one.
            Object userException = null;
            try
            {
                // With no selected item the handler only toggles the cursor, leaving the boxes
                // empty and editable.
                if (DataBaseListBox.SelectedItem != null)
                {
                    databaseName = DataBaseListBox.SelectedItem.ToString();
                    databaseName = databaseName.Trim();

                    // Must run before the single sign-on decision, because it reloads
                    // theLWRegistry for the selected database, and the registry fallback below
                    // reads that field.
                    InitializeSyscfgValues(Environment.UserName, databaseName);

                    strAuthenticationType = GetAuthenticationType();
                    // The "PRILETOR" authentication type uses the product's own logon, so the
                    // single sign-on path is skipped and the user types credentials.
                    if (strAuthenticationType != "PRILETOR")
                    {
                        // Passed by ref, so userException stays null when the workstation has no
                        // exception setting for this database.
                        GetWorkStationExceptionSingleSignOn(ref userException, databaseName);
                        // No workstation value, so the registry's AuthenticationSingleSignOn is
                        // used and parsed with Convert.ToBoolean, which accepts only "True" or
                        // "False" in any case. If theLWRegistry is null, userException stays null,
                        // the ToString call throws, and the general catch at the end handles it.
                        if (userException == null)
                        {
                            if (theLWRegistry != null)
                            {
                                userException = theLWRegistry.AuthenticationSingleSignOn;
                            }

                            bSingleSignOn = Convert.ToBoolean(userException.ToString());
                        }
                        else
                        {
                            // A workstation value counts as on only when its text is exactly "1";
                            // for example "1" gives true, while "0" or "True" both give false.
                            if (userException.ToString() == "1")
                            {
                                bSingleSignOn = true;
                            }
                            else
                            {
                                bSingleSignOn = false;
                            }
                        }
                        if (userException != null)
                        {
                            if (bSingleSignOn)
                            {
                                // Passwordless domain authentication identifies the user by the
                                // Windows login name, which goes into both the initials and the
                                // LDAP ID.
                                theLWUser.UserInitials = Environment.UserName;
                                theLWUser.LDAPUserID = Environment.UserName;
                                theLWUser.DatabaseName = databaseName;

                                // Only the text before the first pipe is sent as the workstation
                                // ID; for example "PC01|x" becomes "PC01", and an ID without a
                                // pipe is used whole.
                                string[] workstationIDSplit = LWSessionManagement.WorkStationID.Split('|');
                                if (workstationIDSplit.Length > 0)
                                {
                                    theLWUser.WorkstationID = workstationIDSplit[0];
                                }
                                else
                                {
                                    theLWUser.WorkstationID = LWSessionManagement.WorkStationID;
                                }

                                // The user object is passed by ref, so the service can update it.
                                // On success the boxes show the login name and a fixed mask and
                                // are locked. On failure they stay empty and editable from the
                                // reset at the top.
                                if (theAuthenticationProxy.AuthenticateDomainUserWithoutPassword(ref theLWUser))
                                {
                                    UserTextBox.Text = Environment.UserName.Trim();
                                    PasswordTextBox.Text = "XXXXXXXX";

                                    UserTextBox.ReadOnly = true;
                                    PasswordTextBox.ReadOnly = true;
                                }
                            }
                            else
                            {
                                UserTextBox.ReadOnly = false;
                                PasswordTextBox.ReadOnly = false;
                            }
                        }
                    }
                    // Runs for every selected database, whether or not single sign-on was
                    // attempted or succeeded.
                    GetLastSelectedLanguage();
                }
            }
            catch (FaultException<LWError> ex)
            {
                // Each service catch asks the platform connection to reconnect the authentication
                // proxy. When that succeeds the whole handler reruns from the start with the same
                // arguments; otherwise the error is logged. FaultException<LWError> must come
                // before FaultException, and CommunicationObjectFaultedException before
                // CommunicationException, because the compiler rejects a catch for a base type
                // placed ahead of one of its derived types.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    DataBaseListBox_SelectedIndexChanged(sender, e);
                }
                else
                {
                    LWError lwErrorException;

                    // The server's error details travel in Detail. They are written to the
                    // database log only when present; a fault without details is dropped without
                    // logging.
                    lwErrorException = ex.Detail;
                    if (lwErrorException != null)
                    {
                        LWErrorHandler.LogErrorToDB(lwErrorException.ErrorMessage, Error.SECURITY_LEVEL.Medium.ToString(),
                                                 Error.LOG_TYPE.Error.ToString(), lwErrorException.ApplicationName, lwErrorException.AssemblyName,
                                                 lwErrorException.AssemblyVersion, lwErrorException.ClassName,
                                                 "Method:" + lwErrorException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    DataBaseListBox_SelectedIndexChanged(sender, e);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:DataBaseListBox_SelectedIndexChanged, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    DataBaseListBox_SelectedIndexChanged(sender, e);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:DataBaseListBox_SelectedIndexChanged, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    DataBaseListBox_SelectedIndexChanged(sender, e);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:DataBaseListBox_SelectedIndexChanged, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (System.Exception ex)
            {
                // Any other exception, including one rethrown from InitializeSyscfgValues, is
                // logged to file and reported to the user as no databases being available,
                // whatever its actual cause.
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(13055, "No Priletor databases available for user.") + " " + Localize.GetLocalText(0, "Exception") + ":" +  ex.Message, Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.File.ToString(), Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetEntryAssembly().GetName().Version.ToString(), this.GetType().Name, MethodInfo.GetCurrentMethod().Name);

                System.Windows.Forms.MessageBox.Show(Localize.GetLocalText(13055, "No Priletor databases available for user."), Localize.GetLocalText(9391, "PRILETOR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            // Runs once per call; a rerun started from a catch block restores the cursor itself
            // before returning here.
            this.Cursor = System.Windows.Forms.Cursors.Default;
        }

        //================================================================================
        // void TextBox_Enter
        //================================================================================
        // This function is responsal to Select all on each textbox when get focus
        //
        // INPUT:       object sender
        //              System.EventArg e
        //
        // RETURN:      none
        //================================================================================

        private void TextBox_Enter(object sender, System.EventArgs e)
        {
            // The cast throws InvalidCastException if this handler is attached to a control that
            // is not a TextBox; that case is only logged as a low-level warning.
            try
            {
                ((TextBox)sender).SelectAll();
            }
            catch (System.Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.Low.ToString(), Error.LOG_TYPE.Warning.ToString());
            }
        }

        //================================================================================
        // void InitializeSyscfgValues
        //================================================================================
        // This function is responsal to get the syscfg values from database
        //
        // INPUT:       string userName
        //              string databaseName
        //
        // RETURN:      none
        //================================================================================

        private void InitializeSyscfgValues(string userName, string databaseName)
        {
            // Fills theLWRegistry, theLWWorkstationException and theLWUserExceptionList for the
            // given user and database. When the proxy is null all three keep whatever values they
            // held before.
            try
            {
                if (theAuthenticationProxy != null)
                {
                    // The workstation exception is looked up by the text before the first pipe,
                    // matching the ID used for passwordless authentication in the selection
                    // handler.
                    string[] workstationIDSplit = LWSessionManagement.WorkStationID.Split('|');

                    // Get registry propertyies
                    theLWRegistry = theAuthenticationProxy.GetRegistryDetail(databaseName);

                    // Get workstation exception properties
                    if (workstationIDSplit.Length > 0)
                    {
                        theLWWorkstationException = theAuthenticationProxy.GetWorkstationException(workstationIDSplit[0]);
                    }
                    else
                    {
                        theLWWorkstationException = theAuthenticationProxy.GetWorkstationException(LWSessionManagement.WorkStationID);
                    }

                    // Get user exception properties
                    theLWUserExceptionList = new List<LWUserException>();
                    // The list is rebuilt on every call so user exceptions from an earlier
                    // selection never pile up; AddRange throws ArgumentNullException if the
                    // service returns null.
                    theLWUserExceptionList.AddRange(theAuthenticationProxy.GetUserException(userName));
                }
            }
            catch (System.ServiceModel.FaultException<LWError> ex)
            {
                // On a successful reconnect the whole load is repeated, so all three fields are
                // fetched again, not just the one whose call failed.
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                {
                    LWError lwErrorException;
                    lwErrorException = ex.Detail;
                    if (lwErrorException != null)
                    {
                        LWErrorHandler.LogErrorToDB(lwErrorException.ErrorMessage, Error.SECURITY_LEVEL.Medium.ToString(),
                                                 Error.LOG_TYPE.Error.ToString(), lwErrorException.ApplicationName, lwErrorException.AssemblyName,
                                                 lwErrorException.AssemblyVersion, lwErrorException.ClassName,
                                                 "Method:" + lwErrorException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                if (theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.Medium.ToString(),
                                                         Error.LOG_TYPE.Error.ToString(),
                                                         "LogonForm",
                                                         "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch
            {
                // Exceptions that are not service faults go back to the caller unchanged; the
                // selection handler's general catch then reports them.
                throw;
            }
        }

        //================================================================================
        // bool CheckControlFileExist
        //================================================================================
        // This function is responsal to checking if control file exist
        //
        // INPUT:       none
        //
        // RETURN:      bool
        //================================================================================

        private bool CheckControlFileExist()
        {
            // Stays true unless one of the three failure branches below clears it, and each of
            // those branches also shows a message box and writes a file log entry.
            bool isControlFileExist = true;  // default value should be true

            try
            {
                // Check if directory exist
                if (!Directory.Exists(LWAuthenticateUtility.FixPath(AppSpec.ControlFilePath)))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Path does not exist"), Localize.GetLocalText(0, "Logon Form"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Path does not exist"), Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.Information.ToString(), System.Windows.Forms.Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "LogonForm");
                    isControlFileExist = false;
                }
                else
                {
                    // The pattern matches files whose names begin with LE and end in .CTL. Only
                    // the first match is checked, and the order in which Directory.GetFiles
                    // returns matches is not guaranteed.
                    string[] dirs = Directory.GetFiles(LWAuthenticateUtility.FixPath(AppSpec.ControlFilePath), "LE*.CTL");
                    if (dirs.Length >= 1)
                    {
                        // Checks the first listed file again, so a file removed between the
                        // listing and this check is reported as missing.
                        if (!File.Exists(Convert.ToString(dirs[0])))
                        {
                            MessageBox.Show("Control file not found", "Logon Form", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            LWErrorHandler.LogErrorToFile("Control file not found", Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.Information.ToString(), System.Windows.Forms.Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "LogonForm");
                            isControlFileExist = false;
                        }   
                    }
                    else
                    {
                        MessageBox.Show("Control file not found", "Logon Form", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        LWErrorHandler.LogErrorToFile("Control file not found", Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.Information.ToString(), System.Windows.Forms.Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "LogonForm");
                        isControlFileExist = false;
                    }
                }
            }
            catch
            {
                // Exceptions from the file system calls, such as access being denied, are not
                // turned into false; they go up to the caller.
                throw;
            }

            return isControlFileExist;
        }

        //================================================================================
        // void ReadAppSpec
        //================================================================================
        // This function is responsal for checking appspec file is structured properly
        //
        // INPUT:       none
        //
        // RETURN:      none
        //================================================================================
        private void ReadAppSpec()
        {
            try
            {
                // A false result from AppSpec.ReadAppSpec opens the control-file selection dialog
                // modally, so this method returns only after the user closes it.
                if (AppSpec.ReadAppSpec() == false)    // if not able to read appspec file then show dialog
                {
                    frmSelectControlDialog control = new frmSelectControlDialog();
                    control.ShowDialog();
                }
             }
            catch
            {
                throw;
            }
        }


        //================================================================================
        // void RefreshConfigFile
        //================================================================================
        // This function is responsal for refreshing the config key values
        //
        // INPUT:       none
        //
        // RETURN:      none
        //================================================================================

        private void RefreshConfigFile()
        {
            try
            {
                // Config keys are rewritten only when LogonInfo requests a refresh; otherwise this
                // method does nothing.
                if (LogonInfo.IsConfigFileRefresh)
                {
                    ConfigFile configFile = new ConfigFile();
                    configFile.SetValue();
                }
            }
            catch
            {
                throw;
            }
        }

        //================================================================================
        // bool InitializeSingletonObject
        //================================================================================
        // This function is responsal for create the singleton object 
        //
        // INPUT:       none
        //
        // RETURN:      bool
        //================================================================================
        private bool InitializeSingletonObject()
        {
            try
            {
                // Connects the authentication, session and license services in that order against
                // the same server path. Each proxy is published to LogonInfo as soon as its own
                // connection succeeds.
                theConnectPlatformService = ConnectPlatformService.CreateInstance();
                if (theConnectPlatformService.ConnectAuthenticationService(LogonInfo.PlatformServerPath, string.Empty, out this.theAuthenticationProxy))
                {
                    LogonInfo.TheAuthenticationProxy = this.theAuthenticationProxy;
                }
                else
                {
                    // Stops at the first failed connection, so proxies connected before the
                    // failure stay published in LogonInfo even though the method returns false.
                    return false;
                }

                if (theConnectPlatformService.ConnectSessionService(LogonInfo.PlatformServerPath, string.Empty, out this.theSessionProxy))
                {
                    LogonInfo.TheSessionProxy = this.theSessionProxy;
                }
                else
                {
                    return false;
                }

                if (theConnectPlatformService.ConnectLicenseService(LogonInfo.PlatformServerPath, string.Empty, out this.theLicenseProxy))
                {
                    LogonInfo.TheLicenseProxy = this.theLicenseProxy;
                }
                else
                {
                    return false;
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from the connection calls is logged as a warning and turned into
                // false, so callers see only the boolean result.
                LWErrorHandler.LogErrorToFile(ex.Message, Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.Warning.ToString(), System.Windows.Forms.Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "InitializeSingletonObject");
                return false;
            }

            return true;
        }

        #endregion #Private Methods
    }
}
