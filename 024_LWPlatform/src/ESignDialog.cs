/*
 * Shows a modal e-signature prompt that collects a user, password and reason, checks the
 * credentials, optionally stores a new reason in REASONMASTER, and closes with DialogResult.OK
 * after setting ESignComments, User and UserId for the caller. Two data paths exist: the first two
 * constructors use an Enterprise Library Database from LogonInfo.CreateDatabase, while the
 * three-argument constructor builds an OleDbConnection and sets the wrapper flag that the Load
 * handler, the settings reader and the database credential check branch on. On Load, registry and
 * workstation-exception details come from the authentication proxy first, because the OK handler
 * later reads them to choose between directory and database checking. SYSMGR settings read on Load
 * decide whether saved reasons fill the combo and whether free text may be typed. The OK handler
 * validates the input, checks the credentials, allows three failed attempts before cancelling, and
 * saves the reason.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Drawing;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace LWPlatform
{
    public partial class ESignDialog : Form
    {
        /// <summary>
        /// Enterprise Library handle for the non-wrapper path; the first two constructors set it,
        /// and GetEsignReasonSetting replaces it with a new instance on every call outside wrapper
        /// mode. The wrapper constructor leaves it null.
        /// </summary>
        Database db;
        /// <summary>
        /// Set from SYSMGR on Load. Load treats 0 as off and any other value as on before calling
        /// FillComments.
        /// </summary>
        int mintAllowPreviousComments = 0;
        /// <summary>
        /// Load treats any nonzero value as allowing typed text, but FillComments allows it only
        /// for -1, so a stored 1 gives an editable combo when saved reasons are off and a pick-only
        /// list when they are on.
        /// </summary>
        int mintAllowCustomComments = 0;
        /// <summary>
        /// Only -1 sorts the reason list by REASONORDER descending; any other value keeps ascending
        /// order.
        /// </summary>
        int mintLatestReasonAtTop = 0;
        /// <summary>
        /// Chooses the flow: "DEFAULT" hides the credential panel in ConfigureAuthPanel, any value
        /// containing "AUTHENTICATION" makes the OK handler require and check credentials, and any
        /// other value needs only a comment.
        /// </summary>
        private string mstrESignType = "";
        private string mstrESignComments = "";
        /// <summary>
        /// Starts at 1 and is raised on each failed check while below 3. Trace: first failure sets
        /// it to 2, second to 3, and the third failure finds it not below 3 and cancels the dialog.
        /// </summary>
        private int mintRetryCount = 1;
        private const string MSG_TITLE = "ESIGNATURE";
        /// <summary>
        /// Backing field for ESignApplyToAll; the OK handler copies the checkbox into it on every
        /// press, before any validation, so it is set even when the press fails.
        /// </summary>
        bool isESignApplyToAll = false;

        /// <summary>
        /// Text appended to the localized "ESignature required for" header. Being readonly, it is
        /// fixed by whichever constructor ran, and RefreshGUI rebuilds the header from it on Load.
        /// </summary>
        readonly string reasonForEsign;

        /// <summary>
        /// Filled by InitializeSyscfgValues on Load. If the proxy is null or the call fails it
        /// stays null, GetLWRegGroupname then returns an empty name and GetAuthenticationType may
        /// return null, which sends the OK handler down the database path.
        /// </summary>
        private LWRegistry theLWRegistry;
        /// <summary>
        /// Workstation override consulted by GetAuthenticationType; it applies only when its
        /// database name matches the current one and its code is AUTHENTICATIONSINGLESIGNON.
        /// </summary>
        private LWWorkstationException theLWWorkstationException;

        #region Instance variables for Wrapper
        /// <summary>
        /// Created only by the three-argument constructor and left closed; methods open it around
        /// each use. While it is null, GetUserIdByInitials takes the Database path instead.
        /// </summary>
        private OleDbConnection Conn = null;
        /// <summary>
        /// Holds the last LWREGISTRY query built by the connection-string overload of
        /// GetAuthenticationType.
        /// </summary>
        private OleDbCommand Cmd = null;
        private string strConnString = null;
        /// <summary>
        /// True only after the three-argument constructor or the setter; it switches settings
        /// reads, reason loading and database credential checks onto the OleDb connection and skips
        /// localization on Load.
        /// </summary>
        private bool bISWrapperCalling = false;


        #endregion

        /// <summary>
        /// Holds the reason text only after a successful OK; callers read it once ShowDialog
        /// returns.
        /// </summary>
        public string ESignComments
        {
            get { return mstrESignComments; }
            set { mstrESignComments = value; }

        }

        private string user;

        /// <summary>
        /// The setter returns early when the value is unchanged, so assigning the same initials
        /// twice runs one lookup; any other assignment queries USERHEAD through GetUserIdByInitials
        /// and overwrites UserId.
        /// </summary>
        public string User
        {
            get { return user; }
            set
            {
                if (user == value)
                    return;

                user = value;
                UserId = GetUserIdByInitials(user);
            }
        }

        /// <summary>
        /// Null when no USERHEAD row matches the initials or when the lookup throws, since
        /// GetUserIdByInitials logs errors and returns null.
        /// </summary>
        public int? UserId { get; private set; }

        /// <summary>
        /// Gets and sets a value indicating whether for Apply To All.
        /// </summary>
        /// <value>
        /// <c>true</c> if for Apply To All; otherwise, <c>false</c>.
        /// </value>
        public bool ESignApplyToAll
        {
            get { return isESignApplyToAll; }
            set { isESignApplyToAll = value; }
        }

        #region Instance Properties for Wrapper

        /// <summary>
        /// Passed to error logging in wrapper mode. Setting it only stores the string and does not
        /// rebuild Conn.
        /// </summary>
        public string ConnString
        {
            get { return strConnString; }
            set { strConnString = value; }
        }

        /// <summary>
        /// Setting this to true does not create Conn; only the three-argument constructor does.
        /// </summary>
        public bool ISWrapperCalling
        {
            get { return bISWrapperCalling; }
            set { bISWrapperCalling = value; }
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Uses the "AUTHENTICATION" type with an empty reason, so the header keeps its designer
        /// text until RefreshGUI runs on Load. InitializeComponent must come first because
        /// ConfigureAuthPanel moves controls it creates.
        /// </summary>
        public ESignDialog()
        {
            InitializeComponent();
            mstrESignType = "AUTHENTICATION";
            reasonForEsign = "";
            db = LogonInfo.CreateDatabase();
            ConfigureAuthPanel();
        }
        /// <summary>
        /// The header set here is rebuilt the same way by RefreshGUI on Load, which also localizes
        /// the other captions.
        /// </summary>
        public ESignDialog(string ESignType, string ReasonForESign)
        {
            InitializeComponent();
            mstrESignType = ESignType;

            reasonForEsign = ReasonForESign;
            lblComment.Text = Localize.GetLocalText(0,"ESignature required for") + " " + reasonForEsign;

            db = LogonInfo.CreateDatabase();
            ConfigureAuthPanel();
        }
        /// <summary>
        /// Wrapper setup: no Database is created, Conn is built but not opened, and the flag makes
        /// Load skip RefreshGUI, so the header set here is the one shown and the other captions
        /// keep their designer text.
        /// </summary>
        public ESignDialog(string ESignType, string ReasonForESign, string ConnectionString)
        {
            InitializeComponent();
            mstrESignType = ESignType;
            reasonForEsign = ReasonForESign;
            lblComment.Text = Localize.GetLocalText(0,"ESignature required for") + " " + reasonForEsign;
            Conn = new OleDbConnection(ConnectionString);
            strConnString = ConnectionString;
            bISWrapperCalling = true;
            ConfigureAuthPanel();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Runs for the OK button and for Enter in the password box or comment combo. Missing input
        /// returns with a message; a failed check shows a message, counts an attempt and logs; a
        /// pass saves the reason, publishes the results and sets DialogResult.OK. Any exception is
        /// logged and the dialog stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            System.Data.DataSet dtUsers = new System.Data.DataSet();
            string strMsg = "";

            XmlDocument xmlDoc = new XmlDocument();

            // Copied before validation, so a press that fails validation still updates
            // ESignApplyToAll.
            if (chkApplyToAll.Checked)
            {
                ESignApplyToAll = true;
            }
            else
            {
                ESignApplyToAll = false;
            }

            try
            {
                // Builds an ESignComment element carrying the comment (apostrophes doubled), the
                // current time and the logged-on user id, then serializes it into value.
                XmlNode objXmlNodeESign = xmlDoc.CreateNode(XmlNodeType.Element, "ESignComment", "");
                XmlAttribute objXmlAttribute = xmlDoc.CreateAttribute("ApplicationID");
                objXmlAttribute.Value = "1";
                objXmlNodeESign.Attributes.SetNamedItem(objXmlAttribute);
                objXmlAttribute = xmlDoc.CreateAttribute("PrivID");
                objXmlAttribute.Value = "1";
                objXmlNodeESign.Attributes.SetNamedItem(objXmlAttribute);
                objXmlAttribute = xmlDoc.CreateAttribute("CommentDesc");
                objXmlAttribute.Value = cmbComments.Text.Replace("'", "''");
                objXmlNodeESign.Attributes.SetNamedItem(objXmlAttribute);
                objXmlAttribute = xmlDoc.CreateAttribute("UseTimeStamp");
                objXmlAttribute.Value = DateTime.Now.ToString();
                objXmlNodeESign.Attributes.SetNamedItem(objXmlAttribute);
                objXmlAttribute = xmlDoc.CreateAttribute("UserID");
                objXmlAttribute.Value = LogonInfo.UserID.ToString();
                objXmlNodeESign.Attributes.SetNamedItem(objXmlAttribute);
                string value = objXmlNodeESign.OuterXml;
                
                    // Contains rather than equality, so any type text that includes
                    // "AUTHENTICATION" takes the credential path.
                    if (mstrESignType.Contains("AUTHENTICATION"))
                    {
                        // Messages accumulate so one box lists every missing field, and focus goes
                        // to the first gap in the order user, password, comment. Example: user
                        // filled, password and comment blank gives two lines and focus on the
                        // password box.
                        if (txtUser.Text.Trim().Length <= 0)
                        {
                            strMsg = Localize.GetLocalText(0, "Enter User Name") + "\n\r";
                            txtUser.Focus();
                        }
                        if (txtPassword.Text.Trim().Length <= 0)
                        {
                            strMsg = strMsg + Localize.GetLocalText(0, "Enter Password") + "\n\r";
                            if (txtUser.Text.Trim().Length > 0)
                            {
                                txtPassword.Focus();
                            }
                        }
                        if (cmbComments.Text.Trim().Length <= 0)
                        {
                            strMsg = strMsg + Localize.GetLocalText(0, "Enter Comments") + "\n\r";
                            if (txtUser.Text.Trim().Length > 0 && txtPassword.Text.Trim().Length > 0)
                            {
                                cmbComments.Focus();
                            }
                        }
                        // Missing input returns before any check, so it does not count as a failed
                        // attempt and is not logged.
                        if (strMsg.Trim().Length > 0)
                        {
                            MessageBox.Show(strMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                        // The finally block restores the default cursor on every exit, including
                        // the early returns below.
                        Cursor = Cursors.WaitCursor;
                        // A null type becomes empty and, like any text other than exactly "AD"
                        // after trimming (case-sensitive), selects the database check.
                        if ((GetAuthenticationType() ?? string.Empty).Trim().Equals("AD"))
                        {
                            // Only the account already logged on through LDAP may sign, compared
                            // case-insensitively after trimming; any other name fails without
                            // contacting the directory and costs an attempt.
                            if (txtUser.Text.ToUpper().Trim().CompareTo(LogonInfo.LDAPUserID.ToUpper().Trim()) == 0)
                            {
                                // IsValidUser binds to the directory with these credentials and
                                // also requires membership of the registry's authentication group.
                                if (IsValidUser(txtUser.Text.Trim(), txtPassword.Text.Trim()) == false)
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Authentication failed. Please try again!"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    
                                    // Below the limit the password is cleared and the user name
                                    // selected for another try; at the limit the dialog closes as
                                    // cancelled.
                                    if (mintRetryCount < 3)
                                    {
                                        mintRetryCount = mintRetryCount + 1;
                                        txtPassword.Clear();
                                        txtUser.SelectAll();
                                        txtUser.Focus();
                                    }
                                    else
                                    {
                                        DialogResult = DialogResult.Cancel;
                                    }

                                    // Logged after every failed attempt, including the one that
                                    // cancels the dialog.
                                    LWErrorHandler.LogErrorToDB("Error while authenticating user in ESignature dialog!", Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ESignDialog", "btnOk_Click");
                                }
                                else
                                {
                                    if (cmbComments.Text.Trim().Length <= 0)
                                    {
                                        strMsg = strMsg + Localize.GetLocalText(0, "Enter Comments") + "\n\r";
                                        cmbComments.Focus();
                                    }
                                    else
                                    {
                                        // The reason is stored only when SAVE_CUSTOM_REASON is
                                        // nonzero and the text is not already in REASONMASTER.
                                        SaveComments(cmbComments.Text, db);

                                        ESignComments = cmbComments.Text;
                                        // Assigning User also resolves UserId through a USERHEAD
                                        // query.
                                        User = txtUser.Text.Trim();
                                        // Setting DialogResult on a modal form closes it and
                                        // returns OK to the caller.
                                        DialogResult = DialogResult.OK;
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Authentication failed. Please try again!"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (mintRetryCount < 3)
                                {
                                    mintRetryCount = mintRetryCount + 1;
                                    txtPassword.Clear();
                                    txtUser.SelectAll();
                                    txtUser.Focus();
                                }
                                else
                                {
                                    DialogResult = DialogResult.Cancel;
                                }

                                LWErrorHandler.LogErrorToDB("Error while authenticating user in ESignature dialog!", Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ESignDialog", "btnOk_Click");
                            }
                        }
                        else
                        {
                            // The database path passes the untrimmed text, unlike the directory
                            // path, which trims both values.
                            if (IsValidDatabaseUser(txtUser.Text, txtPassword.Text) == true)
                            {
                                if (cmbComments.Text.Trim().Length <= 0)
                                {
                                    strMsg = strMsg + Localize.GetLocalText(0, "Enter Comments") + "\n\r";
                                    cmbComments.Focus();
                                }
                                else
                                {
                                    SaveComments(cmbComments.Text, db);

                                    ESignComments = cmbComments.Text;
                                    User = txtUser.Text.Trim();
                                    DialogResult = DialogResult.OK;
                                }
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Authentication failed. Please try again!"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                if (mintRetryCount < 3)
                                {
                                    mintRetryCount = mintRetryCount + 1;
                                    txtPassword.Clear();
                                    txtUser.SelectAll();
                                    txtUser.Focus();
                                }
                                else
                                {
                                    DialogResult = DialogResult.Cancel;
                                }

                                LWErrorHandler.LogErrorToDB("Error while authenticating user in ESignature dialog!", Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "ESignDialog", "btnOk_Click");
                            }
                        }
                    }
                    else
                    {
                        // Types without "AUTHENTICATION" need only a comment. User still comes
                        // from the user box, which ConfigureAuthPanel prefilled with the logon
                        // initials for "DEFAULT".
                        if (cmbComments.Text.Trim().Length <= 0)
                        {
                            strMsg = strMsg + Localize.GetLocalText(0, "Enter Comments") + "\n\r";
                            cmbComments.Focus();
                        }
                        else
                        {
                            SaveComments(cmbComments.Text, db);

                            ESignComments = cmbComments.Text;
                            User = txtUser.Text.Trim();
                            DialogResult = DialogResult.OK;
                        }
                    }
                    return;
            }
            catch (Exception errExec)
            {
                // Exceptions are logged and the dialog stays open, so the user can press OK again;
                // the attempt count is not raised.
                LWErrorHandler.LogErrorToDB(errExec, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
            }
            finally
            {
                Cursor = Cursors.Default;
            }

        }
        /// <summary>
        /// The designer also gives this button DialogResult.Cancel and makes it the form's
        /// CancelButton, so Escape closes the dialog the same way.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Order matters: registry and workstation details load first so the OK handler can choose
        /// the check; then captions and the reason list are prepared for the current mode.
        /// </summary>
        private void ESignatureAuthentication_Load(object sender, EventArgs e)
        {
            // Fills theLWRegistry and theLWWorkstationException from the authentication proxy;
            // without them the directory group name is empty and the workstation override is
            // skipped.
            InitializeSyscfgValues(Environment.UserName, LogonInfo.DatabaseName);
            // Only the non-wrapper path localizes captions; wrapper mode keeps the constructor
            // header and designer captions.
            if (bISWrapperCalling == false)
            {
                RefreshGUI();

                try
                {
                    mintAllowPreviousComments = GetEsignReasonSetting("ALLOW_PREVIOUS_REASON");
                    mintAllowCustomComments = GetEsignReasonSetting("ALLOW_CUSTOM_REASON");
                    mintLatestReasonAtTop = GetEsignReasonSetting("AUDIT_REASON_LATEST_AT_TOP");

                    // With saved reasons off, the list stays empty and only the custom flag
                    // decides whether typing is allowed: 0 gives a pick-only list, any other value
                    // an editable box.
                    if (mintAllowPreviousComments == 0)
                    {
                        cmbComments.Items.Clear();

                        if (mintAllowCustomComments == 0)
                        {
                            cmbComments.DropDownStyle = ComboBoxStyle.DropDownList;
                        }
                        else
                        {
                            cmbComments.DropDownStyle = ComboBoxStyle.DropDown;
                        }

                    }
                    else
                    {
                        FillComments();
                    } 

                }

                catch (Exception e1)
                {
                    LWErrorHandler.LogErrorToDB(e1, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
                }
            }
            else
            {
                try
                {
                    mintAllowPreviousComments = GetEsignReasonSetting("ALLOW_PREVIOUS_REASON");
                    mintAllowCustomComments = GetEsignReasonSetting("ALLOW_CUSTOM_REASON");
                    mintLatestReasonAtTop = GetEsignReasonSetting("AUDIT_REASON_LATEST_AT_TOP");
                    // In wrapper mode the style is not changed when saved reasons are off, so the
                    // combo keeps its designer default of DropDown and stays editable.
                    if (mintAllowPreviousComments == 0)
                    {
                        cmbComments.Items.Clear();
                    }
                    else
                    {
                        // The OleDb overload loads the same reasons through Conn but adds no
                        // leading blank item.
                        FillComments(ISWrapperCalling);
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                    Assembly.GetExecutingAssembly().FullName, "ESignDialog",
                                                                    "ESignatureAuthentication_Load", ConnString);
                }
            }

            // Starts input in the user box; for "DEFAULT" that box sits in the hidden panel.
            txtUser.Focus();

        }
        /// <summary>
        /// Enter (character 13) submits as if OK were clicked; marking it handled stops the key
        /// being processed further by the text box.
        /// </summary>
        private void txtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                btnOk_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same Enter-to-submit behaviour for the comment combo, so a reason can be typed and
        /// confirmed from the keyboard.
        /// </summary>
        private void cmbComments_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 13)
            {
                btnOk_Click(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Autocompletes the reason after each key release; errors are logged as cautions instead
        /// of reaching the user.
        /// </summary>
        private void cmbComments_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                AutoCompleteCombo(cmbComments, e);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, "ESignDialog",
                                                                "cmbComments_KeyUp");
            }
        }
        /// <summary>
        /// Sets the combo style from the custom flag (-1 editable, otherwise pick-only), loads
        /// REASONDESC ordered by REASONORDER (descending only for -1), and puts an empty item
        /// first. Example: reasons "A","B" give items "", "A", "B" with the blank one selected, so
        /// no reason is preselected.
        /// </summary>
        private void FillComments()
        {
            System.Data.DataSet dt = new System.Data.DataSet();
            System.Data.DataSet dtUsers = new System.Data.DataSet();
            try
            {
                LogonInfo.UserID.ToString();

                if (mintAllowCustomComments == -1)
                    cmbComments.DropDownStyle = ComboBoxStyle.DropDown;
                else
                    cmbComments.DropDownStyle = ComboBoxStyle.DropDownList;

                string strQuery;
                string alisDesc = string.Empty;
                if (mintLatestReasonAtTop == -1)
                    alisDesc = " DESC";

                strQuery = "SELECT REASONDESC FROM REASONMASTER ORDER BY REASONORDER " + alisDesc;

                cmbComments.Items.Add("");
                // The using block disposes the DataSet returned by the query once its rows are
                // copied into the combo.
                using (dt = db.ExecuteDataSet(CommandType.Text, strQuery))
                {
                    foreach (DataRow row in dt.Tables[0].Rows)
                    {
                        cmbComments.Items.Add(row.ItemArray[0].ToString());
                    }
                }

                if (cmbComments.Items.Count > 0)
                    cmbComments.SelectedIndex = 0;
            }
            catch (Exception errLoad)
            {
                LWErrorHandler.LogErrorToDB(errLoad, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString());
            }

        }
        /// <summary>
        /// Unlike the Database overload, Conn is opened and closed around the fill and no blank
        /// item is added, so the first reason returned is preselected.
        /// </summary>
        private void FillComments(bool IsConnectionString)
        {
            System.Data.DataSet dt = new System.Data.DataSet();
            System.Data.DataSet dtUsers = new System.Data.DataSet();
            try
            {
                if (mintAllowCustomComments == -1)
                    cmbComments.DropDownStyle = ComboBoxStyle.DropDown;
                else
                    cmbComments.DropDownStyle = ComboBoxStyle.DropDownList;

                string strQuery;
                string alisDesc = string.Empty;
                if (mintLatestReasonAtTop == -1)
                    alisDesc = " DESC";

                strQuery = "SELECT REASONDESC FROM REASONMASTER ORDER BY REASONORDER " + alisDesc;


                Conn.Open();
                new OleDbDataAdapter(strQuery, Conn).Fill(dt);
                Conn.Close();

                foreach (DataRow row in dt.Tables[0].Rows)
                {
                    cmbComments.Items.Add(row.ItemArray[0].ToString());
                }
                if (cmbComments.Items.Count > 0)
                    cmbComments.SelectedIndex = 0;
            }
            catch (Exception errLoad)
            {
                LWErrorHandler.LogErrorToDB(errLoad.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, "ESignDialog",
                                                                "IsConnectionString", ConnString);
            }

        }
        /// <summary>
        /// Looks up UNUMBER by initials, comparing the trimmed upper-cased argument with
        /// UPPER(INITIALS). With Conn null it uses the Database with a named parameter; otherwise
        /// it uses Conn with a positional ? parameter. Errors are logged and give null.
        /// </summary>
        private int? GetUserIdByInitials(string initials)
        {
            bool closeConnection = false;
            try
            {
                if (Conn == null)
                {
                    using (var command = db.GetSqlStringCommand("SELECT UNUMBER FROM USERHEAD WHERE UPPER(INITIALS) = " + db.BuildParameterName("INITIALS")))
                    {
                        db.AddInParameter(command, "INITIALS", DbType.String, initials.Trim().ToUpper());
                        object dbValue = db.ExecuteScalar(command);
                        // Null or DBNull means no matching user, so the method returns null.
                        if (dbValue != null && dbValue != DBNull.Value)
                            return int.Parse(dbValue.ToString());
                    }
                    return null;
                }

                // Opens Conn only if it is not already open and records that, so the finally block
                // closes only what this method opened.
                if (Conn.State != ConnectionState.Open)
                {
                    Conn.Open();
                    closeConnection = true;
                }

                var defaultQuery = "SELECT UNUMBER FROM USERHEAD WHERE UPPER(INITIALS) = ?";

                using (var thisCommand = new OleDbCommand(defaultQuery, Conn))
                {
                    thisCommand.CommandType = CommandType.Text;
                    thisCommand.Parameters.AddWithValue("@INITIALS", initials.Trim().ToUpper());

                    object returnValue = thisCommand.ExecuteScalar();

                    // Only null is tested here; a DBNull value makes int.Parse throw, which is
                    // logged and ends with null.
                    if (returnValue != null)
                        return int.Parse(returnValue.ToString());
                }
            }
            catch (Exception errLoad)
            {
                LWErrorHandler.LogErrorToDB(errLoad.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                              Assembly.GetExecutingAssembly().FullName, "ESignDialog",
                                                              "IsConnectionString", ConnString);
            }
            finally
            {
                if (closeConnection) Conn.Close();
            }

            return null;
        }
        /// <summary>
        /// Passes only when the typed user equals the logon initials ignoring case and the typed
        /// password exactly equals the stored logon password; any exception is logged and counts as
        /// a failure.
        /// </summary>
        private bool ValidateUser()
        {
            try
            {
                if (txtUser.Text.Equals(LogonInfo.UserInitials, StringComparison.OrdinalIgnoreCase))
                {
                    if (LogonInfo.Password.Equals(txtPassword.Text, StringComparison.CurrentCulture))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception errLoad)
            {
                LWErrorHandler.LogErrorToDB(errLoad, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString());
                return false;
            }
        }
        /// <summary>
        /// Same comparison as the parameterless overload; it differs only in logging the message
        /// with the type, method and connection string.
        /// </summary>
        private bool ValidateUser(bool IsConnectionString)
        {
            try
            {
                if (txtUser.Text.Equals(LogonInfo.UserInitials, StringComparison.OrdinalIgnoreCase))
                {
                    if (LogonInfo.Password.Equals(txtPassword.Text, StringComparison.CurrentCulture))
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception errLoad)
            {
                LWErrorHandler.LogErrorToDB(errLoad.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, GetType().Name,
                                                                MethodBase.GetCurrentMethod().Name, ConnString);
                return false;
            }
        }
        /// <summary>
        /// This method authenticates users with AD credentials.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        private bool IsValidUser(string username, string password)
        {
            // Binds to the directory with the typed credentials and requires the account to belong
            // to the registry's authentication group. A failed bind, a missing account or an empty
            // group name all end in false.
            string domain = Environment.UserDomainName;

            // RootDSE gives the default naming context, so the search root follows the current
            // domain rather than a fixed path.
            var dserootdse = new DirectoryEntry("LDAP://RootDSE");
            var ldsroot = dserootdse.Properties["defaultNamingContext"].Value.ToString();
            dserootdse.Dispose();

            // The bind uses the typed credentials, so a wrong password makes FindOne throw, and
            // the catch below returns false.
            var de = new DirectoryEntry("LDAP://" + ldsroot, username, password);
            var deSearcher = new DirectorySearcher(de);
            deSearcher.SearchRoot = de;
            deSearcher.Filter = string.Format("(samAccountName={0})", username);

            string groupname;
            
            deSearcher.SearchScope = SearchScope.Subtree;
            try
            {
                SearchResult result = deSearcher.FindOne();

                // An empty group name, when no registry data is loaded or none is configured,
                // rejects the user even if the bind succeeded.
                groupname = GetLWRegGroupname();
                if (groupname.CompareTo("") == 0)
                    return false;

                bool inGroup = false;
                ResultPropertyValueCollection collection = result.Properties["memberOf"];
                if (collection.Count > 0)
                {
                    foreach (object obj in collection)
                    {
                        
                        // Takes the text between the first '=' and the next ',' of each memberOf
                        // entry, which is the group's own name. Example:
                        // "CN=Signers,OU=Groups,DC=x" yields "Signers", compared with the
                        // configured name ignoring case.
                        if ((obj.ToString().Split('=')[1].Split(',')[0].Trim()).Equals(groupname.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            inGroup = true;
                            break;
                        }
                        
                    }
                }

                // If FindOne finds nothing, reading its properties above throws, which is caught
                // below and also returns false.
                if (result != null && inGroup == true)
                    return true;
                else
                    return false;
            }
            catch (Exception errLoad)
            {
                // Failures are written to the log file rather than the database.
                LWErrorHandler.LogErrorToFile(errLoad, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the registry's authentication group, or an empty string when registry data is
        /// missing or reading it fails.
        /// </summary>
        private string GetLWRegGroupname()
        {
            string authenticationType = string.Empty;

            try
            {
                if (theLWRegistry != null)
                    authenticationType = theLWRegistry.AuthenticationGroup;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.CAUTION.ToString());
            }

            return authenticationType;

        }

        /// <summary>
        /// A workstation exception for the same database with code AUTHENTICATIONSINGLESIGNON
        /// overrides the registry's authentication type; otherwise the registry value is used.
        /// Returns null when neither is available or an error occurs.
        /// </summary>
        private string GetAuthenticationType()
        {
            string strDatabaseName = "";
            string authenticationType = null;

            try
            {
                // The database name is trimmed only on the logon form; elsewhere it is used as
                // stored, so trailing spaces there stop the workstation override from matching.
                if (LogonInfo.IsLogonForm)
                {
                    if (LogonInfo.DatabaseName != null)
                        strDatabaseName = LogonInfo.DatabaseName.Trim();
                }
                else
                {
                    strDatabaseName = LogonInfo.DatabaseName;
                }

                if (theLWWorkstationException != null)
                    if (theLWWorkstationException.DatabaseName.Equals(strDatabaseName))
                        if (theLWWorkstationException.WSExceptionCode.Equals("AUTHENTICATIONSINGLESIGNON"))
                            authenticationType = theLWWorkstationException.WSRegistryValue;
                
                if(string.IsNullOrEmpty(authenticationType))
                    if (theLWRegistry != null)
                        authenticationType = theLWRegistry.AuthenticationType;

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }

            return authenticationType;

        }
        /// <summary>
        /// Connection-string variant: looks for a WorkstationExceptions row for this machine and
        /// database with code AUTHENTICATIONTYPE, then falls back to LWREGISTRY. It matches a
        /// different exception code than the parameterless overload.
        /// </summary>
        private string GetAuthenticationType(string DBConnectinstring)
        {
            string SQLstr = "";
            string theDBName = "";
            object returnValue = null;

            DataSet dsWorkstationExceptions = new System.Data.DataSet();

            try
            {
                var dbConnection = new OleDbConnection(DBConnectinstring);

                dbConnection.Open();
                theDBName = LogonInfo.DatabaseName;

                SQLstr = "SELECT * FROM WorkstationExceptions WHERE WorkstationID=? AND DatabaseName=? AND WSExceptionCode='AUTHENTICATIONTYPE'";
                var exceptionAdapter = new OleDbDataAdapter(SQLstr, dbConnection);
                exceptionAdapter.SelectCommand.Parameters.AddWithValue("@WorkstationID", Environment.MachineName);
                exceptionAdapter.SelectCommand.Parameters.AddWithValue("@DatabaseName", theDBName ?? string.Empty);
                exceptionAdapter.Fill(dsWorkstationExceptions);

                // Each row overwrites the value, so with several matching rows the last one
                // returned wins.
                foreach (var theDataRow in dsWorkstationExceptions.Tables[0].Rows)
                    returnValue = ((DataRow)theDataRow)["WSRegistryValue"].ToString();

                if (returnValue != null)
                {
                    dbConnection.Close();
                    return returnValue.ToString();
                }

                SQLstr = "SELECT AUTHENTICATIONTYPE FROM LWREGISTRY WHERE DATABASENAME = ?";

                Cmd = new OleDbCommand(SQLstr, dbConnection);

                Cmd.CommandType = CommandType.Text;
                Cmd.Parameters.AddWithValue("@DATABASENAME", theDBName ?? string.Empty);
                returnValue = Cmd.ExecuteScalar().ToString();

                dbConnection.Close();

                return returnValue.ToString();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
                DialogResult = DialogResult.Cancel;
                return returnValue.ToString();
            }

        }

        /// <summary>
        /// Tests for an exact REASONDESC match; null becomes empty and apostrophes are doubled to
        /// keep the literal intact. Errors are logged and return false, so SaveComments then tries
        /// to insert.
        /// </summary>
        private bool IsCommentExist(string strComment, Database theConnection)
        {
            string strQuery = string.Empty;
            try
            {
                strQuery = "SELECT REASONID FROM REASONMASTER WHERE REASONDESC = '" + (strComment ?? string.Empty).Replace("'", "''") + "'";
                object objReasonID = theConnection.ExecuteScalar(CommandType.Text, strQuery);
                if (objReasonID != null && objReasonID != DBNull.Value)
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
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                               Assembly.GetExecutingAssembly().FullName, GetType().Name,
                                                               MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }

        /// <summary>
        /// Uses a positional parameter, so the name given is only a label. The connection must
        /// already be open for ExecuteScalar to run.
        /// </summary>
        private bool IsCommentExist(string strComment, OleDbConnection theConnection)
        {
            string strQuery = string.Empty;
            try
            {
                strQuery = "SELECT REASONID FROM REASONMASTER WHERE REASONDESC = ?";
                var thisCommand = new OleDbCommand(strQuery, theConnection) { CommandType = CommandType.Text };
                thisCommand.Parameters.AddWithValue("@REASONDESC", strComment ?? string.Empty);

                object objReasonID = thisCommand.ExecuteScalar();
                if (objReasonID != null && objReasonID != DBNull.Value)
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
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, GetType().Name,
                                                                MethodBase.GetCurrentMethod().Name);
                return false;
            }
        }
        /// <summary>
        /// Runs only when SAVE_CUSTOM_REASON is nonzero, creates a Database if none is given, and
        /// inserts a reason not already present with the next ReasonOrder. The inserted text is
        /// read from the combo; the OK handler passes that same text as strComment.
        /// </summary>
        private void SaveComments(string strComment, Database theConnection)
        {
            try
            {
                if (GetEsignReasonSetting("SAVE_CUSTOM_REASON") != 0)
                {
                    if (theConnection == null)
                    {
                        theConnection = LogonInfo.CreateDatabase();
                    }

                    if (!IsCommentExist(strComment, theConnection))
                    {
                        // An empty table starts ordering at 1; otherwise the new row goes after
                        // the highest order. Example: orders 1, 2, 5 give 6.
                        int iIndex = Convert.ToInt32(theConnection.ExecuteScalar(CommandType.Text, "SELECT COUNT(ReasonID) FROM REASONMASTER"));
                        if (iIndex == 0)
                        {
                            iIndex = 1;
                        }
                        else
                        {
                            iIndex = Convert.ToInt32(theConnection.ExecuteScalar(CommandType.Text, "SELECT MAX(ReasonOrder) FROM REASONMASTER"));
                            iIndex = iIndex + 1;
                        }

                        // The timestamp literal comes from LWAuthenticateUtility.QueryDateTime for
                        // the current database type, so the SQL date syntax matches that engine.
                        string strQuery = "INSERT INTO REASONMASTER (ReasonDesc,UseTimeStamp,ReasonOrder) VALUES ('"
                                + cmbComments.Text.Replace("'", "''") + "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + iIndex.ToString() + ")";

                        theConnection.ExecuteNonQuery(CommandType.Text, strQuery);
                    }
                }

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, GetType().Name,
                                                                MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// OleDb variant: ReasonOrder is the row count plus one rather than the maximum plus one.
        /// Example: orders 1, 2, 5 give 4 here, not 6. The connection must already be open.
        /// </summary>
        private void SaveComments(string strComment, OleDbConnection theConnection)
        {
            string strQuery = string.Empty;
            try
            {
                if (GetEsignReasonSetting("SAVE_CUSTOM_REASON") != 0)
                {
                    if (!IsCommentExist(strComment, theConnection))
                    {
                        var countCommand = new OleDbCommand("SELECT COUNT(ReasonID) FROM REASONMASTER", theConnection) { CommandType = CommandType.Text };
                        int iIndex = Convert.ToInt32(countCommand.ExecuteScalar()) + 1;

                        strQuery = "INSERT INTO REASONMASTER (ReasonDesc,UseTimeStamp,ReasonOrder) VALUES ('"
                                + cmbComments.Text.Replace("'", "''") + "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + iIndex.ToString() + ")";

                        var insertCommand = new OleDbCommand(strQuery, theConnection) { CommandType = CommandType.Text };
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString(), Name, Assembly.GetExecutingAssembly().FullName,
                                                                Assembly.GetExecutingAssembly().FullName, GetType().Name,
                                                                MethodBase.GetCurrentMethod().Name);
            }
        }
        /// <summary>
        /// Returns the integer SYSMGRBVAL for one SYSMGR option, or 0 when the row is missing, the
        /// value is DBNull, or the read fails. Only fixed option names are passed in this class.
        /// </summary>
        private int GetEsignReasonSetting(string strEsignReason)
        {

            string strMasterDetail = string.Empty;
            int value = 0;
            try
            {
                strMasterDetail = "SELECT SYSMGRBVAL FROM SYSMGR WHERE  SYSMGROPT = '" + strEsignReason + "'";
                if (ISWrapperCalling == false)
                {
                    // Outside wrapper mode each call replaces the db field with a new Database,
                    // which SaveComments and the credential check then use.
                    db = LogonInfo.CreateDatabase();
                    object objValues = db.ExecuteScalar(CommandType.Text, strMasterDetail);
                    if (objValues != DBNull.Value && objValues != null)
                    {
                        value = Convert.ToInt32(objValues);
                    }
                }
                else
                {
                    DataSet dataSet = new System.Data.DataSet();
                    // Opens and closes Conn around the read, so callers must not already hold it
                    // open; only the first row is used.
                    Conn.Open();
                    new OleDbDataAdapter(strMasterDetail, Conn).Fill(dataSet);
                    Conn.Close();
                    if (dataSet.Tables[0].Rows.Count > 0)
                        value = Convert.ToInt32(dataSet.Tables[0].Rows[0]["SYSMGRBVAL"]);
                }
            }
            catch (Exception errSetting)
            {
                LWErrorHandler.LogErrorToDB(errSetting, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.CAUTION.ToString());
            }
            return value;
        }

        /// <summary>
        /// Replaces the designer captions with localized text and rebuilds the header from
        /// reasonForEsign; Load calls it only outside wrapper mode.
        /// </summary>
        private void RefreshGUI()
        {
            Text = Localize.GetLocalText(9391, "PRILETOR") + " - " + Localize.GetLocalText(0, "ESignature Authentication");
            lblComment.Text = Localize.GetLocalText(0, "ESignature required for") + " " + reasonForEsign;
            lblUser.Text = Localize.GetLocalText(3267, "User");
            lblPassword.Text = Localize.GetLocalText(3948, "Password");
            lblComments.Text = Localize.GetLocalText(0, "Comment");
            btnOk.Text = Localize.GetLocalText(3, "OK");
            btnCancel.Text = Localize.GetLocalText(2, "Cancel");

            chkApplyToAll.Text = Localize.GetLocalText(0, "Apply to All");

        }

        #endregion

        private void pnlbottomButtons_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Suggests the first item starting with the typed text and selects the added tail so the
        /// next keystroke replaces it. Example: items "Approved","Rejected" and typed "app" give
        /// text "approved" with "roved" selected; the typed part keeps its own case.
        /// </summary>
        private void AutoCompleteCombo(ComboBox cbo, KeyEventArgs e)
        {
            try
            {
                int iCursorPos;

                switch (e.KeyCode)
                {
                    // Editing and navigation keys skip completion so Backspace can shorten the
                    // text without the suggestion coming back.
                    case Keys.Back:
                    case Keys.Tab:
                    case Keys.Delete:
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                        e.Handled = true;
                        break;
                    default:
                        string strTypedString = cbo.Text;
                        int iIdx = cbo.FindString(strTypedString);

                        // Empty text selects the last item; when that item is a real reason the
                        // whole of it is filled in and selected.
                        if (strTypedString.Trim().Length == 0)
                            iIdx = (cbo.Items.Count - 1);

                        if (iIdx >= 0)
                        {
                            object lstItem = cbo.Items[iIdx];
                            string qualifiedString = cbo.GetItemText(lstItem);

                            // The blank leading item from FillComments has nothing to add, so it
                            // is skipped.
                            if (qualifiedString.Trim().Length > 0)
                            {
                                string strRemainder = qualifiedString.Substring(strTypedString.Length);

                                cbo.Text = strTypedString + strRemainder;
                                cbo.SelectionStart = strTypedString.Length;
                                cbo.SelectionLength = strRemainder.Length;
                            }
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads registry details for the database and the exception record for this workstation
        /// through the authentication proxy; nothing is loaded when the proxy is null.
        /// </summary>
        private void InitializeSyscfgValues(string userName, string databaseName)
        {
            try
            {
                if (LogonInfo.TheAuthenticationProxy != null)
                {
                    theLWRegistry = LogonInfo.TheAuthenticationProxy.GetRegistryDetail(databaseName);
                    theLWWorkstationException = LogonInfo.TheAuthenticationProxy.GetWorkstationException(LogonInfo.WorkStationName);
                }
            }
            catch (FaultException<LWError> ex)
            {
                LWError err = ex.Detail;
                if (err != null)
                    LWErrorHandler.LogErrorToDB(err.ErrorMessage, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString(), err.ApplicationName, err.AssemblyName, err.AssemblyVersion, err.ClassName, err.MethodName);
            }
            catch (FaultException ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
            }
            catch (CommunicationObjectFaultedException ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
            }
            catch (CommunicationException ex)
            {
                ILWAuthentication srvcAuthenticateWCF;
                // On a communication error the service is reconnected and the load retried by
                // recursion; each further error repeats this while reconnection reports success,
                // and a failed reconnect is logged.
                if (ConnectPlatformService.CreateInstance().ConnectAuthenticationService(out srvcAuthenticateWCF))
                {
                    InitializeSyscfgValues(userName, databaseName);
                }
                else
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.SECURITY_ERROR.ToString());
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// For "DEFAULT" the user comes from the logon initials, the credential panel is hidden,
        /// the comment row moves up and the form shrinks; other types keep the designer layout.
        /// Each constructor calls this after InitializeComponent so the controls already exist.
        /// </summary>
        private void ConfigureAuthPanel()
        {
            if (mstrESignType == "DEFAULT")
            {
                txtUser.Text = LogonInfo.UserInitials;
                pnlMidAuthentication.Visible = false;
                lblComments.Location = new Point(4, 30);
                cmbComments.Location = new Point(61, 30);

                this.Height = 130;
            }
        }

        /// <summary>
        /// Checks credentials in the database
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        ///   <c>true</c> if the account exists within the database and the password matches; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidDatabaseUser(string login, string password)
        {
            // Empty user or password fails at once without a query, as do exceptions reaching the
            // OK handler.
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
                return false;

            bool isValid = false;

                // Matches the upper-cased login against INITIALS exactly, the MD5 hash from
                // EncryptPW.GetMd5Hash against ENCRYPT_PWD, and requires CURRENT_STATE 'ACTIVE'.
                string SQLstr = "SELECT UNUMBER FROM USERHEAD WHERE INITIALS = '" + login.ToUpper().Replace("'", "''") + "' AND ENCRYPT_PWD = '" + EncryptPW.GetMd5Hash(password) + "' AND CURRENT_STATE = 'ACTIVE'";

                // Neither path catches exceptions, so a database error goes to the OK handler's
                // catch, is logged there, and is not counted as a failed attempt.
                if (ISWrapperCalling == false)
                {
                    var objValues = db.ExecuteScalar(CommandType.Text, SQLstr);
                    isValid = objValues != DBNull.Value && objValues != null; 
                }
                else
                {
                    // Conn is closed in the finally block so a failed fill does not leave it open
                    // for the next wrapper-mode read.
                    try
                    {
                        Conn.Open();
                        using (OleDbDataAdapter dataAdapter = new OleDbDataAdapter(SQLstr, Conn))
                        {
                            DataSet theDataSet= new DataSet();
                            dataAdapter.Fill(theDataSet);
                            if (theDataSet.Tables[0].Rows.Count > 0)
                                isValid = true;
                        }
                    }
                    finally
                    {
                        Conn.Close();
                    }

                }

            return isValid;
        }

        #region IDisposable Implementation

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container when called from Dispose(), then lets the
            // base form release its controls and handle.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
