/*
 * Holds the logon and session state of the running process in static members: user identity,
 * database and path settings, control-file license values, session limits and the authentication,
 * session and license service proxies. Most members are plain get/set pairs, so whatever the logon
 * code stores is what every later caller reads. A few members compute from that state:
 * WorkStationName builds a client identifier, CreateDatabase builds an OLE DB database,
 * GetCommandString rewrites SQL for ORACLE, and reading ActiveSessions first raises
 * GetActiveSessions. DatabaseType, DataPath and the proxies must therefore be set before the
 * members that use them are called.
 */
namespace LWPlatform
{
    using PRILETOR.LWALSContract;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Globalization;
    using System.IO;
    using System.Security.Principal;
    using System.Web;

    public static class LogonInfo
    {
        /// <summary>
        /// Raised through OnActive_Sessions each time ActiveSessions is read. Handlers run
        /// synchronously on the reading thread, and a handler that assigns ActiveSessions makes
        /// that same read return the new count.
        /// </summary>
        public static event Change GetActiveSessions;
        /// <summary>
        /// Starts false, so WorkStationName takes the Windows branch until IsWebAuthentication is
        /// set.
        /// </summary>
        private static bool boolIsWebAuthentication = false;        
        /// <summary>
        /// Starts true, unlike the other flags here, which start false.
        /// </summary>
        private static bool boolConfigFileRefresh = true;
        private static int totalChildRunningFromLWDesktop = 0;
        private static int iTotalLicenseCount = 0;
        /// <summary>
        /// Only hSec has an explicit initializer, but intUserID also starts at zero, the default
        /// for a static int.
        /// </summary>
        private static int intUserID, hSec = 0;
        private static bool boolUserValidated, isForceCheckIn = false;
        /// <summary>
        /// Starts at 1 rather than the default 0, so a read before any assignment returns 1.
        /// </summary>
        private static int currentChecksumVersionNumber = 1;
        private static string strUserInitials, strDatabaseName, strPassword, strDatabaseType, strDataPath,
                              strExePath, strTempPath, strUserPath, strSQCPath;
        private static string strControlFilePath;
        private static int intUniqueUserPathByID;
        private static string strLanguage;
        private static int intLanguageID;
        private static string strUserName;
        /// <summary>
        /// The interface-list properties return and store these arrays by reference, so changing an
        /// element through a returned array changes the stored list.
        /// </summary>
        private static string[] SingleComponentInterfaceList;
        private static string[] MultiComponentInterfaceList;
        private static string strSysMgrPassword;
        private static bool boolIsLogonForm;
        private static string strCompanyName;
        private static string strSysconfigConnectionString;
        /// <summary>
        /// Starts empty rather than null, so the parameterless CreateDatabase falls through to the
        /// session-proxy branch until a connection string is stored here.
        /// </summary>
        private static string strConnectionString = string.Empty;
        private static int intActiveSessions, intLaunchDelayTime;
        /// <summary>
        /// Stored and returned by reference through GetOptionCodeInfo; changes to the returned
        /// table's rows are seen by every later reader.
        /// </summary>
        private static DataTable OptCodeInfo;
        private static string strCtlOwnerName, strCtlSerialNumber, strCtlExpirationDate, strCtlNoLicensedOptions, strCtlDBType;
        private static string strPlatformServerPath, strPlatformServerPort;
        private static string strI18NFilePath;
        /// <summary>
        /// Written only by UpdateLastActivityTime, using local time.
        /// </summary>
        private static DateTime dtLastActivityUpdateTime;
        private static int systemTimeOutValue;
        private static int systemShutDownTimeValue;
        private static SessionType sessionType;        
        private static string strSite;
        private static string strSessionConsumeSite;
        private static int totalSiteLicense;
        private static int totalFloatingLicense;
        /// <summary>
        /// The session proxy is also used by both CreateDatabase overloads to look up a connection
        /// string by DatabaseName.
        /// </summary>
        private static ILWAuthentication theAuthenticationProxy;
        private static ILWSession theSessionProxy;
        private static ILWLicense theLicenseProxy;
        private static int intUniqueTempPathByID;
        private static string strUserEmailAddress;
        private static string ldapUserID;

