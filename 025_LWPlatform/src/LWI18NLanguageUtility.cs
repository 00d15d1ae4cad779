using System;
using System.Windows.Forms;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;

namespace LWPlatform
{
    public partial class LWI18NLanguageUtility : Form
    {
        #region Enum
        /// <summary>
        /// Modes are passed to the constructor, kept as their name string in FormMode, and
        /// recovered with Enum.Parse wherever behaviour depends on them.
        /// </summary>
        public enum UTILITYMODE
        {
            NEWLANGUAGE,
            EXISTINGLANGUAGE,
            EDITLANGUAGE,
            EXPORTLANGUAGE,
            IMPORTLANGUAGE
        }
        #endregion Enum

        #region Variables and Constants
        /// <summary>
        /// Created once in the constructor and used by every query here, including those run on
        /// background worker threads.
        /// </summary>
        Database db;
        /// <summary>
        /// Holds the latest query result. Load's finally sets it to null, and SelectRecords refills
        /// it when Add is clicked in new, existing or edit mode; GridData reads it.
        /// </summary>
        DataSet dsDBInfo = new DataSet();
        /// <summary>
        /// Name of a UTILITYMODE value, such as "EDITLANGUAGE"; it stays empty until the
        /// constructor runs.
        /// </summary>
        string FormMode = "";

        /// <summary>
        /// ID that new or edited text is written under. SetNewLanguageID supplies it in new,
        /// existing and import modes, and the edit combo supplies it in edit mode, with IDs below
        /// 100 shifted up by 1000.
        /// </summary>
        int targetLangID = 0;
        /// <summary>
        /// Progress counters for SaveTranslation; the reported value is a row index rather than a
        /// true percentage.
        /// </summary>
        int percentComplete;
        /// <summary>
        /// Only ever raised, so within one form instance progress is reported only for indices
        /// above the highest reported so far.
        /// </summary>
        int highestPercentageReached;

        /// <summary>
        /// Filled from targetLangID in btnAdd_Click's finally block, so after any Add click LangID
        /// exposes the ID that was worked on.
        /// </summary>
        private int langID = 0;
        /// <summary>
        /// Copied from txtLangName in the same finally block, whatever the mode.
        /// </summary>
        private string langName = "";
        /// <summary>
        /// Read and written only through DefaultlangName in this class.
        /// </summary>
        private string defaultlangName = "";
       
