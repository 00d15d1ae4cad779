/*
 * Shows a dialog that asks the user for an audit reason before a change is committed, either for
 * one change shown in labels or for several changed properties shown in a grid. Each constructor
 * runs InitializeComponent, fills the display and then calls FillReasons, which reads three SYSMGR
 * options and loads REASONMASTER rows into cmbReason. The Load event runs later and uses one of
 * those options to decide whether the loaded reasons stay in the list. Commit checks that a reason
 * is present, may store a typed reason, and closes with OK. The caller then reads Reason, and
 * FormClosing fixes the final DialogResult from the success flag.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using LWPlatform;

namespace AlveRo
{
    public partial class frmAuditDialog : Form
    {
        /// <summary>
        /// These three options are filled by FillReasons and read later by Load and by the combo
        /// setup; GetAuditReasonSetting yields 0 for a missing option, a null value or a failed
        /// query.
        /// </summary>
        private int mintAllowPreviousReasons;
        private int mintAllowCustomReasons;
        private int mintLatestReasonAtTop;
        private string strSQL;
        private string strUserID;
        private Microsoft.Practices.EnterpriseLibrary.Data.Database db;
        /// <summary>
        /// Only CheckConfig sets these two flags; each is true only when its LWObjects column holds
        /// 1.
        /// </summary>
        private bool IsAuditTrailRequired;
        private bool IsAuditFromNullTransition;
        /// <summary>
        /// Set by the two buttons and read in FormClosing, so it decides the DialogResult however
        /// the form is closed.
        /// </summary>
        private bool bAuditTrailSuccess = false;
        private ReasonMaster theReasonMaster;
        private bool bAuditTrailCancelButtonVisible = true;
        /// <summary>
        /// Load copies this to btnCancel.Visible, so it must be set before the form is shown to
        /// take effect.
        /// </summary>
        public bool AuditTrailCancelButtonVisible
        {
            get { return bAuditTrailCancelButtonVisible; }
            set { bAuditTrailCancelButtonVisible = value; }
        }
        /// <summary>
        /// CheckConfig replaces this with its query result, and the using block disposes that
        /// result when the block ends.
        /// </summary>
        DataSet dsAudit = new DataSet();
        /// <summary>
        /// Single-change layout: the labels panel is shown and the grid panel hidden.
        /// </summary>
        public frmAuditDialog(string ItemName, string ObjectType, object OldValue, object NewValue, string ObjectID, string UserInitial)
        {
            try
            {
                InitializeComponent();

                pPrompt.Visible = true;
                pPromptedOnce.Visible = false;
                //Set labels
                lblItemName.Text = ItemName;
                lblObjectType.Text = ObjectType;
                lblObjectID.Text = ObjectID;
                // A null OldValue or NewValue throws here; the catch logs it, and the steps after
                // it, including FillReasons, don't run, so the reason list stays empty.
                lblOldValue.Text = OldValue.ToString();
                lblNewValue.Text = NewValue.ToString();
                strUserID = UserInitial;
                FillReasons();
               
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }
        /// <summary>
        /// Grid layout; the table must hold every column named below, because a missing column
        /// makes Columns return null, the next access throws, and the catch skips FillReasons.
        /// </summary>
        public frmAuditDialog(string ObjectType, DataTable Property, string UserInitial)
        {
            try
            {
                InitializeComponent();
                pPrompt.Visible = false;
                pPromptedOnce.Visible = true;

                dtgPromptOnces.DataSource = Property;
                dtgPromptOnces.ColumnHeadersVisible = true;
                dtgPromptOnces.Columns["Reason"].Visible = false;
                dtgPromptOnces.Columns["Property Type"].Visible = false;
                dtgPromptOnces.Columns["Object Type"].Visible = false;
                dtgPromptOnces.Columns["Usr ID"].Visible = false;
                dtgPromptOnces.Columns["Object ID"].Visible = false;
                dtgPromptOnces.Columns["Audit Type"].Visible = false;
                this.dtgPromptOnces.Columns["Property Name"].Width = 125;
                this.dtgPromptOnces.Columns["Old Value"].Width = 200;
                this.dtgPromptOnces.Columns["New Value"].Width = 200;

                strUserID = UserInitial;
                FillReasons();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }
        /// <summary>
        /// Same grid setup as the constructor above, followed by LoadI18NStrings.
        /// </summary>
        public frmAuditDialog(DataTable Property, string UserInitial)
        {
            try
            {
                InitializeComponent();
                pPrompt.Visible = false;
                pPromptedOnce.Visible = true;

                dtgPromptOnces.DataSource = Property;
                dtgPromptOnces.ColumnHeadersVisible = true;
                dtgPromptOnces.Columns["Reason"].Visible = false;
                dtgPromptOnces.Columns["Property Type"].Visible = false;
                dtgPromptOnces.Columns["Object Type"].Visible = false;
                dtgPromptOnces.Columns["Usr ID"].Visible = false;
                dtgPromptOnces.Columns["Object ID"].Visible = false;
                dtgPromptOnces.Columns["Audit Type"].Visible = false;
                this.dtgPromptOnces.Columns["Property Name"].Width = 125;
                this.dtgPromptOnces.Columns["Old Value"].Width = 200;
                this.dtgPromptOnces.Columns["New Value"].Width = 200;

                strUserID = UserInitial;
                FillReasons();
                // This must come after the hide and width steps, because those look columns up by
                // their English names and this call renames them.
                LoadI18NStrings();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// Renames each grid column whose trimmed Name matches one of the listed names to the text
        /// from Localize; this changes Name, not HeaderText, and columns with other names are left
        /// alone.
        /// </summary>
        private void LoadI18NStrings()
        {
            try
            {
                foreach (DataGridViewColumn col in this.dtgPromptOnces.Columns)
                {
                    var columnObj = col.Name.Trim();
                    switch (columnObj)
                    {
                        case "Reason":
                            col.Name = Localize.GetLocalText(648, "Reason");
                            break;
                        case "Property Type":
                            col.Name = Localize.GetLocalText(0, "Property Type");
                            break;
                        case "Object Type":
                            col.Name = Localize.GetLocalText(0, "Object Type");
                            break;
                        case "Usr ID":
                            col.Name = Localize.GetLocalText(0, "Usr ID");
                            break;
                        case "Object ID":
                            col.Name = Localize.GetLocalText(0, "Object ID");
                            break;
                        case "Audit Type":
                            col.Name = Localize.GetLocalText(0, "Audit Type");
                            break;
                        case "Property Name":
                            col.Name = Localize.GetLocalText(0, "Property Name");
                            break;
                        case "Old Value":
                            col.Name = Localize.GetLocalText(0, "Old Value");
                            break;
                        case "New Value":
                            col.Name = Localize.GetLocalText(644, "New Value");
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }


        /// <summary>
        /// Looks up the object's audit settings in LWObjects by the part of the type after the last
        /// bar, then sets both audit flags from the first row found.
        /// </summary>
        private void CheckConfig(string sObjectType)
        {
            try
            {
                string sObject;
                // A bar at index 0 fails the > 0 test, so the whole string is used; for "A|B|Obj"
                // the last bar is at index 3 and sObject becomes "Obj".
                if (sObjectType.LastIndexOf("|") > 0)
                {
                    sObject = sObjectType.Substring(sObjectType.LastIndexOf("|") + 1);
                }
                else
                {
                    sObject = sObjectType;

                }

                strSQL = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction from LWObjects where Object_Name=@ObjectName";

                db = LogonInfo.CreateDatabase();
                using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
                {
                    db.AddInParameter(cmd, "@ObjectName", DbType.String, sObject.Trim());
                    using (dsAudit = db.ExecuteDataSet(cmd))
                    {
                        if (dsAudit.Tables[0].Rows.Count > 0)
                        {
                            // Only the value 1 counts as true; any other number gives false.
                            IsAuditTrailRequired = Convert.ToInt32(dsAudit.Tables[0].Rows[0]["Is_Audit_Trail_Required"]) == 1 ? true : false;
                            IsAuditFromNullTransition = Convert.ToInt32(dsAudit.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"]) == 1 ? true : false;
                        }
                        else
                        {
                            // No matching object row means no audit and no audit from a null
                            // transition; if the query throws, both flags keep their earlier
                            // values.
                            IsAuditTrailRequired = false;
                            IsAuditFromNullTransition = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }

        }

        /// <summary>
        /// The caller reads this after the dialog closes; it holds the picked or typed text, which
        /// MaxLength limits to 50 characters.
        /// </summary>
        public string Reason
        {
            get { return cmbReason.Text; }
        }

        /// <summary>
        /// Returns the SYSMGRBVAL number for one SYSMGR option, or 0 when the query finds nothing,
        /// returns DBNull or throws.
        /// </summary>
        private int GetAuditReasonSetting(string strAuditReason)
        {
            int iReasonSetting = 0;
            try
            {
                strSQL = "SELECT SYSMGRBVAL FROM SYSMGR WHERE  SYSMGROPT = @SysMgrOpt";
                db = LogonInfo.CreateDatabase();
                using (DbCommand cmd = db.GetSqlStringCommand(strSQL))
                {
                    db.AddInParameter(cmd, "@SysMgrOpt", DbType.String, strAuditReason);
                    object dbresult = (db.ExecuteScalar(cmd));
                    if (dbresult != null && dbresult != (object)DBNull.Value) // Added for allowed null result set
                    { iReasonSetting = Convert.ToInt32(dbresult); }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
            return iReasonSetting;
        }

        /// <summary>
        /// Sets the combo style and contents from the reason options; the items begin with one
        /// blank entry, followed by each REASONMASTER description in REASONORDER.
        /// </summary>
        private void FillReasons()
        {
            DataSet dsReason = new DataSet();
            try
            {
                mintAllowPreviousReasons = GetAuditReasonSetting("ALLOW_PREVIOUS_REASON");
                mintAllowCustomReasons = GetAuditReasonSetting("ALLOW_CUSTOM_REASON");
                mintLatestReasonAtTop = GetAuditReasonSetting("AUDIT_REASON_LATEST_AT_TOP");


                // Only -1 allows typing a reason; 0 or any other value restricts the combo to its
                // list.
                if (mintAllowCustomReasons == -1)
                {
                    cmbReason.DropDownStyle = ComboBoxStyle.DropDown;
                }
                else
                {
                    cmbReason.DropDownStyle = ComboBoxStyle.DropDownList;
                }

                // Adding Audit Reason Setting
                string sortOrder = string.Empty;
                // With -1 the query becomes "ORDER BY REASONORDER DESC", so the highest order
                // value is listed first.
                if (mintLatestReasonAtTop == -1) { sortOrder = " DESC"; }
                strSQL = "SELECT REASONDESC FROM REASONMASTER ORDER BY REASONORDER" + sortOrder;

                // Added to show blank when nothing selected
                cmbReason.Items.Add("");

                // The first column of each row is added as text, so a null description shows as an
                // empty item.
                using (dsReason = LogonInfo.CreateDatabase().ExecuteDataSet(CommandType.Text, strSQL))
                {
                    foreach (DataRow row in dsReason.Tables[0].Rows)
                    {
                        //Add reason to cmbReason
                        cmbReason.Items.Add(row.ItemArray[0].ToString());
                    }
                }

                //Setting the first one as default
                if (cmbReason.Items.Count > 0) { cmbReason.SelectedIndex = 0; }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// Runs after the constructor, so the three options read by FillReasons are already set
        /// here.
        /// </summary>
        private void AuditDialog_Load(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from RefreshGUI land in this catch. When ALLOW_PREVIOUS_REASON is 0,
                // the Clear below also removes the blank entry; a list-only combo then has no
                // items, which Commit treats as a configuration problem.
                RefreshGUI();
                //'Don't show previous reasons in suggest box
                if (mintAllowPreviousReasons == 0) { cmbReason.Items.Clear(); }

                btnCancel.Visible = AuditTrailCancelButtonVisible;
                cmbReason.Select();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// Replaces the designer texts with localized ones; the catch rethrows, so any error goes
        /// to the caller's handler.
        /// </summary>
        private void RefreshGUI()
        {
            try
            {
                this.Text = Localize.GetLocalText(0, "AuditTrail");
                lblObject.Text = Localize.GetLocalText(0, "Object ID");
                lblChangedItem.Text = Localize.GetLocalText(0, "Changed Item Name");
                lblOldVal.Text = Localize.GetLocalText(0, "Old Value");
                lblObjectTyp.Text = Localize.GetLocalText(0, "Object Type");
                lblNewVal.Text = Localize.GetLocalText(644, "New Value");
                lblAuditReason.Text = Localize.GetLocalText(0, "Audit Reason");
                btnCummit.Text = Localize.GetLocalText(3, "OK");
                btnCancel.Text = Localize.GetLocalText(2, "Cancel");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Commit only succeeds when the trimmed reason is not empty; otherwise it shows a message
        /// and leaves the form open.
        /// </summary>
        private void btnCummit_Click(object sender, EventArgs e)
        {
            try
            {
                Microsoft.Practices.EnterpriseLibrary.Data.Database db = null;
                if (String.IsNullOrEmpty(cmbReason.Text.Trim()))
                {
                    // Example: ALLOW_PREVIOUS_REASON 0 and ALLOW_CUSTOM_REASON 0 give a
                    // DropDownList combo that Load emptied, so this config message appears in
                    // place of the usual prompt.
                    if (cmbReason.DropDownStyle == ComboBoxStyle.DropDownList && cmbReason.Items.Count < 1) { MessageBox.Show(Localize.GetLocalText(0, "Review audittrail config window and verify if required configuration is enabled."), Localize.GetLocalText(1018, "Audit Trail")); return; }
                    MessageBox.Show(Localize.GetLocalText(0, "Please select or enter reason."), Localize.GetLocalText(1018, "Audit Trail"));

                    return;
                }
                else
                {
                    db = LogonInfo.CreateDatabase();
                    theReasonMaster = new ReasonMaster(db);

                    // The trimmed reason is saved through ReasonMaster only when both the custom
                    // and save-custom options read nonzero.
                    if (theReasonMaster.GetReasonSetting("ALLOW_CUSTOM_REASON") != 0 && theReasonMaster.GetReasonSetting("SAVE_CUSTOM_REASON") != 0)
                    {
                        theReasonMaster.AddReason(cmbReason.Text.Trim());
                    }

                    bAuditTrailSuccess = true;
                    // The flag is set first, so FormClosing keeps OK; an exception before this
                    // line is logged and leaves the form open.
                    this.DialogResult = DialogResult.OK;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// The designer also gives this button a Cancel DialogResult, so the form closes with
        /// Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            bAuditTrailSuccess = false;
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Closing by any route, including the title bar, ends as OK only after a successful Commit
        /// and as Cancel otherwise.
        /// </summary>
        private void frmAuditDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (bAuditTrailSuccess) { this.DialogResult = DialogResult.OK; } else { this.DialogResult = DialogResult.Cancel; };
        }
    }
}