        /// <summary>
        /// Signature of GetActiveSessions: it takes no arguments and returns nothing, so a handler
        /// must reach the count through the ActiveSessions property.
        /// </summary>
        public delegate void Change();

        public static string[] GetSCInterfaceList
        {
            get { return SingleComponentInterfaceList; }
            set { SingleComponentInterfaceList = value; }
        }
        
        public static string[] GetMCInterfaceList
        {
            get { return MultiComponentInterfaceList; }
            set { MultiComponentInterfaceList = value; }
        }

        public static string StrControlFilePath
        {
            get { return strControlFilePath; }
            set { strControlFilePath = value; }
        }
        public static int UserID
        {
            get
            {
                return intUserID;
            }
            set
            {
                intUserID = value;
            }
        }

        public static bool IsUserValidated
        {
            get { return boolUserValidated; }
            set { boolUserValidated = value; }

        }
        public static string SysconfigConnectionString
        {
            get { return strSysconfigConnectionString; }
            set { strSysconfigConnectionString = value; }
        }

        public static string SysMgrPassword
        {
            get { return strSysMgrPassword; }
            set { strSysMgrPassword = value; }
        }

        public static string SQCPath
        {
            get { return strSQCPath; }
            set { strSQCPath = value; }
        }        
        
        public static string UserInitials
        {
            get
            {
                return strUserInitials;
            }
            set
            {
                // Stores the initials trimmed and upper-cased with the invariant culture, so " ab
                // " is read back as "AB". Assigning null throws NullReferenceException from Trim.
                strUserInitials = value.Trim().ToUpperInvariant();
            }
        }
        public static bool IsLogonForm
        {
            get
            {
                return boolIsLogonForm;
            }
            set
            {
                boolIsLogonForm = value;
            }
        }