        #endregion Variables and Constants

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first so the controls exist before Load configures them;
        /// the database object is built here so it is ready when Load first queries.
        /// </summary>
        public LWI18NLanguageUtility(UTILITYMODE Mode)
        {
            InitializeComponent();
            FormMode = Mode.ToString();
            db = LogonInfo.CreateDatabase();
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Returns the first table of dsDBInfo, or null when the data set is null, as it is right
        /// after Load and before an Add click fills it.
        /// </summary>
        public DataTable GridData
        {
            get
            {
                if (this.dsDBInfo == null)
                {
                    return null;
                }
                else
                {
                    return this.dsDBInfo.Tables[0];
                }
            }
        } 
            
        /// <summary>
        /// Plain accessor; after an Add click it holds the targetLangID that was used.
        /// </summary>
        public int LangID
        {
            get { return this.langID; }
            set { this.langID = value; }
        }

        public string LangName
        {
            get { return this.langName; }
            set { this.langName = value; }
        }

        public string DefaultlangName
        {
            get { return this.defaultlangName; }
            set { this.defaultlangName = value; }
        }

        #endregion Properties    
      
        #region Events

        #region Form
        /// <summary>
        /// RefreshGUI sets the default localized captions first, so the mode branches below can
        /// overwrite some of them, such as btnAdd's text. Any exception is only logged, which
        /// leaves the dialog open in a partly set up state.
        /// </summary>
        private void LWI18NLanguageUtility_Load(object sender, System.EventArgs e)
        {
            RefreshGUI();
            targetLangID = 0;
            try
            {
                string strSQL;
                // FormMode always holds a name produced by UTILITYMODE.ToString in the
                // constructor, so the parse maps back to the same value.
                switch ((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode))
                {
                    #region NEW/EXISTING Language
                    // Copying from an existing language lists only languages with ID below 100 as
                    // possible sources. Each is shown as name plus ID: SQL Server builds it with +
                    // and CONVERT, giving "Name(7)", while the other branch nests two-argument
                    // CONCAT calls with TO_CHAR, giving "Name (7)".
                    case UTILITYMODE.EXISTINGLANGUAGE:
                        this.Text = Localize.GetLocalText(0, "I18N : Edit from existing Language");
                        if (LogonInfo.DatabaseType.ToUpper().Trim() == "SQLSERVER")
                        {
                            strSQL = "SELECT LangID,LangName + '(' + CONVERT(VARCHAR,LangID) + ')' AS LangName FROM I18NLanguages WHERE LangID<100 Order by LangID";
                        }
                        else
                        {
                            strSQL = "SELECT LangID,CONCAT(LangName , CONCAT(CONCAT(' (' , TO_CHAR(LangID)),')'))  AS LangName FROM I18NLanguages WHERE LangID<100 Order by LangID";
                        }
                        dsDBInfo = FillDataset((strSQL));
                        // Binding only happens when rows came back. With an empty table the
                        // reference combo stays empty and targetLangID stays 0.
                        if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                        {
                            cmbDefaultLang.DataSource = dsDBInfo.Tables[0];
                            cmbDefaultLang.DisplayMember = dsDBInfo.Tables[0].Columns[1].ToString();
                            cmbDefaultLang.ValueMember = dsDBInfo.Tables[0].Columns[0].ToString();
                            // This shows the reference ID only for a moment; the next two lines
                            // replace it with the newly computed target ID.
                            txtLangId.Text = cmbDefaultLang.SelectedValue.ToString();

                            SetNewLanguageID();
                            txtLangId.Text = targetLangID.ToString();
                        }
                        break;
                    #endregion NEW/EXISTING Language

                    #region EDIT
                    // In edit mode cmbLang takes the place of the name box, since the designer
                    // puts both at the same position. Add becomes an Edit button and both text
                    // boxes are read-only.
                    case UTILITYMODE.EDITLANGUAGE:
                        cmbLang.Visible = true;
                        txtLangName.Visible = false;
                        btnAdd.Text = Localize.GetLocalText(546, "&Edit");
                        this.Text = Localize.GetLocalText(0, "I18N : Edit Language");
                        if (LogonInfo.DatabaseType.ToUpper().Trim() == "SQLSERVER")
                        {
                            strSQL = "SELECT LangID,LangName + '(' + CONVERT(VARCHAR,LangID) + ')' AS LangName FROM I18NLanguages Order by LangID";
                        }
                        else
                        {
                            strSQL = "SELECT LangID,CONCAT(LangName , CONCAT(CONCAT(' (' , TO_CHAR(LangID)),')'))  AS LangName FROM I18NLanguages Order by LangID";
                        }
                        // All languages are listed here, including shifted edit IDs at 1000 and
                        // above.
                        dsDBInfo = FillDataset(strSQL);
                        if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                        {
                            DataSet dsTemp = new DataSet();
                            // A second, separate table feeds cmbLang. Binding both combos to the
                            // same DataTable through the form's BindingContext would make them
                            // share one position, so choosing a language in one would also move
                            // the other.
                            dsTemp = FillDataset(strSQL);
                            cmbDefaultLang.DataSource = dsDBInfo.Tables[0];
                            cmbDefaultLang.DisplayMember = dsDBInfo.Tables[0].Columns[1].ToString();
                            cmbDefaultLang.ValueMember = dsDBInfo.Tables[0].Columns[0].ToString();

                            cmbLang.DataSource = dsTemp.Tables[0];
                            cmbLang.DisplayMember = dsTemp.Tables[0].Columns[1].ToString();
                            cmbLang.ValueMember = dsTemp.Tables[0].Columns[0].ToString();

                            // Base languages below 100 are edited under 1000 plus their ID: 7
                            // becomes 1007, while 1007 stays 1007. The edit query in btnAdd_Click
                            // reads saved edits under this target ID.
                            if (Convert.ToInt32(cmbLang.SelectedValue.ToString()) < 100)
                            {
                                targetLangID = 1000 + Convert.ToInt32(cmbLang.SelectedValue.ToString());
                            }
                            else
                            {
                                targetLangID = Convert.ToInt32(cmbLang.SelectedValue.ToString());
                            }

                            // Shows the chosen language's own ID, not the shifted targetLangID.
                            txtLangId.Text = cmbLang.SelectedValue.ToString();
                            txtLangDescription.ReadOnly = true; 
                            txtLangName.ReadOnly = true;
                            btnAdd.Enabled = true;
                        }
                        break;
                    #endregion EDIT

                    #region NEW LANGUAGE
                    // Same source list and ID allocation as the existing-language mode. The two
                    // modes differ only in whether btnAdd_Click pre-fills the edit column.
                    case UTILITYMODE.NEWLANGUAGE:
                        this.Text = Localize.GetLocalText(0, "I18N : New Language");
                        if (LogonInfo.DatabaseType.ToUpper().Trim() == "SQLSERVER")
                        {
                            strSQL = "SELECT LangID,LangName + '(' + CONVERT(VARCHAR,LangID) + ')' AS LangName FROM I18NLanguages WHERE LangID<100 Order by LangID";
                        }
                        else
                        {
                            strSQL = "SELECT LangID,CONCAT(LangName , CONCAT(CONCAT(' (' , TO_CHAR(LangID)),')'))  AS LangName FROM I18NLanguages WHERE LangID<100 Order by LangID";
                        }
                        dsDBInfo = FillDataset(strSQL);
                        if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                        {
                            cmbDefaultLang.DataSource = dsDBInfo.Tables[0];
                            cmbDefaultLang.DisplayMember = dsDBInfo.Tables[0].Columns[1].ToString();
                            cmbDefaultLang.ValueMember = dsDBInfo.Tables[0].Columns[0].ToString();
                            txtLangId.Text = cmbDefaultLang.SelectedValue.ToString();

                            SetNewLanguageID();
                            txtLangId.Text = targetLangID.ToString();
                        }
                        break;
                    #endregion NEW LANGUAGE

                    #region EXPORT
                    // Export hides the reference language and lists every language by plain name.
                    // btnAdd_Click uses that name column as the suggested file name.
                    case UTILITYMODE.EXPORTLANGUAGE:
                        lblDefaultLang.Visible = false;
                        cmbDefaultLang.Visible = false;

                        cmbLang.Visible = true;
                        txtLangName.Visible = false;
                        btnAdd.Text = Localize.GetLocalText(0, "&Export");
                        this.Text = Localize.GetLocalText(0, "I18N : Export Language");
                        // Plain name, with no ID suffix, because the second column becomes the
                        // default file name.
                        strSQL = "SELECT LangID,LangName FROM I18NLanguages Order by LangID";
                        dsDBInfo = FillDataset(strSQL);
                        if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                        {
                            cmbLang.DataSource = dsDBInfo.Tables[0];
                            cmbLang.DisplayMember = dsDBInfo.Tables[0].Columns[1].ToString();
                            cmbLang.ValueMember = dsDBInfo.Tables[0].Columns[0].ToString();
                            txtLangId.Text = cmbLang.SelectedValue.ToString();
                            txtLangDescription.ReadOnly = true; 
                            txtLangName.ReadOnly = true;
                        }
                        // Add is enabled even when no languages were found.
                        cmbLang.Focus();
                        btnAdd.Enabled = true;
                        break;
                    #endregion EXPORT

                    #region IMPORT
                    // Import has no source combo; the user types a new name, and the ID comes from
                    // SetNewLanguageID.
                    case UTILITYMODE.IMPORTLANGUAGE:
                        this.Text = Localize.GetLocalText(0, "I18N : Import Language");
                        cmbLang.Visible = false;
                        
                        lblDefaultLang.Visible = false;
                        cmbDefaultLang.Visible = false;
                        
                        txtLangName.Visible = true;
                        txtLangDescription.ReadOnly = false;
                        btnAdd.Text = Localize.GetLocalText(0, "&Import");
                        // Add stays disabled until txtLangName_LostFocus finds the typed name
                        // unused.
                        btnAdd.Enabled = false;

                        SetNewLanguageID();
                        txtLangId.Text = targetLangID.ToString();
                        txtLangName.Focus();
                        break;
                    #endregion IMPORT
                }
            }
            catch (Exception ex)
            {

                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());              
            }
            finally
            {
                // Runs after every branch. The combos keep their DataTable references, but
                // GridData returns null until an Add click refills dsDBInfo.
                dsDBInfo = null;
            }
        }       
        #endregion Form

