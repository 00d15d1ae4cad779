/*
 * Drives the logon dialog's service-backed steps: it fills and preselects the language list,
 * decides whether that list stays visible, resolves whether logon uses directory (AD) accounts or
 * the system's own, checks directory group membership over LDAP, and tears the session down when
 * the form closes. Almost every remote call is wrapped in the same catch chain: it asks
 * theConnectPlatformService to reconnect the faulted proxy, retries once if that succeeds, and
 * otherwise logs. The static LogonInfo is shared state. GetAuthenticationType writes the chosen
 * database into it, HideLanguageList can switch IsLogonForm off, and both change where later
 * methods read their database name from. FillLanguageList must bind the list before it subscribes
 * the selection handler and calls GetLastSelectedLanguage.
 */
namespace LWPlatform
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.DirectoryServices;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.Text;
    using System.Windows.Forms;
    using PRILETOR.LWALSContract;
    using PRILETOR.LWServiceDataContracts;
    using Microsoft.Practices.EnterpriseLibrary.Data;

    public partial class LogonForm : Form
    {
        #region Methods

        #region Initialize

        /// <summary>The Filllanguage list.</summary>
        private void FillLanguageList()
        {
            // Built locally and bound as the listbox's DataSource, with one display column and one
            // value column per language.
            DataTable dtLanguage = new DataTable();

            try
            {
                // These column names are the keys that DisplayMember and ValueMember use below, so
                // a rename must be made in both places.
                DataColumn dc_LangName = new DataColumn("LANGNAME");
                dtLanguage.Columns.Add(dc_LangName);

                dc_LangName = new DataColumn("LANGID");
                dtLanguage.Columns.Add(dc_LangName);

                List<LWLanguage> listLanguage = new List<LWLanguage>();
                // If GetLanguageList throws, control jumps to the catch chain before anything is
                // bound, so the listbox keeps whatever it had.
                listLanguage.AddRange(this.theAuthenticationProxy.GetLanguageList());

                DataRow new_row;
                foreach (var language in listLanguage)
                {
                    new_row = dtLanguage.NewRow();
                    new_row["LANGID"] = language.LanguageID;
                    new_row["LANGNAME"] = language.LanguageName;
                    dtLanguage.Rows.Add(new_row);
                }

                // An empty language list leaves the listbox unbound rather than binding an empty
                // table.
                if (dtLanguage.Rows.Count != 0)
                {
                    this.LanguageListBox.DataSource = dtLanguage;
                    // A DataColumn's ToString returns its ColumnName, so DisplayMember becomes
                    // "LANGNAME" and ValueMember becomes "LANGID".
                    this.LanguageListBox.DisplayMember = dtLanguage.Columns["LANGNAME"].ToString();
                    this.LanguageListBox.ValueMember = dtLanguage.Columns["LANGID"].ToString();
                }
            }
            catch (FaultException<LWError> exc)
            {
                // The catch blocks go from most derived to least: FaultException<LWError>, then
                // FaultException, CommunicationObjectFaultedException, and finally
                // CommunicationException. That way each failure reaches its closest handler. When
                // the reconnect helper returns true, the whole method runs again from the start
                // and builds a fresh table.
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.FillLanguageList();
                }
                else
                {
                    // Detail carries the server-side error record. Its application, assembly and
                    // class fields go into the database log. A null detail means nothing is
                    // logged.
                    LWError lstLWErrorException = exc.Detail;

                    if (lstLWErrorException != null)
                    {
                        LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.FillLanguageList();
                }
                else
                {
                    // A fault without a typed detail is logged through Authentication.LogError,
                    // with a fixed tag naming this method and the service.
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:FillLanguageList, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.FillLanguageList();
                }
                else
                {
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:FillLanguageList, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.FillLanguageList();
                }
                else
                {
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:FillLanguageList, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception e)
            {
                // Any other exception is only written to the file log, and no reconnect is tried.
                LWErrorHandler.LogErrorToFile(e, Error.SECURITY_LEVEL.confidential.ToString() + " FillLanguageList", Error.LOG_TYPE.error.ToString());
            }

            // This runs after the try and its catches, whether or not binding succeeded. Because
            // the handler is attached after the DataSource is set, the binding's own first
            // selection does not reach it. The SelectedIndex change made in
            // GetLastSelectedLanguage does reach it.
            this.LanguageListBox.SelectedIndexChanged += new EventHandler(this.LanguageListBox_SelectedIndexChanged);
            this.GetLastSelectedLanguage();
        }

        /// <summary>
        /// Calls the base Form disposal, which releases the form and its controls. It then forces a
        /// garbage collection and suppresses finalization of this object.
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
            GC.Collect();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Frame Close Life Cycle

        /// <summary>
        /// Runs the close-time teardown in a fixed order. It fetches the workstation's session
        /// process list, ends the listed processes in this Windows session, deletes the session on
        /// the session service and the site session on the license service, then does the local
        /// cleanup. Each remote step has its own try, so a handled failure in one does not stop the
        /// next. A failure raised inside a catch's retry escapes to the outer catch and skips the
        /// remaining steps.
        /// </summary>
        private void DeleteSession()
        {
            try
            {
                // Starts as an empty DataSet so that the variable is assigned on every path
                // through the catches below.
                DataSet CurrentDS = new DataSet();
                try
                {
                    // The session record is keyed by the workstation ID and the database name from
                    // LogonInfo.
                    CurrentDS = theSessionProxy.GetSessionProcessDataset(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                }
                catch (FaultException<LWError> exc)
                {
                    // After a successful reconnect the same query is made once more. If that retry
                    // throws, the sibling catches do not handle it, and it goes to the outer
                    // catch.
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        CurrentDS = theSessionProxy.GetSessionProcessDataset(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        LWError lstLWErrorException = exc.Detail;

                        if (lstLWErrorException != null)
                        {
                            LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        CurrentDS = theSessionProxy.GetSessionProcessDataset(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        CurrentDS = theSessionProxy.GetSessionProcessDataset(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        CurrentDS = theSessionProxy.GetSessionProcessDataset(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }

                // Each row of the first table names a process in its first column.
                if (CurrentDS.Tables[0].Rows.Count > 0)
                {
                    // SessionId is the Windows logon session of this process. Only processes in
                    // that same session are ended below, so other users' processes on a shared
                    // machine are left alone.
                    Process m_CurrentProcess = Process.GetCurrentProcess();
                    long m_SessionID = m_CurrentProcess.SessionId;
                    string m_CurrentProcessName = m_CurrentProcess.ProcessName;
                    // A process with this name is never ended by the loop.
                    string strCurrProc = "LWDesktop_DotNet";

                    for (int i = 0; i < CurrentDS.Tables[0].Rows.Count; i++)
                    {
                        string procname = CurrentDS.Tables[0].Rows[i].ItemArray[0].ToString();
                        // string.Compare here is case-sensitive, so the row naming this process is
                        // skipped only when the case matches exactly.
                        if (string.Compare(m_CurrentProcessName, procname) != 0)
                        {
                            // GetProcessesByName expects the bare process name without an
                            // extension, and returns an empty array when nothing is running.
                            Process[] AllProcesses = Process.GetProcessesByName(procname);

                            // This exclusion is case-insensitive, unlike the self-check above.
                            if (!procname.Equals(strCurrProc, StringComparison.OrdinalIgnoreCase))
                            {
                                // Nothing is ended when the current process itself has the name
                                // checked here. Only the first match is examined. For example,
                                // with two running instances of a listed process, only
                                // AllProcesses[0] is considered, and it is ended only if its
                                // session matches.
                                if (AllProcesses.Length > 0 && !m_CurrentProcessName.Equals("VB6"))
                                {
                                    if (m_SessionID == AllProcesses[0].SessionId)
                                    {
                                        // Kill ends the process at once, without letting it save
                                        // or prompt.
                                        AllProcesses[0].Kill();
                                    }
                                }
                            }
                        }
                    }
                }
                // The server-side session is deleted only after the local processes have been
                // dealt with.
                try
                {
                    // The session type is sent in its string form, together with the workstation
                    // ID and database name used above.
                    theSessionProxy.DeleteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                }
                catch (FaultException<LWError> exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        theSessionProxy.DeleteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                    }
                    else
                    {
                        LWError lstLWErrorException = exc.Detail;

                        if (lstLWErrorException != null)
                        {
                            LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        theSessionProxy.DeleteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        theSessionProxy.DeleteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedSessionServiceIfFaulted(this.theSessionProxy))
                    {
                        theSessionProxy.DeleteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString());
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:Session, ExceptionType:CommunicationException");
                    }
                }

                // The license proxy is created on demand through the out parameter when it was
                // never connected.
                try
                {
                    if (this.theLicenseProxy == null)
                    {
                        theConnectPlatformService.ConnectLicenseService(out theLicenseProxy);
                    }

                    // Besides the session key, the license call also takes the user ID and the
                    // SessionConsumedBySite value from LogonInfo.
                    theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                }
                catch (FaultException<LWError> exc)
                {
                    // Same reconnect-then-retry-once rule as above, using the license service's
                    // own reconnect helper.
                    if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(this.theLicenseProxy))
                    {
                        theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                    }
                    else
                    {
                        LWError lstLWErrorException = exc.Detail;

                        if (lstLWErrorException != null)
                        {
                            LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:License, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(this.theLicenseProxy))
                    {
                        theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(this.theLicenseProxy))
                    {
                        theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedLicenseServiceIfFaulted(this.theLicenseProxy))
                    {
                        theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:CommunicationException");
                    }
                }

                // Local cleanup comes last. It is reached only if no exception escaped the earlier
                // steps.
                LWSessionManagement.DeleteLSessionExe();
            }
            catch (Exception ex)
            {
                // Any escaping failure is logged to file, so closing the form never sees an
                // exception from this method.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString() + " DeleteSession", Error.LOG_TYPE.error.ToString());
            }
        }

        #endregion

        #region Authentication

        /// <summary>The Getauthentication type.</summary>
        /// <returns>Returns a string value.</returns>
        private string GetAuthenticationType()
        {
            // The result is the override literal, "AD", the registry's AuthenticationType, or
            // empty if none of these applies or an error occurs first.
            string strDatabaseName = "";
            string strReturn = string.Empty;

            try
            {
                // On the logon form, the trimmed selected database is also written back to
                // LogonInfo.DatabaseName, which DeleteSession and others read. Without the form,
                // the existing LogonInfo value is used.
                if (LogonInfo.IsLogonForm)
                {
                    // With nothing selected, strDatabaseName stays empty and LogonInfo is left
                    // unchanged.
                    if (this.DataBaseListBox.SelectedItem != null)
                    {
                        strDatabaseName = this.DataBaseListBox.SelectedItem.ToString();
                        strDatabaseName = strDatabaseName.Trim();
                        LogonInfo.DatabaseName = strDatabaseName;
                    }
                }
                else
                {
                    strDatabaseName = LogonInfo.DatabaseName;
                }

                // InitializeSyscfgValues is called only while theLWWorkstationException is still
                // null, with the Windows user and the chosen database.
                if (this.theLWWorkstationException == null)
                {
                    this.InitializeSyscfgValues(Environment.UserName, strDatabaseName);
                }

                if (this.theAuthenticationProxy != null)
                {
                    // WorkStationID may hold several pipe-separated parts, and only the first is
                    // used as the machine name. For example, "PC01|X" gives "PC01".
                    string[] workstationList = LWSessionManagement.WorkStationID.Split(new char[] { '|' });

                    string machineName = string.Empty;

                    if (workstationList.Length > 0)
                    {
                        machineName = workstationList[0];
                    }
                    else
                    {
                        machineName = LWSessionManagement.WorkStationID;
                    }

                    // A workstation-level exception with code AUTHENTICATIONTYPE overrides the
                    // registry setting. A value of PRILETOR selects the system's own accounts, and
                    // any other value means AD. The code is compared case-insensitively, and only
                    // the first match is used.
                    LWWorkstationException authenticationTypeException = this.theAuthenticationProxy.GetWorkstationExceptionList(machineName, strDatabaseName).Where(we => (we.WSExceptionCode.ToUpper().Equals("AUTHENTICATIONTYPE"))).FirstOrDefault();

                    // With no matching exception, strReturn stays empty and the registry fallback
                    // below decides.
                    if (authenticationTypeException != null)
                    {
                        // ToUpper makes the comparison case-insensitive. Any value other than this
                        // literal maps to "AD".
                        if (authenticationTypeException.WSRegistryValue.ToUpper().Equals("PRILETOR"))
                        {
                            strReturn = "PRILETOR";
                        }
                        else
                        {
                            strReturn = "AD";
                        }
                    }
                }

                // The registry value is used only when no workstation override was found, and only
                // if the registry object exists.
                if (string.IsNullOrEmpty(strReturn) && this.theLWRegistry != null)
                {
                    strReturn = this.theLWRegistry.AuthenticationType;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings, and whatever strReturn held at that point is
                // returned.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.warning.ToString());
            }

            return strReturn;
        }

        /// <summary>The Is valid user.</summary>
        /// <returns>Returns a boolean value.</returns>
        private bool IsValidUser()
        {
            // RootDSE is read only for defaultNamingContext, the domain's base DN, which then
            // roots the user search.
            DirectoryEntry dirEntry = new DirectoryEntry("LDAP://RootDSE");

            string base_dn = dirEntry.Properties["defaultNamingContext"].Value.ToString();
            dirEntry.Dispose();
            // No credentials are passed, so this bind uses the current Windows identity.
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + base_dn);
            DirectorySearcher mySearcher = new DirectorySearcher(entry);
            mySearcher.SearchRoot = entry;
            // The Windows user name is escaped so that characters such as * or ( cannot change the
            // filter.
            mySearcher.Filter = string.Format("(samAccountName={0})", EscapeLdapFilterValue(Environment.UserName));
            // Subtree scope searches the whole domain below the base DN.
            mySearcher.SearchScope = SearchScope.Subtree;
            try
            {
                // FindOne returns null when no account matches the filter.
                SearchResult result = mySearcher.FindOne();
                // An empty configured group name makes the check fail before any membership is
                // examined.
                string strADHierarchy = GetLWRegGroupname();

                if (strADHierarchy.CompareTo("") == 0)
                {
                    return false;
                }

                bool myGroup = false;
                // memberOf values are distinguished names, for example
                // "CN=Sales,OU=Groups,DC=corp,DC=local".
                ResultPropertyValueCollection memberOf = result.Properties["memberOf"];
                if (memberOf.Count > 0)
                {
                    foreach (object usergroup in memberOf)
                    {
                        // Pulls the first RDN value: split on '=' and take [1] to get "Sales,OU",
                        // then split on ',' and take [0] to get "Sales". That is compared with the
                        // configured group, ignoring case and surrounding spaces. A value without
                        // '=' throws, and the catch below turns that into false.
                        if (usergroup.ToString().Split(new char[] { '=' })[1].Split(new char[] { ',' })[0].Trim().Equals(strADHierarchy.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            myGroup = true;
                            break;
                        }
                    }
                } if (result != null & myGroup)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any directory failure, such as an unreachable server or a missing attribute, is
                // logged and treated as not valid.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString() + " IsValidUser", Error.LOG_TYPE.error.ToString());
                return false;
            }
        }

        /// <summary>
        /// Same membership test as the parameterless overload, but the directory is bound with the
        /// supplied credentials and the supplied account is searched. A rejected bind surfaces as
        /// an exception from FindOne and yields false. Only a successful check clears
        /// LogonForm.IsTimeOut.
        /// </summary>
        private bool IsValidUser(string username, string password)
        {
            string TempDomain = Environment.UserDomainName;

            DirectoryEntry dirEntry = new DirectoryEntry("LDAP://RootDSE");
            string base_dn = dirEntry.Properties["defaultNamingContext"].Value.ToString();
            dirEntry.Dispose();

            // The supplied user name and password authenticate the LDAP bind itself.
            DirectoryEntry entry = new DirectoryEntry("LDAP://" + base_dn, username, password);
            DirectorySearcher mySearcher = new DirectorySearcher(entry);
            mySearcher.SearchRoot = entry;
            // This searches for the typed user name rather than the Windows user.
            mySearcher.Filter = string.Format("(samAccountName={0})", EscapeLdapFilterValue(username));
            mySearcher.SearchScope = SearchScope.Subtree;
            try
            {
                SearchResult result = mySearcher.FindOne();
                string strADHierarchy = GetLWRegGroupname();

                if (strADHierarchy.CompareTo("") == 0)
                {
                    return false;
                }

                bool myGroup = false;
                ResultPropertyValueCollection memberOf = result.Properties["memberOf"];
                if (memberOf.Count > 0)
                {
                    foreach (object usergroup in memberOf)
                    {
                        if (usergroup.ToString().Split(new char[] { '=' })[1].Split(new char[] { ',' })[0].Trim().Equals(strADHierarchy.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            myGroup = true;
                            break;
                        }
                    }
                } if (result != null & myGroup)
                {
                    // The static IsTimeOut flag is cleared only on success. A failed check leaves
                    // it as it was.
                    LogonForm.IsTimeOut = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The log tag differs from the other overload's so the two can be told apart in
                // the file.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString() + " IsValidUser2", Error.LOG_TYPE.error.ToString());
                return false;
            }
        }

        /// <summary>Escapes the characters that have a meaning in an LDAP search filter.</summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // A null or empty value is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            // Each filter metacharacter becomes a backslash plus its two-digit hex code, and all
            // other characters are copied as they are. For example, "a*b" becomes "a\2ab". The
            // backslash itself is escaped too, so input cannot start an escape sequence of its
            // own.
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }

            return escaped.ToString();
        }

        /// <summary>The Getlwreg groupname.</summary>
        /// <returns>Returns a string value.</returns>
        private string GetLWRegGroupname()
        {
            // Returns the registry's AuthenticationGroup. If the registry object is missing or
            // reading it fails, the result is empty, which makes both IsValidUser overloads return
            // false.
            string returnValue = string.Empty;

            try
            {
                if (this.theLWRegistry != null)
                {
                    returnValue = this.theLWRegistry.AuthenticationGroup;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.info.ToString());
            }

            return returnValue;
        }
        #endregion

        #region Language List

        /// <summary>The Hidelanguage list.</summary>
        private void HideLanguageList()
        {
            // DBValue holds the per-user override and RegValue the service-wide setting. Either
            // can stay null.
            object DBValue = null;
            object RegValue = null;

            try
            {
                // Takes the first entry whose UserID equals the Windows user name exactly and
                // whose RegistryException is "HideLanguage".
                LWUserException hideLanguageException = this.theLWUserExceptionList.FirstOrDefault(u => u.UserID.Equals(Environment.UserName) && u.RegistryException.Equals("HideLanguage"));
                if (hideLanguageException != null)
                {
                    DBValue = hideLanguageException.RegistryValue;
                }

                try
                {
                    // The global setting comes from the authentication service, using the same
                    // reconnect-then-retry-once rule.
                    RegValue = this.theAuthenticationProxy.GetHideLanguageFromLWRegistry();
                }
                catch (FaultException<LWError> exc)
                {
                    if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                    {
                        RegValue = this.theAuthenticationProxy.GetHideLanguageFromLWRegistry();
                    }
                    else
                    {
                        LWError lstLWErrorException = exc.Detail;

                        if (lstLWErrorException != null)
                        {
                            LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                        }
                    }
                }
                catch (FaultException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                    {
                        RegValue = this.theAuthenticationProxy.GetHideLanguageFromLWRegistry();
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:HideLanguageList, ServiceName:Authentication, ExceptionType:FaultException");
                    }
                }
                catch (CommunicationObjectFaultedException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                    {
                        RegValue = this.theAuthenticationProxy.GetHideLanguageFromLWRegistry();
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:HideLanguageList, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                    }
                }
                catch (CommunicationException exc)
                {
                    if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                    {
                        RegValue = this.theAuthenticationProxy.GetHideLanguageFromLWRegistry();
                    }
                    else
                    {
                        Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:HideLanguageList, ServiceName:Authentication, ExceptionType:CommunicationException");
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure here leaves RegValue null, so the visibility flag below is
                    // not touched.
                    LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.info.ToString());
                }

                // Decision table. With RegValue null, HideLanguageListBox keeps its value. Without
                // a user override, registry 0 shows the list and anything else hides it. With an
                // override, the list is shown only when the user value is 0 and the registry is -1
                // or 0. For example, registry 1 with user 0 hides it, registry -1 with user 0
                // shows it, and registry 0 with user 1 hides it. A non-numeric value throws
                // FormatException into the outer catch and leaves the flag unchanged.
                if (RegValue != null)
                {
                    if (DBValue == null)
                    {
                        if (Convert.ToInt32(RegValue.ToString()) == 0 && DBValue == null)
                        {
                            HideLanguageListBox = false;
                        }
                        else
                        {
                            HideLanguageListBox = true;
                        }
                    }
                    else
                    {
                        if (Convert.ToInt32(RegValue.ToString()) == -1 && ((Convert.ToInt32(DBValue.ToString())) == 0))
                        {
                            HideLanguageListBox = false;
                        }
                        else if (Convert.ToInt32(RegValue.ToString()) == 0 && Convert.ToInt32(DBValue.ToString()) == 0)
                        {
                            HideLanguageListBox = false;
                        }
                        else
                        {
                            HideLanguageListBox = true;
                        }
                    }
                }

                // When the language list stays visible but the database list is hidden, the
                // language group is moved to a fixed position.
                if (!HideLanguageListBox & HideDatabaseListBox)
                {
                    this.ResetLanguageListboclocation();
                }

                // When both lists are hidden and logon is AD with single sign-on, IsLogonForm is
                // switched off. GetAuthenticationType and GetLastSelectedLanguage then read the
                // database from LogonInfo instead of the controls.
                if (HideDatabaseListBox & HideLanguageListBox & strAuthenticationType == "AD" & SingleSignOn)
                {
                    LogonInfo.IsLogonForm = false;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.info.ToString());
            }
        }

        /// <summary>The Resetlanguage listboclocation.</summary>
        private void ResetLanguageListboclocation()
        {
            // Fixed pixel values: the group box at (287,102) sized 184×150, and the list box at
            // (17,19) sized 152×108.
            this.LanguageGroupBox.Location = new System.Drawing.Point(287, 102);
            this.LanguageGroupBox.Size = new System.Drawing.Size(184, 150);
            this.LanguageListBox.Location = new System.Drawing.Point(17, 19);
            this.LanguageListBox.Size = new System.Drawing.Size(152, 108);
        }

        /// <summary>The Get selected language.</summary>
        private void GetLastSelectedLanguage()
        {
            // langID is filled by the service through the ref argument.
            int langID = 0;
            string LanguageName = string.Empty;

            try
            {
                // Nothing happens without a database selection, even when IsLogonForm is off and
                // the database comes from LogonInfo.
                if (this.DataBaseListBox.SelectedItem != null)
                {
                    if (LogonInfo.IsLogonForm)
                    {
                        // On the form, the stored language is looked up for the selected database.
                        // Otherwise the lookup uses LogonInfo.DatabaseName.
                        LanguageName = this.theAuthenticationProxy.GetLastSelectedLanguage(Environment.UserName, Convert.ToString(this.DataBaseListBox.SelectedItem), ref langID);
                    }
                    else
                    {
                        LanguageName = this.theAuthenticationProxy.GetLastSelectedLanguage(Environment.UserName, LogonInfo.DatabaseName, ref langID);
                    }

                    if (LogonInfo.IsLogonForm )
                    {
                        // The list is only adjusted when it already has a selection and a name
                        // came back. FindString does a case-insensitive prefix match and returns
                        // the first hit, or -1, which clears the selection. Setting SelectedIndex
                        // raises SelectedIndexChanged into the handler attached in
                        // FillLanguageList.
                        if (this.LanguageListBox.SelectedIndex >= 0 && !string.IsNullOrEmpty(LanguageName))
                        {
                            int index = this.LanguageListBox.FindString(LanguageName.Trim());
                            this.LanguageListBox.SelectedIndex = index;
                        }
                    }
                    else
                    {
                        // Without the form, the stored ID goes straight into
                        // LogonInfo.SelectedLanguageID. 97 is kept as is and any other ID is
                        // lowered by one, so 3 becomes 2.
                        if (langID == 97)
                        {
                            LogonInfo.SelectedLanguageID = langID;
                        }
                        else
                        {
                            LogonInfo.SelectedLanguageID = langID - 1;
                        }
                    }
                }
            }
            catch (FaultException<LWError> exc)
            {
                // After a successful reconnect, the whole lookup is run again from the start.
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.GetLastSelectedLanguage();
                }
                else
                {
                    LWError lstLWErrorException = exc.Detail;

                    if (lstLWErrorException != null)
                    {
                        LWErrorHandler.LogErrorToDB(lstLWErrorException.ErrorMessage, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), lstLWErrorException.ApplicationName, lstLWErrorException.AssemblyName, lstLWErrorException.AssemblyVersion, lstLWErrorException.ClassName, "Method:" + lstLWErrorException.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }
            }
            catch (FaultException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.GetLastSelectedLanguage();
                }
                else
                {
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:GetLastSelectedLanguage, ServiceName:Authentication, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.GetLastSelectedLanguage();
                }
                else
                {
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:GetLastSelectedLanguage, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException exc)
            {
                if (this.theConnectPlatformService.ReConnectedAuthenticationServiceIfFaulted(this.theAuthenticationProxy))
                {
                    this.GetLastSelectedLanguage();
                }
                else
                {
                    Authentication.LogError(exc, Error.SECURITY_LEVEL.confidential.ToString(), Error.LOG_TYPE.error.ToString(), "LogonForm", "Method:GetLastSelectedLanguage, ServiceName:Authentication, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Other failures are only logged to file, and the current selection is left as it
                // was.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.confidential.ToString() + " GetSelLang", Error.LOG_TYPE.error.ToString());
            }
        }
        #endregion

        #endregion

        #region Event Hilders

        /// <summary>The Logon form_ shown.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LogonForm_Shown(object sender, EventArgs e)
        {
            // Shown fires after the form is first displayed, when a control can take focus. When
            // the resume value equals "PROMPT_PW_USERID" in any case, the cursor is placed in the
            // user box.
            if (!string.IsNullOrEmpty(this.strSec_Resume_Proc_Value) && this.strSec_Resume_Proc_Value.ToUpperInvariant().Equals("PROMPT_PW_USERID"))
            {
                this.UserTextBox.Focus();
            }
        }
        #endregion
    }
}
