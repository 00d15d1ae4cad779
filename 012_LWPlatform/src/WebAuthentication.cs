/*
 * Runs the web logon flow. It reads the application spec from the web root and connects
 * authentication, session and license service proxies. It offers database and language lists,
 * checks a user against the authentication type set for the chosen database, and copies the user's
 * settings into its own properties and into the static LogonInfo. WebLogin calls IsUserValid
 * first, which fills theLWUser and LogonInfo, and only then runs the running-session check, the
 * name lookup and the site lookup. Most service calls catch communication faults, ask
 * ConnectPlatformService to reconnect the proxy and call themselves again; otherwise they log and
 * return a default.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Web;
using Microsoft.Practices.EnterpriseLibrary.Data;
using PRILETOR.LWServiceDataContracts;

using PRILETOR.LWALSContract;



namespace LWPlatform
{
    /// <summary>
    /// Holds one logon's results. Each public property wraps a private field with no checks, and
    /// WebLogin fills most of them after a successful check. The proxies are kept in fields and
    /// also published on LogonInfo, so other code sees the same connections.
    /// </summary>
    public class WebAuthentication
    {
        #region Global declarations

        /// <summary>
        /// Set and used only by GetUserName, which assigns it from LogonInfo.CreateDatabase on
        /// every call.
        /// </summary>
        private Database db;

        /// <summary>
        /// Created by WebLogin after a completed logon. DeleteSession uses it to write the logoff
        /// event and stop its timer, then sets it back to null, so a second DeleteSession skips
        /// that step.
        /// </summary>
        private LWSessionManagement Session;
        /// <summary>
        /// Set by InitializeSingletonObject. It stays null if connecting failed, and then
        /// IsUserValid, GetDatabaseList and GetLanguageList do no service work.
        /// </summary>
        private ILWAuthentication theAuthenticationProxy;
        /// <summary>
        /// Set by InitializeSingletonObject and set to null again in DeleteSession's finally block.
        /// After a logoff, every method that checks it for null returns its default.
        /// </summary>
        private ILWSession theSessionProxy;
        /// <summary>
        /// Set by InitializeSingletonObject. DeleteSession connects it again through
        /// ConnectPlatformService if it is null when the site session has to be removed.
        /// </summary>
        private ILWLicense theLicenseProxy;
        /// <summary>
        /// Created by each constructor and reused for every call. IsUserValid writes the typed
        /// initials, password and database into it and passes it by ref to the authentication
        /// service, which fills in the rest. WebLogin then copies its fields into this instance's
        /// properties.
        /// </summary>
        private LWUser theLWUser;
        private int intUserID = 0;
        private bool boolUserValidated;
        private string strUserInitials = null;
        private string strDatabaseName = null;
        private string strPassword = null;
        private string strDatabaseType = null;
        private string strDataPath = null;
        private string strExePath = null;
        private string strTempPath = null;
        private string strUserPath = null;
        private string strSQCPath = null;
        /// <summary>
        /// Folder mode for the user path, read by SetpathByID: 0 keeps the path, 1 appends
        /// Environment.UserName, 2 the user's initials, 3 the machine name.
        /// </summary>
        private int intUniqueUserPathByID;
        private string strLanguage;
        private int intLanguageID;
        private string strSysMgrPassword;
        private string strUserName;
        /// <summary>
        /// Set to true only by WebLogin, when the session service reports that this workstation
        /// already runs a session for the database. This class's own code never sets it back to
        /// false.
        /// </summary>
        private bool bIsSessionAlreadyRunning;
        private string strCtlSerialNumber;
        private string strI18NFilePath;
        /// <summary>
        /// Copied from LogonInfo.HSec at the end of a completed WebLogin.
        /// </summary>
        private int hSec;
        private string strCompanyName;
        private string strConnectionString;
        private DataSet dsDBInfo = new DataSet();
        private SessionType sessionType;
        /// <summary>
        /// Folder mode for the temp path. It uses the same 0 to 3 rules as intUniqueUserPathByID.
        /// </summary>
        private int intUniqueTempPathByID;
        /// <summary>
        /// The result of GetAuthenticationType for the database last passed to IsUserValid. "AD"
        /// and "LOCALGROUP" pick their own checks; any other value, including empty, uses the
        /// service's password check.
        /// </summary>
        private string strAuthenticationType;
        /// <summary>
        /// Loaded together with theLWWorkstationException by InitializeSyscfgValues.
        /// GetAuthenticationType reloads both only while theLWWorkstationException is null, so once
        /// an exception record exists, later calls keep the registry detail loaded for the first
        /// database.
        /// </summary>
        private LWRegistry theLWRegistry;
        /// <summary>
        /// The workstation exception record from the authentication service. It overrides the
        /// registry only when its database matches and its code is AUTHENTICATIONSINGLESIGNON.
        /// </summary>
        private LWWorkstationException theLWWorkstationException;
        /// <summary>
        /// Derived in InitializeSyscfgValues from the workstation exception value or from the
        /// registry's single sign-on setting.
        /// </summary>
        private bool bSingleSignOn;
        #endregion


        #region Constructor


        /// <summary>
        /// Sets up a logon page. Both out values are created empty first, so callers get non-null
        /// objects even when a proxy fails to connect and the constructor returns early. On a fresh
        /// instance strI18NFilePath is null, so the spec-reading block below runs every time.
        /// </summary>
        public WebAuthentication(out ArrayList databaseList, out DataTable dtLanguageList)
        {
            theLWUser = new LWUser();

            databaseList = new ArrayList();
            dtLanguageList = new DataTable();

            if (string.IsNullOrEmpty(I18NFilePath))
            {
                // MapPath of the application's virtual root gives its physical folder, and AppSpec
                // is read from there. The next lines read I18NFilePath and CompanyName from
                // LogonInfo after this call and after LWSerialInfoEx has run with the spec's
                // control file path.
                AppSpec.ReadAppSpec(HttpContext.Current.Request.MapPath(HttpContext.Current.Request.ApplicationPath));
                I18NFilePath = LogonInfo.I18NFilePath;
                LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true);
                CompanyName = LogonInfo.CompanyName;
            }

            // If any of the three service connections fails, the lists stay empty and
            // IsWebAuthentication is left unset.
            if (!InitializeSingletonObject())
            {
                return;
            }

            // Both lists come from the authentication service. Each returns an empty result rather
            // than throwing when a call fails and the proxy cannot be reconnected.
            databaseList = GetDatabaseList();
            dtLanguageList = GetLanguageList();

            // Reached only when all three proxies connected.
            LogonInfo.IsWebAuthentication = true;
        }

        /// <summary>
        /// Unlike the other constructor, this one ignores the result of InitializeSingletonObject
        /// and always sets IsWebAuthentication, so a caller cannot tell from construction whether
        /// the proxies are connected.
        /// </summary>
        public WebAuthentication()
        {
            theLWUser = new LWUser();
            AppSpec.ReadAppSpec(HttpContext.Current.Request.MapPath(HttpContext.Current.Request.ApplicationPath));
            // On failure, the proxies that did not connect stay null, and the methods that check
            // them return their defaults.
            InitializeSingletonObject();
            LogonInfo.IsWebAuthentication = true;

        }
        #endregion

        #region Public Methods

        public string UserName
        {
            get { return strUserName; }
            set { strUserName = value; }
        }


        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }


        public bool IsUserValidated
        {
            get { return boolUserValidated; }
            set { boolUserValidated = value; }
        }

        public string SysMgrPassword
        {
            get { return strSysMgrPassword; }
            set { strSysMgrPassword = value; }
        }

        public string SQCPath
        {
            get { return strSQCPath; }
            set { strSQCPath = value; }
        }


        public string UserInitials
        {
            get { return strUserInitials; }
            set { strUserInitials = value; }
        }


        public string DatabaseName
        {
            get { return strDatabaseName; }
            set { strDatabaseName = value; }
        }


        /// <summary>
        /// After WebLogin, holds the password as theLWUser carried it back from the authentication
        /// service, not the argument that was typed.
        /// </summary>
        public string Password
        {
            get { return strPassword; }
            set { strPassword = value; }
        }


        /// <summary>
        /// Text form of theLWUser.DatabaseType, produced with ToString by WebLogin.
        /// </summary>
        public string DatabaseType
        {
            get { return strDatabaseType; }
            set { strDatabaseType = value; }
        }


        public string DataPath
        {
            get { return strDataPath; }
            set { strDataPath = value; }
        }


        public string ExePath
        {
            get { return strExePath; }
            set { strExePath = value; }
        }


        public string TempPath
        {
            get { return strTempPath; }
            set { strTempPath = value; }
        }


        public string UserPath
        {
            get { return strUserPath; }
            set { strUserPath = value; }
        }

        public int UniqueUserPathByID
        {
            get { return intUniqueUserPathByID; }
            set { intUniqueUserPathByID = value; }
        }


        /// <summary>
        /// Filled by WebLogin from LogonInfo.SelectedLanguage, which is the trimmed result of
        /// Localize.GetLanguage for the chosen ID.
        /// </summary>
        public string SelectedLanguage
        {
            get { return strLanguage; }
            set { strLanguage = value; }
        }

        public int SelectedLanguageID
        {
            get { return intLanguageID; }
            set { intLanguageID = value; }
        }

        public bool IsSessionAlreadyRunning
        {
            get { return bIsSessionAlreadyRunning; }
            set { bIsSessionAlreadyRunning = value; }
        }

        public string CtlSerialNumber
        {
            get { return strCtlSerialNumber; }
            set { strCtlSerialNumber = value; }
        }

        /// <summary>
        /// Read at construction: if it is empty, the constructor reloads the spec and copies the
        /// path from LogonInfo.
        /// </summary>
        public string I18NFilePath
        {
            get { return strI18NFilePath; }
            set { strI18NFilePath = value; }
        }

        public string CompanyName
        {
            get { return strCompanyName; }
            set { strCompanyName = value; }
        }

        /// <summary>
        /// Uses the ASP.NET session ID as the workstation identity sent to the session service, so
        /// each browser session counts as its own workstation. It needs a live HttpContext with
        /// session state, or reading it throws.
        /// </summary>
        public string WorkStationID
        {
            get
            {
                return HttpContext.Current.Session.SessionID;
            }
        }

        public int HSec
        {
            get { return hSec; }
            set { hSec = value; }
        }

        public string ConnectionString
        {
            get { return strConnectionString; }
            set { strConnectionString = value; }
        }

        /// <summary>
        /// Set by SetUserSiteDetails from USER_CLASS. DeleteSession sends it as text to the session
        /// service; if SetUserSiteDetails never ran, it holds the enum's default value.
        /// </summary>
        public SessionType Session_Type
        {
            get { return this.sessionType; }
            set { this.sessionType = value; }
        }

        public int UniqueTempPathByID
        {
            get { return intUniqueTempPathByID; }
            set { intUniqueTempPathByID = value; }
        }

        #endregion


        #region Web Login



        /// <summary>
        /// Returns true both when the logon completed and when the user was valid but a session was
        /// already running; callers tell these apart with IsSessionAlreadyRunning. It returns false
        /// for failed credentials or when any exception reaches the catch, which logs it to file.
        /// </summary>
        public bool WebLogin(string Username, string Password, string Databasename, int LanguageId)
        {
            try
            {

                // theLWUser goes to the authentication service by ref, so it carries this language
                // ID with it.
                theLWUser.LanguageID = LanguageId;
                // A null Databasename throws here, and the catch turns that into a false result.
                DataBaseProperties.DataBase = Databasename.ToString();
                LogonInfo.SelectedLanguage = Localize.GetLanguage(LanguageId).Trim();
                LogonInfo.SelectedLanguageID = LanguageId;

                // AppSpec is read again, as in the constructors. ControlFilePath, used for the
                // serial number below, comes from it.
                AppSpec.ReadAppSpec(HttpContext.Current.Request.MapPath(HttpContext.Current.Request.ApplicationPath));

                // IsUserValid fills theLWUser and, on success, LogonInfo. The values copied below
                // depend on it having run first.
                if (IsUserValid(Username, Password, Databasename.ToString()))
                {
                    // The check is keyed on the browser session ID, a fixed application name and
                    // the database. Only when no session exists does the logon go on to fill this
                    // instance.
                    if (!theSessionProxy.IsApplicationSessionAllreadyStarted(this.WorkStationID, "WebTop", Databasename))
                    {


                        // This branch copies the user's settings from LogonInfo and theLWUser into
                        // this instance.
                        SelectedLanguage = LogonInfo.SelectedLanguage;
                        SelectedLanguageID = LogonInfo.SelectedLanguageID;
                        UserID = theLWUser.UserID;
                        UserInitials = theLWUser.UserInitials;
                        // The this. prefix is needed because the Password parameter hides the
                        // property.
                        this.Password = theLWUser.Password;
                        DatabaseType = theLWUser.DatabaseType.ToString();
                        DatabaseName = theLWUser.DatabaseName;
                        DataPath = theLWUser.DataPath;

                        UniqueUserPathByID = theLWUser.UniqueUserPathByID;
                        UniqueTempPathByID = theLWUser.UniqueTempPathByID;
                        ExePath = theLWUser.ExePath;
                        // The paths are expanded again with the same rules
                        // SetLogonInfoPropertyValues used for LogonInfo. For example, TempPath
                        // "D:\Work" with mode 3 on machine PC7 gives "D:\Work\PC7".
                        TempPath = SetpathByID(theLWUser.UniqueTempPathByID, theLWUser.TempPath);
                        UserPath = SetpathByID(theLWUser.UniqueUserPathByID, theLWUser.UserPath);
                        SQCPath = theLWUser.SQCPath;
                        SysMgrPassword = theLWUser.SysmgrPassword;

                        // Returns null when no Userhead row matches or the query fails, and
                        // LogonInfo.UserName then gets null too.
                        UserName = GetUserName(DatabaseName, UserID);


                        LogonInfo.UserName = UserName;

                        //Get Serial Number
                        LWLicense.LWSerialInfoEx(AppSpec.ControlFilePath, true);
                        // LWSerialInfoEx runs first with the spec's control file path; the serial
                        // number is then read back from LogonInfo.
                        CtlSerialNumber = LogonInfo.CtlSerialNumber;


                        //set user site and session details in logonInfo
                        SetUserSiteDetails(Username, Databasename);

                        // SetUserSiteDetails, called just before this line, sets
                        // LogonInfo.UserSite. It is saved here as the site that used up the
                        // session, and DeleteSession passes it back to the license service at
                        // logoff.
                        LogonInfo.SessionConsumedBySite = LogonInfo.UserSite;

                        // Built for the database LogonInfo now names. DeleteSession later uses
                        // this object for the logoff entry and to stop its timer.
                        Session = new LWSessionManagement(LogonInfo.DatabaseName);


                        HSec = LogonInfo.HSec;

                        LWErrorHandler.WriteErrorFromFileToDB(AppDomain.CurrentDomain.BaseDirectory);
                        // This value comes from the authentication service's answer stored by
                        // SetLogonInfoPropertyValues, not from the true result of IsUserValid.
                        IsUserValidated = LogonInfo.IsUserValidated;

                    }
                    else
                    {
                        // LogonInfo already holds the validated user at this point, but none of
                        // this instance's other properties are filled. The method still returns
                        // true.
                        IsSessionAlreadyRunning = true;
                    }
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ErrorException)
            {
                // Any exception, including one from IsUserValid's retries or from the session
                // check, ends the logon with false.
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                return false;
            }
            return true;
        }
        

        /// <summary>
        /// To get the user name 
        /// </summary>
        private string GetUserName(string databaseName, int userID)
        {
            // The local strUserName hides the field of the same name, so the UserName property is
            // set only by WebLogin from the return value.
            string strUserName = null;
            string strUserQuery = null;
            try
            {
                db = LogonInfo.CreateDatabase();
                // The numeric user ID is compared as quoted text; for UserID 42 the query asks for
                // UNUMBER = '42'.
                strUserQuery = "select FIRSTNAME,LASTNAME from Userhead where UNUMBER = '" + userID.ToString() + "'";
                DataSet dsUserDetail = db.ExecuteDataSet(CommandType.Text, strUserQuery);
                // Only the first row is used. The name is FIRSTNAME, a space, then LASTNAME, so
                // "Ann" and "Lee" give "Ann Lee"; NULL columns turn into empty text around the
                // space.
                if (dsUserDetail.Tables[0].Rows.Count != 0)
                {
                    strUserName = dsUserDetail.Tables[0].Rows[0][0].ToString() + " " + dsUserDetail.Tables[0].Rows[0][1].ToString();
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                // On failure the method returns null, the value it started with.
                return strUserName;
            }

            return strUserName;
        }
        #endregion


        #region Public boolean Methods



        /// <summary>
        /// Checks the credentials against the authentication type configured for the database. On
        /// success it copies the service-filled user into LogonInfo. It returns false when the
        /// authentication proxy is null, when fetching the connection string hits a
        /// non-communication error, or when the chosen check fails. After a communication fault it
        /// reconnects the authentication proxy and calls itself again with the same arguments.
        /// </summary>
        public bool IsUserValid(String Username, String Password, String Databasename)
        {
            bool boolUserValid = false;

            try
            {

                // The typed values go into the shared theLWUser. The service calls below receive
                // it by ref and may replace or fill its fields.
                theLWUser.UserInitials = Username;
                theLWUser.Password = Password;
                theLWUser.DatabaseName = Databasename;


                if (theAuthenticationProxy != null)
                {
                    try
                    {
                        // The connection string is fetched first and stored on LogonInfo, where
                        // later database work in this class reaches it through
                        // LogonInfo.CreateDatabase.
                        ConnectionString = theSessionProxy.GetConnectionString(Databasename);
                        LogonInfo.ConnectionString = this.ConnectionString;

                    }
                    catch (FaultException<LWError> error)
                    {
                        // A service-reported error is logged, and the check still goes on without
                        // a new connection string.
                        LWError lwError = error.Detail;
                        if (lwError != null)
                        {
                            LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                        }

                    }
                    catch (FaultException fe)
                    {
                        // For communication faults the session proxy is reconnected and the fetch
                        // is tried once more. If that retry throws, the exception leaves the inner
                        // block and reaches the outer catches below.
                        if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            ConnectionString = theSessionProxy.GetConnectionString(Databasename);
                            LogonInfo.ConnectionString = this.ConnectionString;
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                        }
                    }
                    catch (CommunicationObjectFaultedException commoFault)
                    {
                        if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            ConnectionString = theSessionProxy.GetConnectionString(Databasename);
                            LogonInfo.ConnectionString = this.ConnectionString;
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                        }
                    }
                    catch (CommunicationException comFault)
                    {
                        if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                        {
                            ConnectionString = theSessionProxy.GetConnectionString(Databasename);
                            LogonInfo.ConnectionString = this.ConnectionString;
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                        }
                    }
                    catch (Exception ErrorException)
                    {
                        // Any other failure ends the check with false before any authentication is
                        // tried.
                        LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                        return false;
                    }

                    // Check authentication type
                    strAuthenticationType = GetAuthenticationType(Databasename);

                    //Authentication
                    if (strAuthenticationType == "AD")
                    {

                        // For AD logon the LDAP user ID falls back to the typed initials when
                        // theLWUser has none. Because theLWUser is reused, a value set by an
                        // earlier call is kept.
                        if (string.IsNullOrEmpty(theLWUser.LDAPUserID))
                            theLWUser.LDAPUserID = theLWUser.UserInitials;

                        // The domain check runs in the authentication service, which also fills
                        // theLWUser by ref.
                        if (theAuthenticationProxy.AuthenticateDomainUser(ref theLWUser))
                        {
                            boolUserValid = true;
                        }

                    }
                    else if (strAuthenticationType == "LOCALGROUP")
                    {
                        // The same fallback to the initials applies before the local workstation
                        // check.
                        if (string.IsNullOrEmpty(theLWUser.LDAPUserID))
                            theLWUser.LDAPUserID = theLWUser.UserInitials;

                        // The workstation check runs in this process through Authentication, which
                        // is disposed when the block ends.
                        using (Authentication auth = new Authentication())
                        {
                            if (auth.AuthenticateWorkstationUser(theLWUser.LDAPUserID, theLWUser.Password))
                            {
                                // The login counts as valid only when the user record is also
                                // found by the service.
                                if (theAuthenticationProxy.AuthenticateUserWithoutPassword(ref theLWUser))
                                    boolUserValid = true;
                            }
                        }
                    }

                    else
                    {
                        // Any other type, including empty when neither a workstation exception nor
                        // the registry gave one, uses the service's own password check.
                        if (theAuthenticationProxy.AuthenticateUser(ref theLWUser))
                        {
                            boolUserValid = true;
                        }
                    }

                    // Only a successful check writes to LogonInfo; a failed one leaves LogonInfo
                    // as it was.
                    if (boolUserValid)
                    {
                        // boolUserValid is already true here. If this call throws, the general
                        // catch below logs the exception and the method still returns true.
                        SetLogonInfoPropertyValues(theLWUser);
                    }
                }
            }
            catch (FaultException<LWError> error)
            {
                // A service-reported error is logged, and the result keeps the value reached so
                // far.
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                // After reconnecting the authentication proxy, the whole check runs again from the
                // start, including the connection-string fetch. Each further fault that reconnects
                // leads to another call.
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    boolUserValid = IsUserValid(Username, Password, Databasename);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    boolUserValid = IsUserValid(Username, Password, Databasename);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    boolUserValid = IsUserValid(Username, Password, Databasename);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                // Errors other than communication faults are logged to file, and the result
                // reached so far is returned.
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
            }
            return boolUserValid;
        }

        #endregion


        #region Public Void Methods




        #region Public void WriteConfigFile



        /// <summary>
        /// Reads the spec and logs when TimeBomb returns false for the control file. It still goes
        /// on to write the config values, so a failed time check only leads to a log entry here.
        /// </summary>
        public void SetWebConfigFile()
        {
            AppSpec.ReadAppSpec(HttpContext.Current.Request.MapPath(HttpContext.Current.Request.ApplicationPath));
            // to check the time bomb license
            if (!LWSessionManagement.TimeBomb(AppSpec.ControlFilePath))
                LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "License has expired"), Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Configuration.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LogonForm.cs", "Login");

            ConfigFile configFile = new ConfigFile();

            configFile.SetValue();
        }

        #endregion

        /// <summary>
        /// Asks the authentication service for the databases listed for the fixed user name
        /// "_SYSTEM_". It returns an empty list when the proxy is null, when a call fails without a
        /// reconnect, or when the service returns null, because AddRange then throws and the
        /// general catch logs it.
        /// </summary>
        private ArrayList GetDatabaseList()
        {
            ArrayList theDatabaseList = new ArrayList();
            try
            {
                if (theAuthenticationProxy != null)
                {
                    string[] databaseList = theAuthenticationProxy.GetDatabaseListForUser("_SYSTEM_");
                    theDatabaseList.AddRange(databaseList);
                }
            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                // A reconnect leads to a new call, and that call's list is returned instead of the
                // empty one built here.
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetDatabaseList();
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetDatabaseList();
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetDatabaseList();
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
            }
            return theDatabaseList;
        }

        /// <summary>
        /// Builds a two-column table, LANGNAME and LANGID. Both columns are created without a type,
        /// so they hold strings and each language ID is stored as its text. The columns are added
        /// before the proxy check, so callers get them even when there are no rows.
        /// </summary>
        private DataTable GetLanguageList()
        {
            DataTable theLanguageList = new DataTable();
            DataRow drLanguage = null;
            try
            {
                DataColumn dCol = new DataColumn("LANGNAME");
                theLanguageList.Columns.Add(dCol);
                dCol = new DataColumn("LANGID");
                theLanguageList.Columns.Add(dCol);
                if (theAuthenticationProxy != null)
                {
                    List<LWLanguage> objLanguageList = new List<LWLanguage>();
                    objLanguageList.AddRange(theAuthenticationProxy.GetLanguageList());


                    // One row is added per language, in the order the service returned them.
                    foreach (LWLanguage objLanguage in objLanguageList)
                    {
                        drLanguage = theLanguageList.NewRow();
                        drLanguage["LANGID"] = objLanguage.LanguageID;
                        drLanguage["LANGNAME"] = objLanguage.LanguageName;
                        theLanguageList.Rows.Add(drLanguage);
                    }
                }
            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);

            }
            catch (FaultException fe)
            {
                // A reconnect leads to a fresh call, and its new table replaces this one.
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetLanguageList();
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetLanguageList();
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    return GetLanguageList();
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.File.ToString());
            }
            return theLanguageList;
        }


        #endregion

        #region Logout

        /// <summary>
        /// Ends a logon. It removes the session record for the workstation and database, deletes
        /// the LSession executable, writes the logoff event, stops the session timer, and removes
        /// the site session from the license service. The finally block sets the session proxy to
        /// null whether or not the steps succeeded. Afterward this instance cannot reach the
        /// session service, and a second call does nothing.
        /// </summary>
        public void DeleteSession(string WorkStationID, string databaseName)
        {
            try
            {
                if (theSessionProxy != null)
                {

                    // Session_Type is the value SetUserSiteDetails chose during WebLogin.
                    theSessionProxy.DeleteSession(WorkStationID, databaseName, this.Session_Type.ToString());

                    //Delete LSession .exe file in path 					
                    LWSessionManagement.DeleteLSessionExe();

                    // Session exists only after a completed WebLogin, so this step is skipped for
                    // a logon that stopped early.
                    if (Session != null)
                    {
                        Session.UpdateSecurityLogTable(SessionEnum.EVENT_TYPE.LOGOFF.ToString());
                        Session.ActiveNotifyTimeTimerStop();
                        Session = null;
                    }

                    //Logoff
                    ConnectPlatformService conPlatformService = ConnectPlatformService.CreateInstance();
                    try
                    {
                        // The license proxy is connected again when it is null, before the site
                        // session is removed.
                        if (theLicenseProxy == null)
                        {
                            conPlatformService.ConnectLicenseService(out theLicenseProxy);
                        }

                        // The license call uses the static LogonInfo and LWSessionManagement
                        // values rather than this method's parameters, so it removes the site
                        // session recorded at logon.
                        theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);

                    }
                    catch (FaultException<LWError> error)
                    {

                        // Each license-service fault gets one reconnect and retry. If the retry
                        // throws, the exception goes to the outer catches, which handle it with
                        // the session-service logic.
                        if (conPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                            theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        else
                        {
                            LWError lwError = error.Detail;
                            if (lwError != null)
                                LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, "Method:" + lwError.MethodName + ", ServiceName:License, ExceptionType:FaultException<LWError>");
                        }

                    }
                    catch (FaultException e)
                    {
                        if (conPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                            theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        else
                            Authentication.LogError(e, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:FaultException");
                    }
                    catch (CommunicationObjectFaultedException commoEx)
                    {
                        if (conPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                            theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        else
                            Authentication.LogError(commoEx, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:CommunicationObjectFaultedException");
                    }
                    catch (CommunicationException ce)
                    {
                        if (conPlatformService.ReConnectedLicenseServiceIfFaulted(theLicenseProxy))
                            theLicenseProxy.DeleteSiteSession(LWSessionManagement.WorkStationID, LogonInfo.DatabaseName, LogonInfo.Session_Type.ToString(), LogonInfo.UserID, LogonInfo.SessionConsumedBySite);
                        else
                            Authentication.LogError(ce, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "LogonForm", "Method:DeleteSession, ServiceName:License, ExceptionType:CommunicationException");
                    }


                }

            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                // Reconnecting the session proxy and calling DeleteSession again repeats every
                // step, including the logoff entry if Session is still set and the license
                // removal.
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    DeleteSession(WorkStationID, databaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    DeleteSession(WorkStationID, databaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    DeleteSession(WorkStationID, databaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());

            }
            finally
            {
                // Runs after each call, including the recursive retries, so the session proxy is
                // always null once DeleteSession returns.
                theSessionProxy = null;
            }
        }
        #endregion

        #region Sessions

        /// <summary>
        /// Reads the SYSTEMTIMEOUT row of SYSMGR through a connection string fetched for Database
        /// and parses SYSMGRLVAL as an int. Every failure path returns 0. A null scalar makes
        /// ToString throw, a non-numeric value makes int.Parse throw, and a null session proxy
        /// throws at the first call; the general catch turns each of these into 0.
        /// </summary>
        public int GetSessionTimeoutTime(string Database)
        {
            try
            {
                string strConnectionString = theSessionProxy.GetConnectionString(Database);
                // A local db hides the field, so this read does not change the connection
                // GetUserName uses.
                Microsoft.Practices.EnterpriseLibrary.Data.Database db = LogonInfo.CreateDatabase(strConnectionString);
                string strQuery = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMTIMEOUT'";
                return int.Parse(db.ExecuteScalar(CommandType.Text, strQuery).ToString());
            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetSessionTimeoutTime(Database);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetSessionTimeoutTime(Database);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetSessionTimeoutTime(Database);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                return 0;
            }
            return 0;
        }


        #endregion

        #region Initialize ProxyObject
        /// <summary>
        /// Connects the three service proxies in a fixed order: authentication, session, license.
        /// Each one is published on LogonInfo as soon as it connects. The method stops at the first
        /// failure, so later proxies stay unset while the earlier ones are already published.
        /// </summary>
        private bool InitializeSingletonObject()
        {
            try
            {


                ConnectPlatformService platformService = ConnectPlatformService.CreateInstance();

                // An empty string is passed as the second argument to every connect call; the
                // server path comes from LogonInfo.PlatformServerPath.
                if (platformService.ConnectAuthenticationService(LogonInfo.PlatformServerPath, string.Empty, out theAuthenticationProxy))
                {
                    LogonInfo.TheAuthenticationProxy = theAuthenticationProxy;

                }
                else
                {
                    return false;
                }
                if (platformService.ConnectSessionService(LogonInfo.PlatformServerPath, string.Empty, out theSessionProxy))
                {
                    LogonInfo.TheSessionProxy = theSessionProxy;
                }
                else
                {
                    return false;
                }

                if (platformService.ConnectLicenseService(LogonInfo.PlatformServerPath, string.Empty, out theLicenseProxy))
                {
                    LogonInfo.TheLicenseProxy = theLicenseProxy;
                }
                else
                {
                    return false;
                }




            }
            catch (Exception exp)
            {
                // Any exception while connecting is logged with the exception message only and
                // counts as a failed connection.
                LWErrorHandler.LogErrorToFile(exp.Message, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.File.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "WebAuthentication.cs", "InitializeSingletonObject");
                return false;
            }

            return true;
        }
        #endregion

        #region Public Database
        /// <summary>
        /// Returns an OLE DB backed database for the given connection string. When the string is
        /// blank, it uses the connection string the session service gives for DatabaseName. It
        /// returns null when neither is available or a call fails. A null argument makes Trim
        /// throw, which the general catch logs, so null comes back.
        /// </summary>
        public Database CreateDatabase(string strConnectionString)
        {
            Database theDatabase = null;

            try
            {

                if (!string.IsNullOrEmpty(strConnectionString.Trim()))
                {
                    theDatabase = new GenericDatabase(strConnectionString, OleDbFactory.Instance);
                }
                else if (theSessionProxy != null && !string.IsNullOrEmpty(DatabaseName))
                {
                    string strConstr = theSessionProxy.GetConnectionString(DatabaseName);

                    theDatabase = new GenericDatabase(strConstr, OleDbFactory.Instance);
                }
            }

            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                // After a reconnect the method calls itself with the same string, and that call's
                // result is returned.
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase(strConnectionString);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase(strConnectionString);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase(strConnectionString);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.File.ToString());
            }

            return theDatabase;
        }
        #endregion
        /// <summary>
        /// Works like the overload above but uses this instance's ConnectionString, which
        /// IsUserValid sets. On an instance where IsUserValid never stored one, the property is
        /// null, Trim throws, the general catch logs it, and the result is null.
        /// </summary>
        public Database CreateDatabase()
        {
            Database theDatabase = null;
            try
            {
                if (!string.IsNullOrEmpty(ConnectionString.Trim()))
                {
                    theDatabase = new GenericDatabase(ConnectionString, OleDbFactory.Instance);
                }
                else if (theSessionProxy != null && !string.IsNullOrEmpty(DatabaseName))
                {
                    string strConstr = theSessionProxy.GetConnectionString(DatabaseName);

                    theDatabase = new GenericDatabase(strConstr, OleDbFactory.Instance);
                }
            }

            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase();
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase();
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return CreateDatabase();
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.File.ToString());
            }

            return theDatabase;
        }
        #region Connectionstring
        /// <summary>
        /// Returns the session service's connection string for the database. It returns an empty
        /// string when the proxy is null, and empty or the retried result when a call fails.
        /// </summary>
        public string GetConnectionString(string strDatabaseName)
        {
            string strConnectionString = string.Empty;
            try
            {
                if (theSessionProxy != null)
                {
                    strConnectionString = theSessionProxy.GetConnectionString(strDatabaseName);
                }


            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetConnectionString(strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetConnectionString(strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return GetConnectionString(strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.File.ToString());
            }

            return strConnectionString;
        }


        #endregion


        #region  USER_SITE,USER_CLASS

        /// <summary>
        /// Looks up the active USERHEAD row for the initials and sets the user's site and session
        /// type on both LogonInfo and this instance. If several rows match, the last one read wins
        /// because each row overwrites the same values. If none match, LogonInfo and Session_Type
        /// keep whatever they held before.
        /// </summary>
        private void SetUserSiteDetails(string strUser, string strDatabaseName)
        {
            string strSqlSelect = string.Empty;
            try
            {
                if (theSessionProxy != null)
                {
                    // The initials are trimmed, single quotes are doubled and the text is
                    // upper-cased before it is placed in the query. For example, " o'neil " is
                    // compared as 'O''NEIL' against UPPER(INITIALS).
                    strSqlSelect = "SELECT USER_SITE,USER_CLASS FROM USERHEAD WHERE UPPER(INITIALS) = '" + strUser.Trim().Replace("'", "''").ToUpperInvariant() + "' AND CURRENT_STATE='ACTIVE'";
                    // CreateDatabase gets the connection string straight from the session service.
                    // If it returns null, ExecuteReader throws and the general catch logs the
                    // error.
                    using (IDataReader dr = CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName)).ExecuteReader(CommandType.Text, strSqlSelect))
                    {
                        if (dr != null)
                        {
                            while (dr.Read())
                            {
                                LogonInfo.UserSite = Convert.ToString(dr["USER_SITE"]);
                                // A blank or NULL site is stored as FLOATING.
                                if (string.IsNullOrWhiteSpace(LogonInfo.UserSite))
                                    LogonInfo.UserSite = "FLOATING";

                                // -1 marks a blank USER_CLASS, and it falls to the default case
                                // with any other unlisted value. A non-numeric value makes
                                // Convert.ToInt32 throw; the site is already set on LogonInfo by
                                // then, but the session type is not.
                                int strSessionClass = -1;
                                if (!string.IsNullOrWhiteSpace(Convert.ToString(dr["USER_CLASS"])))
                                {
                                    strSessionClass = Convert.ToInt32(dr["USER_CLASS"]);
                                }


                                switch (strSessionClass)
                                {
                                    //1.  Public
                                    case 2:
                                        {
                                            LogonInfo.Session_Type = SessionType.PUBLIC;
                                            Session_Type = SessionType.PUBLIC;
                                            break;
                                        }
                                    //2.  Node-locked
                                    case 4:
                                        {
                                            LogonInfo.Session_Type = SessionType.NODELOCKED;
                                            Session_Type = SessionType.NODELOCKED;
                                            break;
                                        }
                                    //3.  Floater
                                    case 8:
                                        {
                                            LogonInfo.Session_Type = SessionType.FLOATER;
                                            Session_Type = SessionType.FLOATER;
                                            break;
                                        }
                                    //4.  ALS Only
                                    case 16:
                                        {
                                            LogonInfo.Session_Type = SessionType.ALSONLY;
                                            Session_Type = SessionType.ALSONLY;
                                            break;
                                        }
                                    // Any unlisted class, including a blank one, gets the same
                                    // FLOATER type as case 8.
                                    default:
                                        {
                                            LogonInfo.Session_Type = SessionType.FLOATER;
                                            Session_Type = SessionType.FLOATER;
                                            break;
                                        }
                                }
                            }
                            dr.Close();
                        }
                    }
                }
            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                // After a reconnect the lookup runs again in full with the same arguments.
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    SetUserSiteDetails(strUser, strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    SetUserSiteDetails(strUser, strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    SetUserSiteDetails(strUser, strDatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (Exception ErrorException)
            {
                LWErrorHandler.LogErrorToFile(ErrorException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
            }

        }
        #endregion


        /// <summary>
        /// True when the session service reports that no session is running for this browser's
        /// WorkStationID. The check uses only WorkStationID. It returns false when the proxy is
        /// null or a call fails without a reconnect.
        /// </summary>
        public bool IsSessionReleased(string Databasename)
        {
            bool boolUserValid = false;

            try
            {
                if (theSessionProxy != null)
                {
                    boolUserValid = !theSessionProxy.IsWorkstationSessionRunning(WorkStationID);
                }

            }
            catch (FaultException<LWError> error)
            {
                LWError lwError = error.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }

            }
            catch (FaultException fe)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return IsSessionReleased(DatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationObjectFaultedException commoFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return IsSessionReleased(DatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(commoFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }
            catch (CommunicationException comFault)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedSessionServiceIfFaulted(theSessionProxy))
                    return IsSessionReleased(DatabaseName);
                else
                {
                    LWErrorHandler.LogErrorToDB(comFault, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
                }
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.File.ToString());
            }

            return boolUserValid;
        }


        #region SetpathByID
        /// <summary>
        /// Expands a configured path. A path that is exactly %TEMP% or %APPDATA%, in any case,
        /// becomes the system temp or roaming app-data folder plus a fixed subfolder.
        /// %COMPUTERNAME% and %INITIALS% are replaced wherever they appear, matching case. The mode
        /// then appends a folder. Example: "D:\Data\%INITIALS%" with initials "AB", mode 3 and
        /// machine PC7 gives "D:\Data\AB\PC7". A null Path throws.
        /// </summary>
        private string SetpathByID(int UniquePathByID, string Path)
        {
            if (Path.ToUpperInvariant().Equals("%TEMP%"))
            {
                Path = System.IO.Path.GetTempPath() + "PRILETOR\\";
            }
            if (Path.ToUpperInvariant().Equals("%APPDATA%"))
            {
                Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PRILETOR\\";
            }
            Path = Path.Replace("%COMPUTERNAME%", Environment.MachineName);

            // This reads LogonInfo.UserInitials, which SetLogonInfoPropertyValues sets before it
            // calls this method.
            Path = Path.Replace("%INITIALS%", LogonInfo.UserInitials);

            // Mode 1 appends Environment.UserName, which in a web server process is the account
            // the process runs under, not the logged-on user.
            switch (UniquePathByID)
            {
                // Only one universal path for all the users
                case 0: return Path;
                // One path for each Pc
                case 1: return Path + "\\" + Environment.UserName;
                // One path for each user
                case 2: return Path + "\\" + LogonInfo.UserInitials;
                //One path for each computer
                case 3: return Path + "\\" + Environment.MachineName;
                // Any mode outside 0 to 3 leaves the path as it was after the token replacement,
                // the same as mode 0.
                default: return Path;

            }


        }
        #endregion

        #region SetPropertyValue

        /// <summary>
        /// Copies the service-filled user onto the static LogonInfo. It then reads CHECKSUMVERSION
        /// from SYSMGR, compares it with the value already on LogonInfo, logs a mismatch, and
        /// stores the database value either way. UserInitials is set before SetpathByID runs,
        /// because SetpathByID reads it for the %INITIALS% token and for mode 2.
        /// </summary>
        private void SetLogonInfoPropertyValues(LWUser theLWUser)
        {
            try
            {
                LogonInfo.UserID = theLWUser.UserID;
                LogonInfo.IsUserValidated = theLWUser.IsUserValidated;
                LogonInfo.UserInitials = theLWUser.UserInitials;
                LogonInfo.Password = theLWUser.Password;
                LogonInfo.DatabaseType = theLWUser.DatabaseType.ToString();
                LogonInfo.DatabaseName = theLWUser.DatabaseName;


                LogonInfo.UniqueUserPathByID = theLWUser.UniqueUserPathByID;
                LogonInfo.UniqueTempPathByID = theLWUser.UniqueTempPathByID;

                LogonInfo.DataPath = theLWUser.DataPath;
                LogonInfo.ExePath = theLWUser.ExePath;

                // The temp and user paths are stored already expanded, so LogonInfo never holds
                // the raw tokens.
                LogonInfo.TempPath = SetpathByID(theLWUser.UniqueTempPathByID, theLWUser.TempPath);
                LogonInfo.UserPath = SetpathByID(theLWUser.UniqueUserPathByID, theLWUser.UserPath);
                LogonInfo.SQCPath = theLWUser.SQCPath;
                LogonInfo.SysMgrPassword = theLWUser.SysmgrPassword;
                LogonInfo.LDAPUserID = theLWUser.LDAPUserID;

                // GetChecksumVersion returns 1 when the row is missing or the read fails, so a
                // failed read is compared as 1.
                int checksumVersion = GetChecksumVersion();
                // Example: with LogonInfo holding 2 and the database holding 3, the mismatch is
                // logged and LogonInfo is then set to 3.
                if (LogonInfo.CurrentChecksumVersionNumber != checksumVersion)
                {
                    //If different
                    LWErrorHandler.LogErrorToDB(string.Format(@"There is ‘CHECKSUMVERSION’ value missmatch between SYSMGR (Checksum version value:'{0}') and ApplicationSpec.xml (Checksum version value:'{1}'). Please correct the ‘CHECKSUMVERSION’ value as per the required compliance.", checksumVersion, LogonInfo.CurrentChecksumVersionNumber), Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Log.ToString(), LWSessionManagement.ApplicationName, "LWAuthenticate", "7.0", "LogonForm", "SetLogonInfoPropertyValues", "", "");
                }

                LogonInfo.CurrentChecksumVersionNumber = checksumVersion; //updating property value
            }
            catch
            {
                // Exceptions go on to IsUserValid's catches.
                throw;
            }
        }

        /// <summary>
        /// Chooses the authentication type for a database. A workstation exception with code
        /// AUTHENTICATIONSINGLESIGNON for that same database comes first, then the registry's
        /// AuthenticationType, and otherwise the result is empty. Errors are logged, and the value
        /// found so far is returned.
        /// </summary>
        private string GetAuthenticationType(string strDatabaseName)
        {

            string strAuthenticationType = string.Empty;

            try
            {
                // The service data is loaded only while no workstation exception is cached.
                if (theLWWorkstationException == null)
                {
                    InitializeSyscfgValues(strDatabaseName);
                }

                // A record for another database is ignored here, and the registry value is used
                // instead.
                if (theLWWorkstationException != null && theLWWorkstationException.DatabaseName.Equals(strDatabaseName) && theLWWorkstationException.WSExceptionCode.Equals("AUTHENTICATIONSINGLESIGNON"))
                {
                    strAuthenticationType = theLWWorkstationException.WSRegistryValue;
                }
                if (string.IsNullOrEmpty(strAuthenticationType) && theLWRegistry != null)
                {
                    strAuthenticationType = theLWRegistry.AuthenticationType;
                }
            }
            catch (Exception ae)
            {
                LWErrorHandler.LogErrorToFile(ae, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Error.ToString());

            }
            return strAuthenticationType;
        }
        /// <summary>
        /// Loads the registry detail for the database and this workstation's exception record from
        /// the authentication service, then derives bSingleSignOn. A matching workstation exception
        /// counts as true only when its value is "1". Otherwise the registry's
        /// AuthenticationSingleSignOn is parsed with Convert.ToBoolean, so its text must be "True"
        /// or "False" in any case.
        /// </summary>
        private void InitializeSyscfgValues(string databaseName)
        {
            object objAuthenticationSingleSignOn = null;

            try
            {
                if (theAuthenticationProxy != null)
                {
                    theLWRegistry = theAuthenticationProxy.GetRegistryDetail(databaseName);
                    // The workstation ID here comes from LWSessionManagement, not from the ASP.NET
                    // session ID that the WorkStationID property returns.
                    theLWWorkstationException = theAuthenticationProxy.GetWorkstationException(LWSessionManagement.WorkStationID);

                    if (theLWWorkstationException != null && theLWWorkstationException.DatabaseName.Equals(databaseName) && theLWWorkstationException.WSExceptionCode.Equals("AUTHENTICATIONSINGLESIGNON"))
                    {
                        objAuthenticationSingleSignOn = theLWWorkstationException.WSRegistryValue;
                    }
                    if (objAuthenticationSingleSignOn == null)
                    {
                        if (theLWRegistry != null)
                        {
                            objAuthenticationSingleSignOn = theLWRegistry.AuthenticationSingleSignOn;
                        }

                        // If the registry detail is null, the value is still null here and
                        // ToString throws. A value such as "1" makes Convert.ToBoolean throw
                        // FormatException. The final catch rethrows both to GetAuthenticationType,
                        // which logs them; the two fields are already set by then.
                        bSingleSignOn = Convert.ToBoolean(objAuthenticationSingleSignOn.ToString());
                    }
                    else if (objAuthenticationSingleSignOn.ToString() == "1")
                    {
                        bSingleSignOn = true;
                    }
                    else
                        bSingleSignOn = false;
                }
            }
            catch (FaultException<LWError> error)
            {
                // Even a service-reported error leads to a reconnect attempt and a fresh call. The
                // error is logged only when reconnecting fails.
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    InitializeSyscfgValues(databaseName);
                else
                {
                    LWError lwError = error.Detail;
                    if (lwError != null)
                    {
                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, "Method:" + lwError.MethodName + ", ServiceName:Authentication, ExceptionType:FaultException<LWError>");
                    }
                }

            }
            catch (FaultException fe)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    InitializeSyscfgValues(databaseName);
                else
                    Authentication.LogError(fe, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "WebAuthentication", "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:FaultException");
            }
            catch (CommunicationObjectFaultedException commoEx)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    InitializeSyscfgValues(databaseName);
                else
                    Authentication.LogError(commoEx, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "WebAuthentication", "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationObjectFaultedException");
            }
            catch (CommunicationException ce)
            {
                if (ConnectPlatformService.CreateInstance().ReConnectedAuthenticationServiceIfFaulted(theAuthenticationProxy))
                    InitializeSyscfgValues(databaseName);
                else
                    Authentication.LogError(ce, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString(), "WebAuthentication", "Method:InitializeSyscfgValues, ServiceName:Authentication, ExceptionType:CommunicationException");

            }
            catch
            {
                // Exceptions that are not communication faults go to the caller,
                // GetAuthenticationType, which logs them.
                throw;
            }
        }

        /// <summary>
        /// Gets the ChecksumVersion Value from database SYSMGR Table 
        /// </summary>
        private int GetChecksumVersion()
        {
            // 1 is returned when no database can be created, when the row is missing, when the
            // value is DBNull, null or blank, or when any step throws, for example Convert.ToInt32
            // on non-numeric text.
            int iChecksumVersion = 1; // default 1
            Database checksumVersionDB = null;
            try
            {

                // The connection comes from LogonInfo, which uses the connection string
                // IsUserValid stored before SetLogonInfoPropertyValues calls this method.
                checksumVersionDB = LogonInfo.CreateDatabase();
                if (checksumVersionDB != null)
                {
                    string strQuery = "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT = 'CHECKSUMVERSION'";
                    object objChecksumVersion = checksumVersionDB.ExecuteScalar(CommandType.Text, strQuery);
                    // DBNull is checked before Convert.ToString, because Convert.ToString gives an
                    // empty string for DBNull and the value would then fall to the default anyway.
                    if (objChecksumVersion != DBNull.Value && objChecksumVersion != null && !string.IsNullOrWhiteSpace(Convert.ToString(objChecksumVersion)))
                    {
                        iChecksumVersion = Convert.ToInt32(objChecksumVersion);
                    }
                }
            }

            catch (Exception e)
            {
                LWErrorHandler.LogErrorToFile(e, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Log.ToString());
            }
            return iChecksumVersion;
        }

        #endregion



    }



}