        /// <summary>
        /// In new and existing modes the ID is recomputed from the largest current ID below 1000,
        /// not from the chosen reference, and the name and description are cleared. In other modes
        /// a change only enables Add.
        /// </summary>
        private void cmbDefaultLang_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (UTILITYMODE.NEWLANGUAGE.ToString() == FormMode || UTILITYMODE.EXISTINGLANGUAGE.ToString() == FormMode)
            {
                SetNewLanguageID();
                txtLangId.Text = targetLangID.ToString();
                txtLangName.Text = "";
                txtLangDescription.Text = "";
            }
            else
            {
                btnAdd.Enabled = true;
            }
        }

        #region Close Button
        /// <summary>
        /// btnClose is also the form's CancelButton, so Escape reaches this handler too.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
        #endregion Close Button

        #region Delete Button
        /// <summary>
        /// Removes the language chosen in the reference combo together with all its strings.
        /// btnDelete starts hidden in the designer.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            try
            {
                string strSQLDelete = "";
                DbConnection cnn = db.CreateConnection();
                DbTransaction tran = null;

                try
                {    
                    cnn.Open();
                    tran = cnn.BeginTransaction();
                    // Strings are deleted before the language row, and both deletes share one
                    // transaction, so either both are removed or the rollback below keeps both.
                    strSQLDelete = "Delete from I18NLocalStrings where LangID =" + cmbDefaultLang.SelectedValue.ToString();
                    db.ExecuteNonQuery(tran, CommandType.Text, strSQLDelete);
                    strSQLDelete = "Delete from I18NLanguages where LangID=?";
                    DbCommand cmdDelete = db.GetSqlStringCommand(strSQLDelete);
                    cmdDelete.Parameters.Add(new OleDbParameter("LangID", OleDbType.Integer));
                    // The same combo value is used here as a typed integer parameter; the
                    // statement above concatenates it into the text.
                    cmdDelete.Parameters[0].Value = Convert.ToInt32(cmbDefaultLang.SelectedValue);
                    db.ExecuteNonQuery(cmdDelete, tran);
                    tran.Commit();
                    MessageBox.Show(Localize.GetLocalText(0, "Successfully Deleted"), Localize.GetLocalText(0, "I18N"));
                }
                catch (Exception ex)
                {
                    // tran is still null when opening the connection or starting the transaction
                    // failed, so there is nothing to roll back.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    MessageBox.Show(Localize.GetLocalText(0, "Error in delete"), Localize.GetLocalText(0, "I18N"));
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
                }
                finally
                {  
                    if (tran != null)
                    {
                        tran = null;
                    }
                    if (cnn.State == ConnectionState.Open)
                    {
                        cnn.Close();
                    }
                    cnn = null;

                    // Clears the reference combo's text whether the delete succeeded or failed.
                    cmbDefaultLang.Text = "";
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
            }
        }
        #endregion Delete Button