        public static string DatabaseName
        {
            get
            {
                return strDatabaseName;
            }
            set
            {
                strDatabaseName = value;
            }
        }
        public static string Password
        {
            get
            {
                return strPassword;
            }
            set
            {
                strPassword = value;
            }
        }
        public static string DatabaseType
        {
            get
            {
                return strDatabaseType;
            }
            set
            {
                strDatabaseType = value;
            }
        }
        public static string DataPath
        {
            get
            {
                return strDataPath;
            }
            set
            {
                strDataPath = value;
            }
        }
        public static string ExePath
        {
            get
            {
                return strExePath;
            }
            set
            {
                strExePath = value;
            }
        }
        public static string TempPath
        {
            get
            {
                return strTempPath;
            }
            set
            {
                strTempPath = value;
            }
        }
        public static string UserPath
        {
            get
            {
                return strUserPath;
            }
            set
            {
                strUserPath = value;
            }
        }
        public static int UniqueUserPathByID
        {
            get
            {
                return intUniqueUserPathByID;
            }
            set
            {
                intUniqueUserPathByID = value;
            }
        }
        public static string SelectedLanguage
        {
            get
            {
                return strLanguage;
            }
            set
            {
                strLanguage = value;
            }
        }
        public static int SelectedLanguageID
        {
            get
            {
                return intLanguageID;
            }
            set
            {
                intLanguageID = value;
            }
        }
        /// <summary>
        /// This function gets the workstation name based on the environment variable(web/windows)
        /// If it is web environment then it gets Session ID as the workstation id.
        /// 
        /// In Windows, add a token for the SIDs as a protection against the situations where 
        /// two or more user sessions of a terminal server are mapped to the same 
        /// client workstation name
        /// 
        /// One example would be when a publishing server enable applications are published through Citrix/RDP
        /// and the users access these then the there will be mulitple sessions through citrix or RDP but all of them
        /// will have the same workstation name because they are not connected directly to the server but through Citrix/RDP
        /// </summary>
        public static string WorkStationName
        {
            get
            {
                // The web branch returns before any Windows identity or environment variable is
                // read.
                if (IsWebAuthentication)
                {
                    // Needs a current HTTP request that has session state; HttpContext.Current is
                    // null outside a request.
                    return HttpContext.Current.Session.SessionID;
                }

                // Stays empty when no SID token can be built, and in that case no trailing
                // separator is added below.
                string tokens = string.Empty;
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                if (user != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // For a SID that has no account-domain part, AccountDomainSid is null and no
                    // token is built.
                    if (user.User.AccountDomainSid != null)
                    {
                        // Keeps only what follows the domain SID, without dashes. For the user SID
                        // S-1-5-21-100-200-300-1001, removing S-1-5-21-100-200-300 leaves -1001,
                        // which becomes 1001.
                        tokens = user.User.Value.Replace(Convert.ToString(user.User.AccountDomainSid), string.Empty).Replace("-", string.Empty).Trim();
                    }
                }

                if(!string.IsNullOrEmpty(tokens))
                {
                    // The token is prefixed with a pipe so that it can be appended directly after
                    // the machine or session part.
                    tokens = "|" + tokens;
                }                

                if (!string.IsNullOrEmpty(Environment.MachineName))
                {
                    // When CLIENTNAME is set, the client and session names are added, with #
                    // turned into _. For example, machine TS01, client PC7, session RDP-Tcp#3 and
                    // token 1001 give TS01|PC7|RDP-Tcp_3|1001. Without CLIENTNAME the result is
                    // TS01|1001. SESSIONNAME must be set whenever CLIENTNAME is, because Replace
                    // is called on it.
                    return Environment.MachineName + (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CLIENTNAME")) ? tokens : "|" + Environment.GetEnvironmentVariable("CLIENTNAME") + "|" + Environment.GetEnvironmentVariable("SESSIONNAME").Replace("#", "_") + tokens);
                }
                else
                {
                    // String concatenation treats a missing CLIENTNAME as empty, so in that case
                    // only the token, or an empty string, is returned.
                    return Environment.GetEnvironmentVariable("CLIENTNAME") + tokens;
                }
            }
        }
        public static string UserName
        {
            get
            {
                return strUserName;
            }
            set
            {
                strUserName = value;
            }
        }

        /// <summary>Whether the authentication type is Web-Authorization
        /// True if Web-Authorization Enabled
        /// False for Windos-Authorization
        /// </summary>
        public static bool IsWebAuthentication
        {
            get
            {
                return boolIsWebAuthentication;
            }
            set
            {
                boolIsWebAuthentication = value;
            }
        }

        public static string CompanyName
        {
            get
            {
                return strCompanyName;
            }
            set
            {
                strCompanyName = value;
            }
        }

        public static int ActiveSessions
        {
            get
            {
                // Handlers run before the field is read, so a count they store is the value
                // returned. With no handlers, the last assigned count is returned.
                OnActive_Sessions();
                return intActiveSessions;
            }
            set
            {
                intActiveSessions = value;
            }
        }

        public static void OnActive_Sessions()
        {
            // The null check makes raising the event a no-op when nothing has subscribed.
            if (GetActiveSessions != null)
            {
                GetActiveSessions();
            }
        }
        public static DataTable GetOptionCodeInfo
        {
            get
            {
                return OptCodeInfo;
            }
            set
            {
                OptCodeInfo = value;
            }
        }

        public static int TotalNoOfLicenses
        {
            get
            {
                return iTotalLicenseCount;
            }
            set
            {
                iTotalLicenseCount = value;
            }
        }

        public static string CtlOwnerName
        {
            get
            {
                return strCtlOwnerName;
            }
            set
            {
                strCtlOwnerName = value;
            }
        }

        public static string CtlSerialNumber
        {
            get
            {
                return strCtlSerialNumber;
            }
            set
            {
                strCtlSerialNumber = value;
            }
        }

        public static string CtlExpiryDate
        {
            get
            {
                return strCtlExpirationDate;
            }
            set
            {
                strCtlExpirationDate = value;
            }
        }

        public static string CtlNoLicensedOptions
        {
            get
            {
                return strCtlNoLicensedOptions;
            }
            set
            {
                strCtlNoLicensedOptions = value;
            }
        }

        public static string CtlDbType
        {
            get
            {
                return strCtlDBType;
            }
            set
            {
                strCtlDBType = value;
            }
        }

        public static bool IsConfigFileRefresh
        {
            get
            {
                return boolConfigFileRefresh;
            }
            set
            {
                boolConfigFileRefresh = value;

            }
        }
        
        public static string UserEmailAddress
        {
            get
            {
                return strUserEmailAddress;
            }
            set
            {
                // Trimmed and upper-cased with the invariant culture like UserInitials, so
                // comparisons against the stored address must use upper case. Assigning null
                // throws NullReferenceException.
                strUserEmailAddress = value.Trim().ToUpperInvariant();
            }
        }

        public static string LDAPUserID
        {
            get
            {
                return ldapUserID;
            }
            set
            {
                // Stored in the same normalized form, trimmed and upper-cased. Assigning null
                // throws NullReferenceException.
                ldapUserID = value.Trim().ToUpperInvariant();
            }
        }

        private static void EncryptDecryptConfigFile(bool blnProtect)
        {
            // With blnProtect true, the connectionStrings section is encrypted with this provider.
            // With false, the section is decrypted with whatever provider protected it.
            string strprotectByDefProvider = "RSAProtectedConfigurationProvider";

            Configuration strconfigFile = null;
            ConnectionStringsSection oConfigSection = null;
            try
            {
                //Retrieve .NET Application Configuration
                strconfigFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                if (strconfigFile != null)
                {
                    bool blnIsSaveConfigFile = false;
                    // The cast gives null when the configuration has no connectionStrings section,
                    // and then nothing is changed or saved.
                    oConfigSection = ((ConnectionStringsSection)strconfigFile.GetSection("connectionStrings"));
                    if (oConfigSection != null)
                    {
                        // A locked section is left as it is. The save flag stays false, so the
                        // file is not rewritten.
                        if (!oConfigSection.ElementInformation.IsLocked && !oConfigSection.SectionInformation.IsLocked)
                        {
                            if (blnProtect)
                            {
                                if (!oConfigSection.SectionInformation.IsProtected)
                                {
                                    blnIsSaveConfigFile = true;
                                    // Runs only when the section is not yet protected, so a second
                                    // call with true does not rewrite the file.
                                    oConfigSection.SectionInformation.ProtectSection(strprotectByDefProvider);
                                }
                            }
                            else
                            {
                                if (oConfigSection.SectionInformation.IsProtected)
                                {
                                    blnIsSaveConfigFile = true;
                                    // Runs only when the section is currently protected, so a
                                    // second call with false does not rewrite the file.
                                    oConfigSection.SectionInformation.UnprotectSection();
                                }
                            }
                        }

                        if (blnIsSaveConfigFile)
                        {
                            // ForceSave makes the section be written out with
                            // ConfigurationSaveMode.Modified even though only its protection
                            // changed.
                            oConfigSection.SectionInformation.ForceSave = true;
                            strconfigFile.Save(ConfigurationSaveMode.Modified);
                            // Drops the cached section, so the next ConfigurationManager read of
                            // connectionStrings loads the saved contents.
                            ConfigurationManager.RefreshSection("connectionStrings");
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures to open, change or save the configuration are logged with HIGH severity
                // and are not rethrown.
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.DATABASE.ToString());
            }
        }
        public static int LSession6LaunchDelayTime
        {
            get
            {
                return intLaunchDelayTime;
            }
            set
            {
                intLaunchDelayTime = value;
            }
        }

        public static string QueryDateTime(DateTime dateTime, string databaseType)
        {
            string functionResult = "";
            // Checks are case-insensitive through ToUpperInvariant. An unknown type returns an
            // empty string, and a null databaseType throws NullReferenceException before any
            // check.
            if (databaseType.ToUpperInvariant() == "MSACCESS")
            {
                // Access needs date literals enclosed in #, written month first in 24-hour time
                // with the invariant culture, so the output does not depend on the current
                // culture.
                functionResult = "#" + dateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            }
            if (databaseType.ToUpperInvariant() == "SQLSERVER")
            {
                functionResult = "'" + dateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            }
            if (databaseType.ToUpperInvariant() == "ORACLE")
            {
                // Oracle gets the same month-first text wrapped in to_date with a 24-hour format
                // mask, rather than the dd/MMM form used by LWAuthenticateUtility.QueryDateTime.
                functionResult = "to_date('" + dateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "','mm/dd/yyyy:hh24:mi:ss')";
            }
            return functionResult;
        }

        public static string GetCommandString(string str)
        {
            // DatabaseType must be set before this is called, because a null value throws here.
            // The comparison ignores case.
            if (DatabaseType.ToUpperInvariant() == "ORACLE")
            {
                return Replace(Replace(Replace(Replace(Replace(str, "[", "\""), "]", "\""), "ISNULL", "NVL"), "STR(", "TO_CHAR("), "SUBSTRING", "SUBSTR");
            }
            return str;
        }

        /// <summary>
        /// Replaces every occurrence of strFind from left to right, and replaced text is not
        /// searched again. For a[b] with find [ and replacement ", the first pass gives a" plus the
        /// rest b], which has no further match.
        /// </summary>
        private static string Replace(string strText, string strFind, string strReplace)
        {
            // The string overload of IndexOf compares using the current culture.
            int nPos = strText.IndexOf(strFind);
            string NewString = "";
            while (nPos != -1)
            {
                NewString = NewString + strText.Substring(0, nPos) + strReplace;

                strText = strText.Substring(nPos + strFind.Length);

                nPos = strText.IndexOf(strFind);
            }
            // Appends the text left after the last match. A text with no match is returned
            // unchanged, and an empty text gives an empty string.
            if (strText.Length > 0)
            {
                NewString = NewString + strText;
            }
            return NewString;
        }
        public static int TotalChildRunningFromLWDesktop
        {
            get
            {
                return totalChildRunningFromLWDesktop;
            }
            set
            {
                totalChildRunningFromLWDesktop = value;
            }
        }

        public static string PlatformServerPath
        {
            get
            {
                return strPlatformServerPath;
            }
            set
            {
                strPlatformServerPath = value;
            }
        }

        public static string PlatformServerPort
        {
            get
            {
                return strPlatformServerPort;
            }
            set
            {
                strPlatformServerPort = value;
            }
        }

        public static string I18NFilePath
        {
            get
            {
                return strI18NFilePath;
            }
            set
            {
                strI18NFilePath = value;
            }
        }

        /// <summary>
        /// Hierarchy security level value for production site installation.
        /// </summary>
        public static int HSec
        {
            get { return hSec; }
            set { hSec = value; }
        }
        /// <summary>
        /// Connection string property.
        /// </summary>
        public static string ConnectionString
        {
            get { return strConnectionString; }
            set { strConnectionString = value; }
        }

        /// <summary>
        /// This function is used to create the database object
        /// If connection string is blank then it returns null
        /// </summary>
        /// <returns>Database</returns>
        public static Database CreateDatabase(string strConnectionString)
        {
            Database database = null;
            try
            {
                // A null argument throws inside the try block, so the error is logged and null is
                // returned. A blank argument instead falls through to the proxy lookup.
                if (!string.IsNullOrEmpty(strConnectionString.Trim()))
                {
                    // OleDbFactory makes the database use the OLE DB provider, so the connection
                    // string must be in OLE DB form.
                    database = new GenericDatabase(strConnectionString, OleDbFactory.Instance);
                }
                else if (TheSessionProxy != null && !string.IsNullOrEmpty(DatabaseName))
                {
                    // Used only when no string is given and both the session proxy and
                    // DatabaseName are set. Otherwise null is returned without logging anything.
                    database = new GenericDatabase(TheSessionProxy.GetConnectionString(DatabaseName), OleDbFactory.Instance);
                }
            }
            catch (Exception exp)
            {
                // Errors from building the database or from the proxy call are logged with HIGH
                // severity, and the method returns null instead of throwing.
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.DATABASE.ToString());
            }
            return database;
        }
        /// <summary>
        /// This function is used to create the database object  
        /// </summary>
        /// <returns>Database</returns>
        public static Database CreateDatabase()
        {
            Database database = null;
            try
            {
                // The property and the field hold the same value, so the check and the constructor
                // below see the same string.
                if (!string.IsNullOrEmpty(ConnectionString))
                {
                    database = new GenericDatabase(strConnectionString, OleDbFactory.Instance);
                }
                else if (TheSessionProxy != null && !string.IsNullOrEmpty(DatabaseName))
                {
                    // Same fallback as the other overload: with no stored connection string, no
                    // proxy or no DatabaseName, the result is null.
                    database = new GenericDatabase(TheSessionProxy.GetConnectionString(DatabaseName), OleDbFactory.Instance);
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.DATABASE.ToString());
            }
            return database;
        }

        /// <summary>
        /// whats the logged in users system timeout value
        /// </summary>
        public static int SystemTimeOut
        {
            get
            {
                return systemTimeOutValue;
            }
            set
            {
                systemTimeOutValue = value;
            }
        }

        /// <summary>
        /// after what time the users system will be shut down based on sys timeout
        /// </summary>
        public static int SystemShutDownTime
        {
            get
            {
                return systemShutDownTimeValue;
            }
            set
            {
                systemShutDownTimeValue = value;
            }
        }

        /// <summary>
        /// To update last activity time
        /// </summary>
        public static void UpdateLastActivityTime()
        {
            // Takes the local clock time, not UTC.
            dtLastActivityUpdateTime = DateTime.Now;
        }

       
        /// <summary>
        /// Wheather sessions are to be forcefully logged off
        /// </summary>
        public static bool IsForceCheckIn
        {
            get
            {
                return isForceCheckIn;
            }
            set
            {
                isForceCheckIn = value;
            }
        }

        #region session based items


        public static SessionType Session_Type
        {
            get
            {
                return sessionType;
            }
            set
            {
                sessionType = value;
            }
        }

        #region site based session


        public static string UserSite
        {
            get
            {
                return strSite;
            }
            set
            {
                strSite = value;
            }
        }

        /// <summary>
        /// Total Enterprise Site Based License Count
        /// </summary>
        public static int TotalSiteLicense
        {
            get { return totalSiteLicense; }
            set { totalSiteLicense = value; }
        }


        /// <summary>
        /// Total Enterprise Floating License Count
        /// </summary>
        public static int TotalFloatingLicense
        {
            get { return totalFloatingLicense; }
            set { totalFloatingLicense = value; }
        }

        /// <summary>
        /// Floating Session Consumed by Sites
        /// </summary>
        public static string SessionConsumedBySite
        {
            get
            {
                return strSessionConsumeSite;
            }
            set
            {
                strSessionConsumeSite = value;
            }
        }

        #endregion


        #endregion

        /// <summary>
        ///LWDesktop Authentication Web Service Proxy Object
        /// </summary>
        public static ILWAuthentication TheAuthenticationProxy
        {
            // Holds whatever proxy the logon code assigned. Every member of this class that reads
            // it shares that single object.
            get { return LogonInfo.theAuthenticationProxy; }
            set { LogonInfo.theAuthenticationProxy = value; }
        }

        /// <summary>
        ///LWDesktop Session Web Service Proxy Object
        /// </summary>
        public static ILWSession TheSessionProxy
        {
            get { return LogonInfo.theSessionProxy; }
            set { LogonInfo.theSessionProxy = value; }
        }

        /// <summary>
        ///LWDesktop License Web Service Proxy Object
        /// </summary>
        public static ILWLicense TheLicenseProxy
        {
            get { return LogonInfo.theLicenseProxy; }
            set { LogonInfo.theLicenseProxy = value; }
        }

        /// <summary>
        /// To get Unique temporary path by ID
        /// </summary>
        public static int UniqueTempPathByID
        {
            get
            {
                return intUniqueTempPathByID;
            }
            set
            {
                intUniqueTempPathByID = value;
            }
        }

        /// <summary>
        /// Gets CAPA Reports Directory Path.
        /// </summary>
        /// <returns>CAPA Reports Directory Path.</returns>
        public static string GetCapaReportsDirectoryPath()
        {
            // DataPath must be set first; Path.Combine throws ArgumentNullException when it is
            // null. A DataPath of X:\Data gives X:\Data\Crystal\CAPA_Reports.
            return Path.Combine(DataPath, "Crystal", "CAPA_Reports");
        }

        /// <summary>
        /// Gets Custody Tracking Reports Directory Path.
        /// </summary>
        /// <returns>Custody Tracking Reports Directory Path.</returns>
        public static string GetCustodyTrackingReportsDirectoryPath()
        {
            // Built the same way as the CAPA path, so it ends in Crystal\CRYSTAL_CUSTODY under
            // DataPath.
            return Path.Combine(DataPath, "Crystal", "CRYSTAL_CUSTODY");
        }

        /// <summary>
        /// Gets Results Entry Reports Directory Path.
        /// </summary>
        /// <returns>Results Entry Reports Directory Path.</returns>
        public static string GetResultsEntryReportsDirectoryPath()
        {
            // Built the same way as the CAPA path, so it ends in Crystal\CRYSTAL_RESULTS under
            // DataPath.
            return Path.Combine(DataPath, "Crystal", "CRYSTAL_RESULTS");
        }


        /// <summary>
        /// Gets or sets Current Checksum Version Number.
        /// </summary>
        public static int CurrentChecksumVersionNumber
        {
            get
            {
                return currentChecksumVersionNumber;
            }
            set
            {
                currentChecksumVersionNumber = value;
            }
        }
    }

    
    /// <summary>
    /// Session types are bit flags: LogonForm ORs the allowed modes into one mask and tests the
    /// user's type against it. The numbers are the USERHEAD.USER_CLASS codes (2, 4, 8, 16; 8 is
    /// the default class), so each class name shares its value with the mode it needs.
    /// </summary>
    [Flags]
    public enum SessionType
    {
        /// <summary>
        /// No mode.
        /// </summary>
        None = 0,
        /// <summary>
        ///  Old Explorer Method of Launching LIMS
        /// </summary>
        EXPLORER = 0x0002,
        /// <summary>
        /// Login session.
        /// </summary>
        LOGIN = 0x0004,
        /// <summary>
        /// New LWDesktop
        /// </summary>
        DESKTOP = 0x0008,
        /// <summary>
        /// Automation session.
        /// </summary>
        AUTOMATION = 0x0010,

        // The mode names LogonForm passes in ("READ ONLY", "LOGIN", "FULL", "AUTOMATION").
        ReadOnly = EXPLORER,
        /// <summary>
        /// Login, Full and Automation reuse the values of LOGIN, DESKTOP and AUTOMATION, so each
        /// mode name equals its base flag.
        /// </summary>
        Login = LOGIN,
        Full = DESKTOP,
        Automation = AUTOMATION,

        // User classes read from USER_CLASS by the desktop logon.
        REPORT = EXPLORER,
        /// <summary>
        /// These class names share values with the modes, so a user class can be tested directly
        /// against a mode mask. For example, (ReadOnly | Full) is 10, and 10 &amp; ANALYTIC is 8,
        /// which is nonzero.
        /// </summary>
        NONBENCH = LOGIN,
        ANALYTIC = DESKTOP,
        ADMIN = AUTOMATION,

        // User classes read from USER_CLASS by the web logon.
        PUBLIC = EXPLORER,
        /// <summary>
        /// Several names share each value, so ToString on a SessionType value may return any one of
        /// those names. Compare values rather than names.
        /// </summary>
        NODELOCKED = LOGIN,
        FLOATER = DESKTOP,
        ALSONLY = AUTOMATION
    }    
}
