/*
 * Reads and seeds per-user site and licence settings for the logon form from the selected
 * database, and disposes the form. Each query gets its connection string from
 * theSessionProxy.GetConnectionString and builds a Database through LogonInfo.CreateDatabase.
 * Results either go into the static LogonInfo state (UserSite, Session_Type) or are returned to
 * the caller. Site configuration is an XML document kept in one DATASTORE row keyed CNF /
 * SITECONFIG / GENERAL: IsUserSiteConfigExist tests for that row, AddDefaultSiteConfiguration
 * builds and inserts it, and GetUserSiteLicense reads a licence count from it. Failures are logged
 * rather than thrown, so callers receive default values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    public partial class LogonForm : Form
    {
        #region User Site

       
        /// <summary>
        /// Sets LogonInfo.UserSite and LogonInfo.Session_Type from the USERHEAD row whose INITIALS
        /// match strUser and whose CURRENT_STATE is ACTIVE. If several rows match, each one
        /// overwrites the values, so the last row read wins. If no row matches, or theSessionProxy
        /// is null, LogonInfo is left unchanged.
        /// </summary>
        private void SetUserSiteDetails(string strUser,string strDatabaseName)
        {
            string strSql = string.Empty;
            try
            {
                if (theSessionProxy != null)
                {
                    // Each single quote in the user name is doubled so it stays inside the SQL
                    // literal; for example, O'Neil is sent as O''Neil.
                    strSql = "SELECT USER_SITE,USER_CLASS FROM USERHEAD WHERE INITIALS = '" + strUser.Replace("'", "''") + "' AND CURRENT_STATE='ACTIVE'";
                    Database db = LogonInfo.CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName));
                    using (IDataReader dr = db.ExecuteReader(CommandType.Text, strSql))
                    {
                        if (dr != null)
                        {
                            while (dr.Read())
                            {
                                LogonInfo.UserSite = Convert.ToString(dr["USER_SITE"]);

                                // A null or blank site becomes FLOATING, which is the site whose
                                // class counts AddDefaultSiteConfiguration fills in.
                                if (string.IsNullOrWhiteSpace(LogonInfo.UserSite))
                                {
                                    LogonInfo.UserSite = "FLOATING";
                                }

                                // Set Session type from userclass field
                                // default Analytic
                                int userClass = -1;
                                // Convert.ToString turns DBNull into an empty string, so a NULL
                                // USER_CLASS keeps -1. Non-numeric text makes Convert.ToInt32
                                // throw into the general catch after UserSite has already been
                                // set.
                                if(!string.IsNullOrWhiteSpace(Convert.ToString(dr["USER_CLASS"])))
                                {
                                    userClass = Convert.ToInt32(dr["USER_CLASS"]);
                                }

                                // Any value that matches no listed SessionType, including -1,
                                // falls to the default and gives ANALYTIC.
                                switch (userClass)
                                {
                                    case (int)SessionType.ANALYTIC:
                                        LogonInfo.Session_Type = SessionType.ANALYTIC;
                                        break;
                                    case (int)SessionType.REPORT:
                                        LogonInfo.Session_Type = SessionType.REPORT;
                                        break;
                                    case (int)SessionType.ADMIN:
                                        LogonInfo.Session_Type = SessionType.ADMIN;
                                        break;
                                    case (int)SessionType.NONBENCH:
                                        LogonInfo.Session_Type = SessionType.NONBENCH;
                                        break;
                                    default:
                                        LogonInfo.Session_Type = SessionType.ANALYTIC;
                                        break;
                                }
                            }
                            // The reader is closed explicitly here and disposed again when the
                            // using block ends.
                            dr.Close();
                        }
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                // The catch order is required: FaultException<LWError> derives from
                // FaultException, and both FaultException and CommunicationObjectFaultedException
                // derive from CommunicationException, so C# rejects a base-type catch placed
                // before a derived one. In each service catch, a successful reconnect reruns the
                // whole method.
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // The retry is a recursive call with no counter in this method, so it repeats
                    // for as long as the reconnect keeps reporting success and the call keeps
                    // failing.
                    SetUserSiteDetails(strUser, strDatabaseName);
                }
                else
                {
                    LWError lwError = ex.Detail;
                    // When the fault carries no LWError detail, nothing is logged and the failure
                    // passes silently.
                    if (lwError != null)
                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), lwError.ApplicationName, lwError.AssemblyName,
                            lwError.AssemblyVersion, lwError.ClassName, "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    SetUserSiteDetails(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:SetUserSiteDetails, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    SetUserSiteDetails(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:SetUserSiteDetails, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    SetUserSiteDetails(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:SetUserSiteDetails, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                // Other failures, such as database errors or a bad USER_CLASS conversion, are only
                // written to the log file and are never retried.
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.C.ToString() + " GetUserSiteD", Error.LOG_TYPE.APPLICATION.ToString());
            }
        }               

        /// <summary>
        /// Returns the COUNT of the USERCLASS named Analytic under the USERSITE whose NAME equals
        /// strSite. For example, a site entry with USERSITE NAME="FLOATING" containing USERCLASS
        /// NAME="Analytic" COUNT="5" gives 5 for strSite "FLOATING". It returns 0 when the row, the
        /// site or the class is missing, or when an error is logged.
        /// </summary>
        private int GetUserSiteLicense(string strUser,string strDatabaseName,string strSite)
        {
            string strSql = string.Empty;
            object sqlResult = null;
            int count = 0;

            try
            {
                if (theSessionProxy != null)
                {
                    strSql = "SELECT DATA FROM DATASTORE WHERE KEY1='CNF' AND KEY2='SITECONFIG' AND UPPER(KEY3)='GENERAL'";
                    Database db = LogonInfo.CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName));
                    sqlResult = db.ExecuteScalar(CommandType.Text, strSql);
                    // ExecuteScalar gives null when no row exists and DBNull when DATA is NULL; in
                    // both cases the result stays 0.
                    if (sqlResult != null && sqlResult != DBNull.Value)
                    {
                        // Names are compared with case-sensitive string.Equals. An element missing
                        // a NAME attribute throws a NullReferenceException into the general catch.
                        // If several USERSITE entries share the name, the break leaves only the
                        // inner loop, so the last match sets the count.
                        foreach (XElement xe1 in XElement.Parse(Convert.ToString(sqlResult)).Descendants("USERSITES").Descendants("USERSITE").Where(c => c.Attribute("NAME").Value.Equals(strSite)).Select(c => c))
                        {
                            foreach (XElement xe2 in xe1.Elements("USERCLASS").Where(c => c.Attribute("NAME").Value.Equals("Analytic")).Select(c => c))
                            {
                                // A non-numeric COUNT throws into the general catch, and the
                                // method returns whatever count held before that point.
                                count = Convert.ToInt32(xe2.Attribute("COUNT").Value);
                                break;
                            }
                        }
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // The result of the recursive retry replaces the count, because the failed
                    // attempt produced nothing usable.
                    count = GetUserSiteLicense(strUser, strDatabaseName, strSite);
                }
                else
                {
                    LWError lwError = ex.Detail;
                    if (lwError != null)
                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), lwError.ApplicationName, lwError.AssemblyName,
                            lwError.AssemblyVersion, lwError.ClassName, "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    count = GetUserSiteLicense(strUser, strDatabaseName, strSite);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:GetUserSiteLicense, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    count = GetUserSiteLicense(strUser, strDatabaseName, strSite);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:GetUserSiteLicense, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    count = GetUserSiteLicense(strUser, strDatabaseName, strSite);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:GetUserSiteLicense, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.C.ToString() + " GetUserSiteLic", Error.LOG_TYPE.APPLICATION.ToString());
            }
            return count;
        }

        /// <summary>
        /// Returns true only when at least one DATASTORE row exists under CNF / SITECONFIG with
        /// KEY3 equal to GENERAL, ignoring case. Errors that are logged leave the result false.
        /// </summary>
        private bool IsUserSiteConfigExist(string strUser, string strDatabaseName)
        {
            string strSql = string.Empty;
            bool blnCfgExist = false;
            try
            {
                if (theAuthenticationProxy != null)
                {
                    strSql = "SELECT COUNT(KEY1) FROM DATASTORE WHERE KEY1='CNF' AND KEY2='SITECONFIG' AND UPPER(KEY3)='GENERAL'";
                    Database db = LogonInfo.CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName));
                    object sqlResult = db.ExecuteScalar(CommandType.Text, strSql);
                    // COUNT returns 0 rather than no row when nothing matches, so a missing
                    // configuration reaches the > 0 test and gives false.
                    if (sqlResult != null && sqlResult != DBNull.Value && Convert.ToInt32(sqlResult) > 0)
                    {
                        blnCfgExist = true;
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    // On a successful reconnect, the answer comes entirely from the recursive
                    // call.
                    blnCfgExist = IsUserSiteConfigExist(strUser, strDatabaseName);
                }
                else
                {
                    LWError lwError = ex.Detail;
                    if (lwError != null)
                        LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), lwError.ApplicationName, lwError.AssemblyName,
                            lwError.AssemblyVersion, lwError.ClassName, "Method:" + lwError.MethodName + ", ServiceName:Session, ExceptionType:FaultException<LWError>");
                }
            }
            catch (FaultException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    blnCfgExist = IsUserSiteConfigExist(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:IsUserSiteConfigExist, ServiceName:Session, ExceptionType:FaultException");
                }
            }
            catch (CommunicationObjectFaultedException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    blnCfgExist = IsUserSiteConfigExist(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:IsUserSiteConfigExist, ServiceName:Session, ExceptionType:CommunicationObjectFaultedException");
                }
            }
            catch (CommunicationException ex)
            {
                if (theConnectPlatformService.ReConnectedSessionServiceIfFaulted(theSessionProxy))
                {
                    blnCfgExist = IsUserSiteConfigExist(strUser, strDatabaseName);
                }
                else
                {
                    Authentication.LogError(ex, Error.SECURITY_LEVEL.C.ToString(), Error.LOG_TYPE.APPLICATION.ToString(), "LogonForm", "Method:IsUserSiteConfigExist, ServiceName:Session, ExceptionType:CommunicationException");
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.C.ToString() + " IsUserSiteCFG", Error.LOG_TYPE.APPLICATION.ToString());
            }
            return blnCfgExist;
        }

        // Add default site configuration
        private void AddDefaultSiteConfiguration(string strDatabaseName)
        {
            // Builds a site configuration from LWLicense.GenerateSiteConfig, resets the class
            // counts of the FLOATING site from licence data, and inserts the result as the CNF /
            // SITECONFIG / General row. Every failure is logged to file and swallowed, and the
            // method returns nothing, so callers cannot tell whether the row was written.
            string strConfig = string.Empty;
            string strOptcode = string.Empty;
            bool isNetwork = false;
            int _maxCount = 0;
            Hashtable HTProducts = null;            
            StringBuilder sbQuery = new StringBuilder();
            Database db = null;
            string strDBType=string.Empty;
            try
            {
                strConfig = LWLicense.GenerateSiteConfig();
                // This runs before the empty check below, so an empty config makes XElement.Parse
                // throw. That exception is rethrown into the catch at the end of the method, and
                // no insert happens.
                HTProducts = GetSessionTypesDetails(strConfig);
                if (!string.IsNullOrEmpty(strConfig))
                {
                    //Update optcode value
                    XElement XEProducts = XElement.Parse(strConfig);
                    // Only the FLOATING site is rewritten; other USERSITE entries keep the counts
                    // that GenerateSiteConfig produced.
                    foreach (XElement XE1 in XEProducts.Descendants("USERSITES").Descendants("USERSITE").Where(c => c.Attribute("NAME").Value.Equals("FLOATING")).Select(c => c))
                    {
                        foreach (XElement XE2 in XE1.Elements("USERCLASS").Select(c => c))
                        {
                            // The class NAME is looked up in the SESSIONTYPE NAME to OPTIONCODE
                            // map, and getOptCodeInforamtion turns that option code into
                            // _maxCount. For example, USERCLASS NAME="Analytic" uses the
                            // OPTIONCODE of SESSIONTYPE NAME="Analytic". A name missing from the
                            // map gives null from the Hashtable indexer, which Convert.ToString
                            // passes on as an empty string.
                            LWLicense.getOptCodeInforamtion(Convert.ToString(HTProducts[XE2.Attribute("NAME").Value]), out strOptcode, out isNetwork, out _maxCount);
                            // The USERCLASS element must already carry a COUNT attribute; if it
                            // does not, this line throws.
                            XE2.Attribute("COUNT").Value = _maxCount.ToString();
                        }
                    }

                    if (theLWRegistry != null)
                    {
                        // The database type is used only by QueryDateTime, which formats the
                        // creation-time literal for the current provider. When theLWRegistry is
                        // null, an empty type string is passed instead.
                        strDBType = theLWRegistry.DatabaseType.ToString();
                    }

                    //Insert Query
                    sbQuery.Append("INSERT INTO DATASTORE(Key1,Key2,Key3,Version,Data,DateTime_Created,Created_By,hSec) VALUES (");
                    // Version is fixed at 1 and hSec at 0. The two ? placeholders are bound by
                    // position, so the XML must be added to Parameters before the creator name.
                    sbQuery.Append("'CNF','SITECONFIG','General',1,?,");
                    sbQuery.Append(LogonInfo.QueryDateTime(DateTime.Now, strDBType) + ",");
                    sbQuery.Append("?,");
                    sbQuery.Append("0 )");
                    db = LogonInfo.CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName));
                    DbCommand theSqlStringCommand = db.DbProviderFactory.CreateCommand();
                    theSqlStringCommand = db.GetSqlStringCommand(sbQuery.ToString());
                    theSqlStringCommand.CommandType = System.Data.CommandType.Text;
                    theSqlStringCommand.Connection = db.CreateConnection();

                    DbParameter xmlConfigParam = theSqlStringCommand.CreateParameter();
                    // With positional ? placeholders, the parameters get no names, and only the
                    // order of the Add calls decides which value fills which slot.
                    xmlConfigParam.ParameterName = "";
                    xmlConfigParam.Value = XEProducts.ToString();
                    theSqlStringCommand.Parameters.Add(xmlConfigParam);
                    DbParameter createdByParam = theSqlStringCommand.CreateParameter();
                    createdByParam.ParameterName = "";
                    // The creator is taken from the form's user textbox, upper-cased and trimmed,
                    // rather than from a method argument.
                    createdByParam.Value = UserTextBox.Text.ToUpperInvariant().Trim();
                    theSqlStringCommand.Parameters.Add(createdByParam);
                    db.ExecuteNonQuery(theSqlStringCommand);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.C.ToString() + " AddDefSite", Error.LOG_TYPE.APPLICATION.ToString());
            }
        }

        // Get UserClass details
        private Hashtable GetSessionTypesDetails(string strSiteConfig)
        {
            // Maps each SESSIONTYPE element's NAME to its OPTIONCODE across the whole document, in
            // any nesting. A duplicate NAME makes Hashtable.Add throw an ArgumentException, and a
            // missing attribute throws a NullReferenceException. The catch rethrows, so the
            // caller, AddDefaultSiteConfiguration, handles every error.
            Hashtable HTSessionType = new Hashtable();
            try
            {
                XElement XEProducts = XElement.Parse(strSiteConfig);
                foreach (XElement XE1 in XEProducts.Descendants("SESSIONTYPE").Select(c => c))
                {
                    HTSessionType.Add(XE1.Attribute("NAME").Value, XE1.Attribute("OPTIONCODE").Value);
                }
            }
            catch
            {
                throw;
            }
            return HTSessionType;
        }

        //Get UserEmailAddress
        private string GetUserEmailAddress(int userId, string strDatabaseName)
        {
            // Returns EMAIL_ADDRESS from the USERHEAD row whose UNUMBER matches userId, compared
            // as a quoted literal. If several rows match, the last one read wins. A missing row,
            // NULL column, null theSessionProxy or logged error gives an empty string.
            string strEmail = string.Empty;
            string strSql = string.Empty;
            try
            {
                if (theSessionProxy != null)
                {
                    strSql = "SELECT EMAIL_ADDRESS FROM USERHEAD WHERE UNUMBER = '" + userId.ToString() + "' ";
                    Database db = LogonInfo.CreateDatabase(theSessionProxy.GetConnectionString(strDatabaseName));
                    using (IDataReader dr = db.ExecuteReader(CommandType.Text, strSql))
                    {
                        if (dr != null)
                        {
                            while (dr.Read())
                            {
                                strEmail = Convert.ToString(dr["EMAIL_ADDRESS"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.C.ToString() + " GetUserSiteD", Error.LOG_TYPE.APPLICATION.ToString());
            }
            return strEmail;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose. CleanUpClient runs on
            // every Dispose call, including disposing == false, and it runs before base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            CleanUpClient();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogonForm));
            this.LogoPictureBox = new System.Windows.Forms.PictureBox();
            this.LanguageGroupBox = new System.Windows.Forms.GroupBox();
            this.LanguageListBox = new System.Windows.Forms.ListBox();
            this.DatabaseGroupBox = new System.Windows.Forms.GroupBox();
            this.DataBaseListBox = new System.Windows.Forms.ListBox();
            this.UserGroupBox = new System.Windows.Forms.GroupBox();
            this.UserLabel = new System.Windows.Forms.Label();
            this.UserTextBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.btnCancelButton = new System.Windows.Forms.Button();
            this.btnLoginButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
            this.LanguageGroupBox.SuspendLayout();
            this.DatabaseGroupBox.SuspendLayout();
            this.UserGroupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // LogoPictureBox
            // 
            this.LogoPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(this.LogoPictureBox, 2);
            this.LogoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("LogoPictureBox.Image")));
            this.LogoPictureBox.Location = new System.Drawing.Point(3, 6);
            this.LogoPictureBox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.LogoPictureBox.Name = "LogoPictureBox";
            this.LogoPictureBox.Padding = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.LogoPictureBox.Size = new System.Drawing.Size(217, 57);
            this.LogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.LogoPictureBox.TabIndex = 2;
            this.LogoPictureBox.TabStop = false;
            // 
            // LanguageGroupBox
            // 
            this.LanguageGroupBox.Controls.Add(this.LanguageListBox);
            this.LanguageGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageGroupBox.Location = new System.Drawing.Point(410, 69);
            this.LanguageGroupBox.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
            this.LanguageGroupBox.Name = "LanguageGroupBox";
            this.LanguageGroupBox.Size = new System.Drawing.Size(176, 150);
            this.LanguageGroupBox.TabIndex = 11;
            this.LanguageGroupBox.TabStop = false;
            this.LanguageGroupBox.Text = "Select Language";
            // 
            // LanguageListBox
            // 
            this.LanguageListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LanguageListBox.FormattingEnabled = true;
            this.LanguageListBox.HorizontalScrollbar = true;
            this.LanguageListBox.Location = new System.Drawing.Point(14, 19);
            this.LanguageListBox.Name = "LanguageListBox";
            this.LanguageListBox.Size = new System.Drawing.Size(149, 121);
            this.LanguageListBox.TabIndex = 2;
            this.LanguageListBox.SelectedIndexChanged += new System.EventHandler(this.LanguageListBox_SelectedIndexChanged);
            // 
            // DatabaseGroupBox
            // 
            this.DatabaseGroupBox.Controls.Add(this.DataBaseListBox);
            this.DatabaseGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DatabaseGroupBox.Location = new System.Drawing.Point(225, 69);
            this.DatabaseGroupBox.Margin = new System.Windows.Forms.Padding(6, 3, 6, 3);
            this.DatabaseGroupBox.Name = "DatabaseGroupBox";
            this.DatabaseGroupBox.Size = new System.Drawing.Size(176, 150);
            this.DatabaseGroupBox.TabIndex = 10;
            this.DatabaseGroupBox.TabStop = false;
            this.DatabaseGroupBox.Text = "Select Database";
            // 
            // DataBaseListBox
            // 
            this.DataBaseListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DataBaseListBox.FormattingEnabled = true;
            this.DataBaseListBox.HorizontalScrollbar = true;
            this.DataBaseListBox.Location = new System.Drawing.Point(13, 19);
            this.DataBaseListBox.Name = "DataBaseListBox";
            this.DataBaseListBox.Size = new System.Drawing.Size(149, 121);
            this.DataBaseListBox.TabIndex = 2;
            this.DataBaseListBox.SelectedIndexChanged += new System.EventHandler(this.DataBaseListBox_SelectedIndexChanged);
            // 
            // UserGroupBox
            // 
            this.UserGroupBox.Controls.Add(this.btnCancelButton);
            this.UserGroupBox.Controls.Add(this.PasswordTextBox);
            this.UserGroupBox.Controls.Add(this.btnLoginButton);
            this.UserGroupBox.Controls.Add(this.PasswordLabel);
            this.UserGroupBox.Controls.Add(this.UserTextBox);
            this.UserGroupBox.Controls.Add(this.UserLabel);
            this.UserGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserGroupBox.Location = new System.Drawing.Point(9, 69);
            this.UserGroupBox.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.UserGroupBox.Name = "UserGroupBox";
            this.UserGroupBox.Size = new System.Drawing.Size(207, 150);
            this.UserGroupBox.TabIndex = 2;
            this.UserGroupBox.TabStop = false;
            this.UserGroupBox.Text = "User Login";
            // 
            // UserLabel
            // 
            this.UserLabel.AutoSize = true;
            this.UserLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserLabel.Location = new System.Drawing.Point(12, 20);
            this.UserLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.UserLabel.Name = "UserLabel";
            this.UserLabel.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.UserLabel.Size = new System.Drawing.Size(32, 19);
            this.UserLabel.TabIndex = 5;
            this.UserLabel.Text = "User";
            this.UserLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UserTextBox
            // 
            this.UserTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.UserTextBox.Location = new System.Drawing.Point(15, 40);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.Size = new System.Drawing.Size(177, 20);
            this.UserTextBox.TabIndex = 4;
            this.UserTextBox.Enter += new System.EventHandler(this.TextBox_Enter);
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordLabel.Location = new System.Drawing.Point(12, 64);
            this.PasswordLabel.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Padding = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.PasswordLabel.Size = new System.Drawing.Size(56, 19);
            this.PasswordLabel.TabIndex = 6;
            this.PasswordLabel.Text = "Password";
            this.PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.PasswordTextBox.Location = new System.Drawing.Point(15, 85);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.Size = new System.Drawing.Size(177, 20);
            this.PasswordTextBox.TabIndex = 9;
            this.PasswordTextBox.UseSystemPasswordChar = true;
            this.PasswordTextBox.Enter += new System.EventHandler(this.TextBox_Enter);
            this.PasswordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PasswordTextBox_KeyPress);
            // 
            // btnCancelButton
            // 
            this.btnCancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancelButton.Location = new System.Drawing.Point(116, 116);
            this.btnCancelButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.btnCancelButton.Name = "btnCancelButton";
            this.btnCancelButton.Size = new System.Drawing.Size(77, 25);
            this.btnCancelButton.TabIndex = 10;
            this.btnCancelButton.Text = "Cancel";
            this.btnCancelButton.UseVisualStyleBackColor = true;
            this.btnCancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // btnLoginButton
            // 
            this.btnLoginButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLoginButton.Location = new System.Drawing.Point(31, 116);
            this.btnLoginButton.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.btnLoginButton.Name = "btnLoginButton";
            this.btnLoginButton.Size = new System.Drawing.Size(77, 25);
            this.btnLoginButton.TabIndex = 9;
            this.btnLoginButton.Text = "OK";
            this.btnLoginButton.UseVisualStyleBackColor = true;
            this.btnLoginButton.Click += new System.EventHandler(this.LoginButton_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.LogoPictureBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.LanguageGroupBox, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.UserGroupBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.DatabaseGroupBox, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(596, 226);
            this.tableLayoutPanel1.TabIndex = 13;
            // 
            // LogonForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(596, 226);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogonForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRILETOR - User Login";
            this.Shown += new System.EventHandler(this.LogonForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
            this.LanguageGroupBox.ResumeLayout(false);
            this.DatabaseGroupBox.ResumeLayout(false);
            this.UserGroupBox.ResumeLayout(false);
            this.UserGroupBox.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