        #region TextBoz LostFocus
        /// <summary>
        /// Looks up the trimmed name in I18NLanguages. ExecuteScalar gives null when no row
        /// matches, so any non-empty result means the name is taken: Add is disabled and focus goes
        /// back to the box. An empty name usually matches nothing and enables Add; ValidateInput
        /// rejects it later.
        /// </summary>
        private void txtLangName_LostFocus(object sender, EventArgs e)
        {
            try
            {
                string strName = "select LangName from I18NLanguages where LangName=?";
                DbCommand cmdName = db.GetSqlStringCommand(strName);
                cmdName.Parameters.Add(new OleDbParameter("LangName", OleDbType.VarWChar, 50));
                cmdName.Parameters[0].Value = txtLangName.Text.Trim();
                object existingLangName = db.ExecuteScalar(cmdName);
                // Guards against both a missing row and a row whose LangName reads as empty.
                if (existingLangName != null && !string.IsNullOrEmpty(Convert.ToString(existingLangName)))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "This language name is currently in use. Please rename."), Localize.GetLocalText(0, "I18N"));
                    btnAdd.Enabled = false;
                    txtLangName.Focus();
                }
                else
                {
                    btnAdd.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
            }
        }
        #endregion TextBoz LostFocus

        #region ComboBox Language
        /// <summary>
        /// Keeps the ID, name and description boxes in step with cmbLang in edit and export modes.
        /// In every other mode a change only disables Add.
        /// </summary>
        private void cmbLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            string strSQL;
            try
            {
                switch ((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode))
                {
                    case UTILITYMODE.EDITLANGUAGE:
                        
                        txtLangId.Text = cmbLang.SelectedValue.ToString();
                        // While the DataSource is being bound and before ValueMember takes effect,
                        // SelectedValue is the DataRowView itself, whose ToString is this type
                        // name. Those transient events are skipped so the ID is not treated as a
                        // number.
                        if (cmbLang.SelectedValue.ToString() != "System.Data.DataRowView")
                        {
                            // LangID is compared with a quoted value built from the ID box; the
                            // box was just set from SelectedValue.
                            strSQL = "select LangID,LangName,LangDescription from I18NLanguages where LangID='" + txtLangId.Text.Trim() + "'";
                            dsDBInfo = FillDataset(strSQL);
                            if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                            {
                                txtLangName.Text = dsDBInfo.Tables[0].Rows[0]["LangName"].ToString();
                                txtLangDescription.Text = dsDBInfo.Tables[0].Rows[0]["LangDescription"].ToString();
                            }
                            // Same shift as in Load, so changing the selection keeps targetLangID
                            // in step with the combo: choosing 3 gives 1003, and choosing 1003
                            // keeps 1003.
                            if (Convert.ToInt32(cmbLang.SelectedValue.ToString()) < 100)
                            {
                                targetLangID = 1000 + Convert.ToInt32(cmbLang.SelectedValue.ToString());
                            }
                            else
                            {
                                targetLangID = Convert.ToInt32(cmbLang.SelectedValue.ToString());
                            }
                        }
                        btnAdd.Enabled = true;
                        break;
                    case UTILITYMODE.EXPORTLANGUAGE:
                        txtLangId.Text = cmbLang.SelectedValue.ToString();
                        if (cmbLang.SelectedValue.ToString() != "System.Data.DataRowView")
                        {
                            strSQL = "select LangID,LangName,LangDescription from I18NLanguages where LangID='" + txtLangId.Text.Trim() + "'";
                            dsDBInfo = FillDataset(strSQL);
                            if (dsDBInfo != null && dsDBInfo.Tables[0].Rows.Count > 0)
                            {
                                txtLangName.Text = dsDBInfo.Tables[0].Rows[0]["LangName"].ToString();
                                txtLangDescription.Text = dsDBInfo.Tables[0].Rows[0]["LangDescription"].ToString();
                            }
                        }
                        btnAdd.Enabled = true;
                        break;
                    // In new, existing and import modes cmbLang is hidden, so this branch runs
                    // only if its selection changes some other way.
                    default:
                        btnAdd.Enabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
            }
        }
        #endregion ComboBox Language

        #region Add/Export/Import/Edit
        /// <summary>
        /// Dispatches the main button by mode. inputValid turns false only when validation rejects
        /// the input. The finally block runs even after those early returns: it copies the ID and
        /// name into the public properties and, for new, existing and edit, resets the cursor and
        /// hides the form when input was valid.
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            string DatabaseType = LogonInfo.DatabaseType.ToUpper().Trim();
            dsDBInfo = null;
            StringBuilder cmdText = new StringBuilder();
            bool inputValid = true;
            try
            {
                switch ((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode))
                {
                    #region NEW LANGUAGE
                    // The language row is inserted right away. The grid gets every reference
                    // string with an empty EditLocalText column for the new text.
                    case UTILITYMODE.NEWLANGUAGE:
                        this.Cursor = Cursors.WaitCursor;
                        if (!ValidateInput())
                        {
                            inputValid = false;
                            return;
                        }
                        db.ExecuteNonQuery(CreateLanguageInsertCommand(targetLangID, txtLangName.Text.Trim(), txtLangDescription.Text.Trim()));

                        cmdText.Length = 0;
                        // Column order StrID, LocalText, EditLocalText is what SaveTranslation
                        // relies on when it reads ItemArray[0] and ItemArray[2].
                        cmdText.Append(string.Format("select StrID,LocalText,'' as EditLocalText from I18NLocalStrings where LangID ='{0}' Order by StrID", cmbDefaultLang.SelectedValue.ToString()));
                        SelectRecords(cmdText);
                        break;
                    #endregion NEW LANGUAGE

                    #region EXISTING LANGUAGE
                    // Same as a new language, except EditLocalText starts as a copy of the
                    // reference text, so unchanged rows pass SaveTranslation's non-empty filter
                    // and are saved as well.
                    case UTILITYMODE.EXISTINGLANGUAGE:
                        this.Cursor = Cursors.WaitCursor;
                        if (!ValidateInput())
                        {
                            inputValid = false;
                            return;
                        }
                        db.ExecuteNonQuery(CreateLanguageInsertCommand(targetLangID, txtLangName.Text.Trim(), txtLangDescription.Text.Trim()));

                        cmdText.Length = 0;
                        cmdText.Append(string.Format("select StrID,LocalText,LocalText as EditLocalText from I18NLocalStrings where LangID ='{0}' Order by StrID", cmbDefaultLang.SelectedValue.ToString()));
                        SelectRecords(cmdText);
                        break;
                    #endregion EXISTING LANGUAGE

                    #region EDIT
                    case UTILITYMODE.EDITLANGUAGE:
                        this.Cursor = Cursors.WaitCursor;
                        cmdText.Length = 0;
                        // Builds grid rows of StrID, reference text and edit text. The first
                        // SELECT takes strings already saved under targetLangID, the edit ID. The second
                        // takes the selected language's own text for every StrID not yet under
                        // targetLangID. Each StrID therefore appears once, and text saved under the edit
                        // ID wins over the language's stored text.
                        cmdText.Append("SELECT DEFI18NLOCALSTRINGS.STRID,DEFI18NLOCALSTRINGS.LOCALTEXT ");
                        cmdText.Append(" AS LocalText,EDITI18NLOCALSTRINGS.LOCALTEXT AS EditLocalText FROM I18NLOCALSTRINGS ");
                        cmdText.Append(" DEFI18NLOCALSTRINGS LEFT OUTER JOIN I18NLOCALSTRINGS EDITI18NLOCALSTRINGS ");
                        cmdText.Append(" ON DEFI18NLOCALSTRINGS.STRID = EDITI18NLOCALSTRINGS.STRID ");
                        // With reference 1, selected language 7 and target 1007: StrID 10 stored
                        // under both 1 and 1007 comes from this first part with its 1007 text.
                        // StrID 11 stored under 1 and 7 but not under 1007 comes from the second
                        // part with its text under 7. A StrID stored only under 1 appears in
                        // neither part.
                        cmdText.Append(" WHERE DEFI18NLOCALSTRINGS.LANGID= " + cmbDefaultLang.SelectedValue.ToString());
                        cmdText.Append(" AND EDITI18NLOCALSTRINGS.LANGID= " + targetLangID.ToString());
                        cmdText.Append(" UNION ");
                        cmdText.Append(" SELECT DEFI18NLOCALSTRINGS.STRID,DEFI18NLOCALSTRINGS.LOCALTEXT ");
                        cmdText.Append(" AS LocalText,EDITI18NLOCALSTRINGS.LOCALTEXT AS EditLocalText FROM I18NLOCALSTRINGS ");
                        cmdText.Append(" DEFI18NLOCALSTRINGS,I18NLOCALSTRINGS EDITI18NLOCALSTRINGS ");
                        cmdText.Append(" WHERE DEFI18NLOCALSTRINGS.STRID = EDITI18NLOCALSTRINGS.STRID AND DEFI18NLOCALSTRINGS.LANGID=" + cmbDefaultLang.SelectedValue.ToString());
                        // When the selected language is already 100 or above, it equals
                        // targetLangID, so the NOT IN excludes every row here and all rows come
                        // from the first part.
                        cmdText.Append(" AND EDITI18NLOCALSTRINGS.LANGID= " + cmbLang.SelectedValue.ToString());
                        cmdText.Append(" AND EDITI18NLOCALSTRINGS.STRID NOT IN (SELECT I18NLOCALSTRINGS.STRID FROM I18NLOCALSTRINGS WHERE ");
                        cmdText.Append(" I18NLOCALSTRINGS.LANGID= " + targetLangID.ToString() + ")");
                        cmdText.Append(" ORDER BY STRID ");
                        SelectRecords(cmdText);
                        break;
                    #endregion EDIT

                    #region EXPORT
                    // Suggests the language name, the second column of the selected row, as the
                    // file name and accepts only .xls.
                    case UTILITYMODE.EXPORTLANGUAGE:
                        string path = string.Empty;
                        SaveFileDialog fdlg = new SaveFileDialog();
                        fdlg.FileName = ((System.Data.DataRowView)(cmbLang.Items[cmbLang.SelectedIndex]))[1].ToString();
                        fdlg.Filter = "xls files (*.xls)|*.xls";
                        if (fdlg.ShowDialog() == DialogResult.OK)
                        {
                            this.Cursor = Cursors.WaitCursor;
                            path = fdlg.FileName;

                            // Any existing file is removed so the worker starts from a freshly
                            // created workbook.
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }

                            BackgroundWorker excelExportBackgroundWorker = new BackgroundWorker();
                            excelExportBackgroundWorker.DoWork += new DoWorkEventHandler(excelExportBackgroundWorker_DoWork);
                            excelExportBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(excelExportBackgroundWorker_RunWorkerCompleted);
                            // The worker expects exactly this order: index 0 the path, index 1 the
                            // language ID.
                            string[] sExcelParams = { path, cmbLang.SelectedValue.ToString() };
                            // Returns at once; the wait cursor stays until the completed handler
                            // resets it, and the finally below skips hiding in this mode.
                            excelExportBackgroundWorker.RunWorkerAsync(sExcelParams);
                            
                        }
                        
                        break;
                    #endregion EXPORT

                    #region IMPORT
                    case UTILITYMODE.IMPORTLANGUAGE:
                        // Name and description are checked before the file dialog opens. A
                        // rejection returns without starting any work, and this mode is not hidden
                        // afterwards.
                        if (!ValidateInput())
                        {
                            return;
                        }
                        path = string.Empty;
                        OpenFileDialog odlg = new OpenFileDialog();
                        odlg.Filter = "xls files (*.xls)|*.xls";
                        if (odlg.ShowDialog() == DialogResult.OK)
                        {
                            path = odlg.FileName;
                            this.Cursor = Cursors.WaitCursor;
                            BackgroundWorker excelImportBackgroundWorker = new BackgroundWorker();
                            excelImportBackgroundWorker.DoWork += new DoWorkEventHandler(excelImportBackgroundWorker_DoWork);
                            excelImportBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(excelImportBackgroundWorker_RunWorkerCompleted);                            
                            // Order must match excelImportBackgroundWorker_DoWork: ID, name,
                            // description, then path.
                            string[] sExcelParams = { targetLangID.ToString(), txtLangName.Text.Trim(), txtLangDescription.Text.Trim(), path };
                            excelImportBackgroundWorker.RunWorkerAsync(sExcelParams);
                        }
                        break;
                        #endregion IMPORT
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
            }
            finally
            {
                // Copied after every mode and outcome, including early returns and logged
                // exceptions.
                langID = targetLangID;
                langName = txtLangName.Text;

                // Export and import are left out because their workers finish later; their
                // completed handlers reset the cursor and hide the form.
                if ((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode) == UTILITYMODE.NEWLANGUAGE ||
                    (UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode) == UTILITYMODE.EXISTINGLANGUAGE ||
                     (UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), FormMode) == UTILITYMODE.EDITLANGUAGE)
                {
                    this.Cursor = Cursors.Default;
                    if (inputValid)
                    {
                        Hide();
                    }
                }
            }
        }
        #endregion Add/Export/Import/Edit

        #region All Background Workers (Export,Import,Save)

        #region Import Background Workers
        /// <summary>
        /// On success the form is hidden; on failure the worker's exception is logged and the form
        /// stays open so the user can retry.
        /// </summary>
        private void excelImportBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && e.Cancelled == false)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(Localize.GetLocalText(0, "Import Completed"), Localize.GetLocalText(0, "I18N"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                Hide();
            }
            else
            {
                this.Cursor = Cursors.Default;
                if (e.Error != null)
                {
                    LWErrorHandler.LogErrorToDB(e.Error, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
                }
                MessageBox.Show(Localize.GetLocalText(0, "Import failed"), Localize.GetLocalText(0, "I18N"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates the language and its strings from a spreadsheet inside one transaction. Any
        /// failure rolls back both the language row and the strings already inserted, then rethrows
        /// so the completed handler sees e.Error.
        /// </summary>
        private void excelImportBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DbConnection cnn = null;
            DbTransaction tran = null;
            string[] sExcelParams = e.Argument as string[];
            int intLangID = Convert.ToInt32(sExcelParams[0]);
            string strLangName = sExcelParams[1];
            string strLangDesc = sExcelParams[2];
            string path = sExcelParams[3];
            Excel.Application ExcelAppData;
            Excel.Worksheet ExcelSheetData;
            try
            {
                cnn = db.CreateConnection();
                StringBuilder cmdText = new StringBuilder();
                
                cnn.Open();
                tran = cnn.BeginTransaction();

                // The language row is inserted under the same transaction as the strings.
                db.ExecuteNonQuery(CreateLanguageInsertCommand(intLangID, strLangName, strLangDesc), tran);

                cmdText.Length = 0;
                cmdText.Append("Insert into I18NLocalStrings (StrID,LangID,LocalText) values (?,?,?)");

                DbCommand cmd = db.GetSqlStringCommand(cmdText.ToString());
                cmd.Parameters.Add(new OleDbParameter("StrID", OleDbType.Integer));
                cmd.Parameters.Add(new OleDbParameter("LangID", OleDbType.Integer));
                cmd.Parameters.Add(new OleDbParameter("LocalText", OleDbType.LongVarWChar));
                cmd.Connection = cnn;
                cmd.Transaction = tran;

                ExcelAppData = new Excel.Application();
                // Alerts are turned off so no prompt from the spreadsheet application can block
                // this background thread.
                ExcelAppData.DisplayAlerts = false;
                ExcelAppData.Workbooks.Open(path, Type.Missing, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, ",", true, false, Type.Missing, true, Type.Missing, Type.Missing);
                ExcelSheetData = (Excel.Worksheet)ExcelAppData.ActiveSheet;
                // Data starts at row 11, under the row-10 headers that the export writes.
                int line = 11;
                long lngStrID = 0;
                string strLocalText = "";
                // Reading stops at the first row whose column A is empty, so a gap in the ID
                // column ends the import there.
                while (((Excel.Range)ExcelSheetData.get_Range("A" + line, "A" + line)).Value2 != null)
                {
                    lngStrID = Convert.ToInt64(((Excel.Range)ExcelSheetData.get_Range("A" + line, "A" + line)).Value2);
                    strLocalText = (((Excel.Range)ExcelSheetData.get_Range("C" + line, "C" + line)).Value2) != null ? (((Excel.Range)ExcelSheetData.get_Range("C" + line, "C" + line)).Value2).ToString() : "";
                    // Rows whose ID converts to 0 or whose column C is empty are skipped without
                    // stopping. For example, row 11 with A=5 and C="x" inserts (5, new ID, "x"),
                    // row 12 with an empty C is skipped, and an empty A in row 13 ends the loop.
                    if (lngStrID != 0 && strLocalText != "")
                    {
                        cmd.Parameters[0].Value = lngStrID;
                        cmd.Parameters[1].Value = intLangID;
                        cmd.Parameters[2].Value = strLocalText;
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();
                    }
                    line++;
                }
                
                // Committed before the workbook is closed, so the rows are saved even if closing
                // the workbook then throws.
                tran.Commit();
                ((Excel.Workbook)ExcelAppData.ActiveWorkbook).Close(Type.Missing, Type.Missing, Type.Missing);
                ExcelAppData.Quit();
            }
            catch
            {
                if (tran != null)
                {
                    tran.Rollback();
                }              
                throw;
            }
            finally
            {
                // The connection is closed on both success and failure. Clearing the two locals
                // only drops these references.
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }
                ExcelSheetData = null;
                ExcelAppData = null;
            }
        }
        #endregion Import Background Workers

        #region Export Background Workers
        /// <summary>
        /// Mirrors the import completion: on success, a message and the form is hidden; otherwise
        /// the error is logged and the form stays open.
        /// </summary>
        private void excelExportBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled == false && e.Error == null)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(Localize.GetLocalText(0, "Export Completed"), Localize.GetLocalText(0, "I18N"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                Hide();
            }
            else
            {
                this.Cursor = Cursors.Default;
                if (e.Error != null)
                {
                    LWErrorHandler.LogErrorToDB(e.Error, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
                }
                MessageBox.Show(Localize.GetLocalText(0, "Export failed"), Localize.GetLocalText(0, "I18N"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Builds the export file in three passes: interop creates and saves a workbook with
        /// headers in row 10, OLE DB appends one row per string under those headers, and interop
        /// reopens the file to write the notes in rows 1 to 8.
        /// </summary>
        private void excelExportBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] sExcelParams = e.Argument as string[];
            string path = sExcelParams[0];
            string langID = sExcelParams[1];
            Excel.Worksheet ExcelSheetData;
            try
            {
                #region Create Excel File With Headers
                Excel.Application ExcelAppCreation = new Excel.Application();
                ExcelAppCreation.Workbooks.Add(Type.Missing);
                ExcelSheetData = (Excel.Worksheet)ExcelAppCreation.ActiveSheet;
                ExcelAppCreation.DisplayAlerts = false;
                ExcelSheetData.Cells[10, 1] = "String ID";
                ExcelSheetData.Cells[10, 2] = "Export Language";
                ExcelSheetData.Cells[10, 3] = "Import Language";
                // The file must exist as a saved workbook before the OLE DB provider below can
                // open it as a data source.
                ExcelAppCreation.ActiveWorkbook.SaveAs(path, Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                ExcelAppCreation.ActiveWorkbook.Close(Type.Missing, Type.Missing, Type.Missing);
                ExcelAppCreation.Quit();
                #endregion

                #region Export Data to Excel
                string strSQLData;
                string memoData =string.Empty;
                
                // With HDR=YES the provider reads the first row of the sheet's used range as
                // column names. Row 10 is the only filled row, so "String ID" and "Export
                // Language" become insertable columns and new rows land from row 11 down.
                using (OleDbConnection ExcelConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path + ";Extended Properties=\"Excel 8.0;HDR=YES;\""))
                {
                    try
                    {
                        // Ordered by StrID, so the sheet lists strings in ascending ID order.
                        strSQLData = "select StrID,LocalText from I18NLocalStrings where LangID =" + langID + " Order by StrID";

                        using (OleDbCommand cmd = ExcelConnection.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO [Sheet1$] ([String ID], [Export Language]) VALUES(?,?)";
                            cmd.Parameters.Add(new OleDbParameter("StrID", OleDbType.Integer));
                            cmd.Parameters.Add(new OleDbParameter("LocalText", OleDbType.LongVarWChar));

                            using (IDataReader reader = db.ExecuteReader(CommandType.Text, strSQLData))
                                {
                                    if (reader != null)
                                    {
                                        // The sheet connection opens only after the reader has
                                        // been obtained.
                                        ExcelConnection.Open();
                                        while (reader.Read())
                                        {
                                            memoData = reader["LocalText"].ToString();
                                            cmd.Parameters[0].Value = reader["StrID"].ToString();
                                            cmd.Parameters[1].Value = memoData;
                                            cmd.ExecuteNonQuery();
                                        }
                                        reader.Close();
                                        ExcelConnection.Close();
                                    }
                                }
                            }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        if (ExcelConnection.State == ConnectionState.Open)
                        {
                            ExcelConnection.Close();
                        }
                    }
                }

                #endregion

                #region Update Excel header information
                Excel.Application ExcelAppUpdate = new Excel.Application();
                ExcelAppUpdate.Workbooks.Open(path, Type.Missing, false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, ",", true, false, Type.Missing, true, Type.Missing, Type.Missing);
                ExcelSheetData = (Excel.Worksheet)ExcelAppUpdate.ActiveSheet;
                ExcelSheetData.Cells[1, 2] = "Exported Language:";
                // The name comes from txtLangName, which the export branch of
                // cmbLang_SelectedIndexChanged fills for the chosen language.
                ExcelSheetData.Cells[1, 3] = txtLangName.Text;
                ExcelSheetData.Cells[2, 2] = "Date :";
                // Weekday name, a space, then the "MMM dd,yyyy" format of the current time.
                ExcelSheetData.Cells[2, 3] = DateTime.Today.DayOfWeek.ToString() + " " + string.Format("{0:MMM dd,yyyy}", DateTime.Now);
                ExcelSheetData.Cells[4, 2] = "Use this file to translate a language outside the Priletor environment.";
                ExcelSheetData.Cells[5, 2] = "Column 1 is the string ID, Column 2 is the exported language and should not be edited.";
                ExcelSheetData.Cells[6, 2] = "Use Column 3 for the language translation.  Language translations can be made using other software tools.";
                ExcelSheetData.Cells[7, 2] = "The translations must be placed back in this file for the Priletor import tool to properly import the new language.";
                // These notes describe the same layout excelImportBackgroundWorker_DoWork reads:
                // column 1 IDs, column 3 translations, starting at row 11.
                ExcelSheetData.Cells[8, 2] = "The Priletor import tool will import the information is columns 1 and columns 3 beginning in row 11.";
                // Saves in place, keeping the format chosen when the file was created.
                ExcelAppUpdate.ActiveWorkbook.Save();
                ExcelAppUpdate.Quit();
                #endregion
            }
            catch
            {
                throw;
            }
            finally
            {
                ExcelSheetData = null;
            }
        }
        #endregion Export Background Workers
        #endregion All Background Workers (Export,Import,Save)

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Writes the rows of dtSave whose EditLocalText is non-empty under LangID. In existing and
        /// edit modes it first deletes every stored string for that ID, so the result replaces the
        /// language's text. Mode decisions read the form's own FormMode field through this, not the
        /// FormMode parameter. Errors are rolled back, logged and reported through e.Cancel.
        /// </summary>
        public void SaveTranslation(int LangID, string FormMode, DataTable dtSave, BackgroundWorker worker, DoWorkEventArgs e)
        {
            DataRow[] objRow;
            StringBuilder cmdText = new StringBuilder();
            DbConnection cnn = null;
            DbCommand cmd = null;
            DbCommand cmdDel = null;
            DbTransaction tran = null;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // Selects rows with text in the edit column; those are the rows that get written.
                string strFilter = "EditLocalText <> ''";
                objRow = dtSave.Select(strFilter);
                //When Edit Language from Reference Language, pick only new/modified row from grid
                if (((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), this.FormMode) == UTILITYMODE.EDITLANGUAGE) && LangID > 1000)
                {
                    // Edit-derived IDs above 1000 keep only rows whose values changed since the
                    // grid was filled, because filling accepts the loaded values as original. Rows
                    // the user left alone are not taken from the grid here.
                    objRow = dtSave.Select(strFilter, string.Empty, DataViewRowState.ModifiedCurrent);

                    //Added code to take DB data which are not in refernce strings also for edit and save
                    cmdText.Length = 0;
                    // Saved rows are merged in next, so strings stored under this ID that were not
                    // modified in the grid survive the delete-and-reinsert below.
                    cmdText.Append("SELECT STRID, LANGID, LOCALTEXT FROM I18NLOCALSTRINGS WHERE LANGID = '" + LangID.ToString() + "'");
                    using (IDataReader reader = db.ExecuteReader(CommandType.Text, cmdText.ToString()))
                    {
                        if (reader != null)
                        {
                            List<DataRow> lstData = new List<DataRow>();
                            lstData.AddRange(objRow);
                            while (reader.Read())
                            {
                                int readerStrID = Convert.ToInt32(reader[0]);

                                bool bStrIDExists = false;
                                // Linear scan of the list for each saved row. For example,
                                // modified rows 10 and 12 with saved rows 10 and 11 give the list
                                // 10, 12, 11, where 10 keeps the grid's edited text and 11 its
                                // saved text.
                                foreach (DataRow dr in lstData)
                                {
                                    if (Convert.ToInt32(dr[0]) == readerStrID)
                                    {
                                        bStrIDExists = true;
                                        break;
                                    }
                                }
                                if (!bStrIDExists)
                                {
                                    //Add new
                                    DataRow drNew = dtSave.NewRow();
                                    drNew[0] = reader[0];
                                    drNew[1] = reader[1];
                                    drNew[2] = reader[2];
                                    lstData.Add(drNew);
                                }

                            }
                            reader.Close();
                            //Copy All type data to Array
                            if (lstData.Count > 0)
                            {
                                objRow = lstData.ToArray();
                            }
                        }
                    }
                }

                // The insert and delete commands share one connection and one transaction, so the
                // old strings are only removed if every insert also succeeds.
                cnn = db.CreateConnection();
                cmdText.Length = 0;
                cmdText.Append("Insert into I18NLocalStrings (StrID,LangID,LocalText) values (?,?,?)");
                cmd = db.GetSqlStringCommand(cmdText.ToString());
                cmd.Connection = cnn;

                cmd.Parameters.Add(new OleDbParameter("StrID", OleDbType.Integer));
                cmd.Parameters.Add(new OleDbParameter("LangID", OleDbType.Integer));
                cmd.Parameters.Add(new OleDbParameter("LocalText", OleDbType.LongVarWChar));
                cmdText.Length = 0;
                // The delete runs only in existing and edit modes, before any insert.
                cmdText.Append("DELETE FROM I18NLocalStrings WHERE LangID=" + LangID.ToString());

                cmdDel = db.GetSqlStringCommand(cmdText.ToString());
                cmdDel.Connection = cnn;

                cnn.Open();
                tran = cnn.BeginTransaction();
                cmd.Transaction = tran;
                cmdDel.Transaction = tran;

                switch ((UTILITYMODE)Enum.Parse(typeof(UTILITYMODE), this.FormMode))
                {
                    // A new language's row was just created by btnAdd_Click, so there are no
                    // stored strings to delete first.
                    case UTILITYMODE.NEWLANGUAGE:
                        for (int i = 0; i < objRow.Length; i++)
                        {
                            //Check to see if the worker has been cancelled; if it has then set e.Cancel to true. 
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                            }
                            else
                            {
                                percentComplete = i;
                                if (percentComplete > highestPercentageReached)
                                {
                                    highestPercentageReached = percentComplete;
                                    worker.ReportProgress(percentComplete);
                                }
                            }
                            // ItemArray[0] is StrID and ItemArray[2] is the edit text, following
                            // the column order of the grid queries.
                            cmd.Parameters[0].Value = objRow[i].ItemArray[0];
                            cmd.Parameters[1].Value = LangID;
                            cmd.Parameters[2].Value = objRow[i].ItemArray[2];
                            cmd.Prepare();
                            cmd.ExecuteNonQuery();
                        }
                        tran.Commit();
                        break;
                    case UTILITYMODE.EXISTINGLANGUAGE:
                    case UTILITYMODE.EDITLANGUAGE:
                        cmdDel.Prepare();
                        cmdDel.ExecuteNonQuery();
                        for (int i = 0; i < objRow.Length; i++)
                        {
                            //Check to see if the worker has been cancelled; if it has then set e.Cancel to true. 
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                            }
                            else
                            {
                                percentComplete = i;
                                if (percentComplete > highestPercentageReached)
                                {
                                    highestPercentageReached = percentComplete;
                                    worker.ReportProgress(percentComplete);
                                }
                            }

                            // Unlike the new-language branch, this skips rows whose text is empty;
                            // merged saved rows do not pass through the earlier filter.
                            if (objRow[i].ItemArray[2].ToString() != "")
                            {
                                cmd.Parameters[0].Value = objRow[i].ItemArray[0];
                                cmd.Parameters[1].Value = LangID;
                                cmd.Parameters[2].Value = objRow[i].ItemArray[2];
                                cmd.Prepare();
                                cmd.ExecuteNonQuery();
                            }
                        }
                        tran.Commit();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                if (tran != null)
                {
                    tran.Rollback();
                }
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
                // Reporting failure as a cancellation lets the worker finish normally; its
                // completion arguments show Cancelled rather than an Error.
                e.Cancel = true;
            }
            finally
            {
                if (cnn != null && cnn.State == ConnectionState.Open)
                {
                    cnn.Close();
                }

                // The cursor is restored on every path.
                this.Cursor = Cursors.Default;
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Sets the shared captions through Localize.GetLocalText, passing a number with each
        /// default text. Failures go to the file log at warning level and leave the designer
        /// captions in place.
        /// </summary>
        private void RefreshGUI()
        {
            try
            {
                btnAdd.Text = Localize.GetLocalText(5708, "Add");
                btnClose.Text = Localize.GetLocalText(2, "&Cancel");
                lblLangId.Text = Localize.GetLocalText(0, "Language ID");
                lblDefaultLang.Text = Localize.GetLocalText(9456, "Reference Language");
                lblLangDescription.Text = Localize.GetLocalText(0, "Language Description");
                lblLangName.Text = Localize.GetLocalText(0, "Language Name");              
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.WARNING.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                
            }
        }

        /// <summary>
        /// Runs a text query and returns its data set. Exceptions pass straight up to the callers'
        /// own catch blocks.
        /// </summary>
        private DataSet FillDataset(string strSQL)
        {
            DataSet dsData = null;
            try
            {
                dsData = db.ExecuteDataSet(CommandType.Text, strSQL);
            }
            catch
            {
                throw;
            }
            return dsData;
        }

        /// <summary>
        /// Next free ID for a language created here. IDs 1000 and above are left out, so edit IDs
        /// never raise it. A maximum below 100 gives 100, and otherwise the maximum plus one is
        /// used: a maximum of 7 gives 100 and a maximum of 104 gives 105.
        /// </summary>
        private void SetNewLanguageID()
        {
            try
            {
                string strSQL = "SELECT MAX(LangID) FROM I18NLanguages WHERE LangID<1000";
                // If no row qualifies, MAX yields a database null and the conversion throws. The
                // catch below then leaves targetLangID at whatever it held before.
                targetLangID = Convert.ToInt32(db.ExecuteScalar(CommandType.Text, strSQL));
                if (targetLangID < 100)
                {
                    targetLangID = 100;
                }
                else
                {
                    targetLangID = targetLangID + 1;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.INFORMATION.ToString(), Error.LOG_TYPE.FILE.ToString());
            }
        }

        /// <summary>
        /// Checks name, then description, in that order. The first failure shows its message,
        /// focuses the field and returns false. Both fields must be non-empty after trimming and
        /// contain no single quote.
        /// </summary>
        private bool ValidateInput()
        {
            if (txtLangName.Text.Trim() == "")
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please enter a name for new language."), Localize.GetLocalText(0, "I18N"));
                txtLangName.Focus();
                return false;
            }
            else if (txtLangName.Text.Trim().Contains("'"))
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please enter a name without single quote."), Localize.GetLocalText(0, "I18N"));
                txtLangName.Focus();
                return false;
            }
            else if (txtLangDescription.Text.Trim() == "")
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please enter a description for the new language."), Localize.GetLocalText(0, "I18N"));
                txtLangDescription.Focus();
                return false;
            }
            else if (txtLangDescription.Text.Trim().Contains("'"))
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please enter a description without single quote."), Localize.GetLocalText(0, "I18N"));
                txtLangDescription.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds an unexecuted insert for I18NLanguages with positional ? parameters, so the
        /// parameters must be added in column order. The 50 and 80 sizes match the text boxes'
        /// MaxLength. The caller chooses whether to run it inside a transaction.
        /// </summary>
        private DbCommand CreateLanguageInsertCommand(int languageId, string languageName, string languageDescription)
        {
            DbCommand cmdInsert = db.GetSqlStringCommand("Insert into I18NLanguages (LangID,LangName,LangDescription) values (?,?,?)");
            cmdInsert.Parameters.Add(new OleDbParameter("LangID", OleDbType.Integer));
            cmdInsert.Parameters.Add(new OleDbParameter("LangName", OleDbType.VarWChar, 50));
            cmdInsert.Parameters.Add(new OleDbParameter("LangDescription", OleDbType.VarWChar, 80));
            cmdInsert.Parameters[0].Value = languageId;
            cmdInsert.Parameters[1].Value = languageName;
            cmdInsert.Parameters[2].Value = languageDescription;
            return cmdInsert;
        }

        /// <summary>
        /// Replaces dsDBInfo with the rows of the given query. The command gets a closed
        /// connection; the adapter's Fill opens it for the read and closes it again. The timeout of
        /// 3600 seconds allows up to an hour for large string tables.
        /// </summary>
        private void SelectRecords(StringBuilder cmdText)
        {
            dsDBInfo = new DataSet();
            try
            {
                DbCommand objCommand = db.GetSqlStringCommand(cmdText.ToString());
                objCommand.CommandType = CommandType.Text;
                objCommand.CommandTimeout = 3600;
                DbConnection cnn = db.CreateConnection();
                objCommand.Connection = cnn;
                DbDataAdapter da = db.GetDataAdapter();
                da.SelectCommand = objCommand;
                da.Fill(dsDBInfo);
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        #endregion Private Methods
    }
}
