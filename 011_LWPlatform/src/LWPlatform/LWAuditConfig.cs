/*
 * Dialog for configuring auditing with two tabs: one edits the per-object audit flags in the
 * LWObjects table together with four reason display settings, and the other edits the reason list
 * kept by ReasonMaster. On load it localizes the labels, then LoadAuditConfig reads LWObjects into
 * a DataSet with added boolean columns for the grid and creates the shared db and theReasonMaster,
 * which FillReasonMaster then uses. Apply writes the grid flags back with one UPDATE per object
 * and stores the settings as -1 or 0. Save adds or updates reasons and then rewrites their order
 * from the grid positions. BindReasonsData ends the reason grid with a read-only "(Add New)"
 * placeholder row, which the save, move, sort, delete and click handlers each work around. Every
 * edit handler sets isDirty, and DirtyCheck reads it before a tab switch or close, reloading data
 * when the user discards changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;


namespace LWPlatform
{

    /// <summary>
    /// This form manages the configuration of the audit trail
    /// </summary>
    public partial class LWAuditConfig : Form
    {
        /// <summary>
        /// Database handle from LogonInfo.CreateDatabase. It is replaced on each load, apply and
        /// reorder, and the one made in LoadAuditConfig is also handed to theReasonMaster.
        /// </summary>
        private Database db;
        string strSQL;
        /// <summary>
        /// Reason settings in their stored form: -1 when the matching checkbox is checked and 0
        /// when not, the same encoding LoadAuditConfig tests for when it reads them back.
        /// </summary>
        int intPriviousReason;
        int intCustomReason;
        int intCustomNewReason;
        int intAllowLatestReasonAtTop;
        /// <summary>
        /// Created in LoadAuditConfig, so every reason call, FillReasonMaster included, needs
        /// LoadAuditConfig to have run first.
        /// </summary>
        ReasonMaster theReasonMaster;
        /// <summary>
        /// The table bound to the reason grid. After each BindReasonsData it carries one extra row
        /// holding the "(Add New)" placeholder, and Sort replaces it with a new sorted copy.
        /// </summary>
        DataTable dtReasons;
        DataTable dtReasonsData;
        DataTable dtAuditConfig;
        private string MSG_TITLE = "Audit Trail";
        /// <summary>
        /// Set by every edit handler on either tab. It is cleared after a successful save, apply,
        /// delete or discard, and DirtyCheck reads it before a tab switch or close.
        /// </summary>
        private bool isDirty = false;
        /// <summary>
        /// Direction of the sort last applied to the reason grid. It starts as Ascending, so the
        /// first header click sorts descending.
        /// </summary>
        private SortOrder gridSortOrder = SortOrder.Ascending;
        /// <summary>
        /// Holds the LWObjects rows plus the four display columns added by LoadAuditConfig.
        /// btnApply_Click reads the edited values back from its first table.
        /// </summary>
        private DataSet dsAuditConfig = new DataSet();
        private DataSet dsAuditReasonConfig = new DataSet();
        
        /// <summary>
        /// This is called first when form is initiated and sets enviroment
        /// </summary>
        public LWAuditConfig()
        {
            InitializeComponent();
            // Replaces the designer title used in message boxes with the localized product and
            // dialog names.
            MSG_TITLE = Localize.GetLocalText(9391, "PRILETOR") + " - " + Localize.GetLocalText(0, "Audit Trail Configuration");
        }

        /// <summary>
        /// Loads label text translations (if any) from DB
        /// </summary>
        private void RefreshGUI()
        {
            Text = Localize.GetLocalText(9391, "PRILETOR") + " - " + Localize.GetLocalText(12928, "Audit Trail Configuration");
            lblSelect.Text = Localize.GetLocalText(12929, "Select Objects To Be Audit Trailed.");
            chkPriviousReason.Text = Localize.GetLocalText(12930, "Allow previous reasons");
            chkCustomReason.Text = Localize.GetLocalText(12931, "Allow custom reasons");
            chkSaveCustomReasons.Text = Localize.GetLocalText(12932, "Save custom reasons");
            chkAllowLatestReasonAtTop.Text = Localize.GetLocalText(12933, "Latest reason at top");
            btnApply.Text = Localize.GetLocalText(686, "Apply");
            btnClose.Text = Localize.GetLocalText(346, "Close");
            tabPageAuditConfig.Text = Localize.GetLocalText(12934, "Audit Configuration");
            tabPageReasonMaster.Text = Localize.GetLocalText(12935, "Reason Master");
            btnDelete.Text = Localize.GetLocalText(555, "Delete");
            btnSave.Text = Localize.GetLocalText(11097, "Save");
        }

        private void FillReasonMaster()
        {
            // Reloads the reasons from the database through theReasonMaster, which drops any
            // unsaved edits in the grid.
            dtReasons = theReasonMaster.GetReasons();
            dtReasonsData = dtReasons;

            // The duplicate check is detached while the grid is rebound and the placeholder is
            // written, then attached again. The same pattern surrounds every call to
            // BindReasonsData.
            dgvReasonMaster.CellValidating -= new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
            BindReasonsData(dtReasons);
            dgvReasonMaster.CellValidating += new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
        }

        private void EnableDisableSaveCustomCheckBox()
        {
            // Saving custom reasons only applies when custom reasons are allowed, so unchecking
            // that box also clears and locks this one. Clearing it fires its CheckedChanged
            // handler, which marks the form dirty.
            if (chkCustomReason.Checked == true)
            {
                chkSaveCustomReasons.Enabled = true;
            }
            else
            {
                chkSaveCustomReasons.Checked = false;
                chkSaveCustomReasons.Enabled = false;
            }
        }

        private void RefreshReasonGrid(bool bRefreshGrid)
        {
            if (bRefreshGrid)
            {
                FillReasonMaster();
            }

            // A grid holding only the placeholder row has nothing to delete. Example: an empty
            // reason list gives one row whose Reason is "(Add New)", so Delete is disabled.
            if ((dgvReasonMaster.Rows.Count == 1) && (dgvReasonMaster.Rows[0].Cells["Reason"].Value.Equals("(Add New)")))
            {
                btnDelete.Enabled = false;
            }
            else
            {
                btnDelete.Enabled = true;
            }
        }
        private void EnableDisableEditDeleteButton(bool bValue)
        {

        }

        private void EnableDisableAddDeleteButton(bool bValue)
        {
            btnDelete.Enabled = bValue;
        }


        /// <summary>
        /// Swaps the two rows cell by cell, the hidden ReasonID included, so each ID stays paired
        /// with its description and a later save updates the right record. The rows themselves stay
        /// in place; only their values are exchanged.
        /// </summary>
        private void MoveRow(int intPrevRowIndex, int intNextRowIndex)
        {
            object prevValue, nextValue;

            DataGridViewRow prevRow = dgvReasonMaster.Rows[intPrevRowIndex];
            DataGridViewRow nextRow = dgvReasonMaster.Rows[intNextRowIndex];

            for (int i = 0; i < prevRow.Cells.Count; i++)
            {
                prevValue = prevRow.Cells[i].Value;
                nextValue = nextRow.Cells[i].Value;

                dgvReasonMaster.Rows[intPrevRowIndex].Cells[i].Value = nextValue;
                dgvReasonMaster.Rows[intNextRowIndex].Cells[i].Value = prevValue;
            }
        }

        /// <summary>
        /// Writes each grid row's position as its ReasonOrder, starting at 1, and matches rows by
        /// the text in column 1, the Reason column (column 0 is the hidden ReasonID). Example: rows
        /// A, B, C give A=1, B=2, C=3. Matching by text depends on descriptions being unique, which
        /// dgvReasonMaster_CellValidating enforces.
        /// </summary>
        private void UpdateReasonOrder()
        {
            string strSQL1 = string.Empty;
            try
            {
                db = LogonInfo.CreateDatabase();
                for (int i = 0; i < dgvReasonMaster.Rows.Count; i++)
                {
                    strSQL1 = "UPDATE ReasonMaster SET ReasonOrder =" + (i + 1) + " WHERE ReasonDesc = '" + dgvReasonMaster.Rows[i].Cells[1].Value.ToString().Replace("'", "''") + "'";
                    db.ExecuteNonQuery(CommandType.Text, strSQL1);
                }
            }
            catch
            {               
                throw;
            }
        }

        /// <summary>
        /// Takes user entries and stores into lWObjects database table
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            bool isPackagesArchived = false;
            int counter = 0;
            try
            {
                
                // At least one way of choosing a reason must stay enabled; otherwise the method
                // returns before anything is written.
                if (!chkCustomReason.Checked && !chkPriviousReason.Checked)
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Either one of the Allow Previous Reason or Allow Custom Reason must be selected."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    return;
                }
                foreach (DataRow rowConfig in dsAuditConfig.Tables[0].Rows)
                {
                    if ((Boolean)dsAuditConfig.Tables[0].Rows[counter][Localize.GetLocalText(0, "Audit From Creation")] == true && (Boolean)dsAuditConfig.Tables[0].Rows[counter][Localize.GetLocalText(0, "Audit From Creation")] == false)
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Please select object for Audit Trail!"), MSG_TITLE, MessageBoxButtons.OK,MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return; ;
                    }
                    counter++;
                }
                // Rows are read through counter, which advances alongside the foreach, so the
                // index and the current row stay in step.
                counter = 0;
                db = LogonInfo.CreateDatabase();
                int inAuditReq = 0;
                int inAuditFromCreation = 0;
                int inDisplayAuditReason = 0;
                foreach (DataRow row in dsAuditConfig.Tables[0].Rows)
                {
                    // The grid's checkbox columns hold booleans, which are mapped to 1 or 0 for
                    // the integer flag columns. The column names come from the same Localize calls
                    // that LoadAuditConfig used to create them.
                    inAuditReq = (Boolean)dsAuditConfig.Tables[0].Rows[counter][Localize.GetLocalText(0, "Required Audit")] == true ? 1 : 0;
                    inAuditFromCreation = (Boolean)dsAuditConfig.Tables[0].Rows[counter][Localize.GetLocalText(0, "Audit From Creation")] == true ? 1 : 0;
                    inDisplayAuditReason = (Boolean)dsAuditConfig.Tables[0].Rows[counter][Localize.GetLocalText(0, "Display Audit Reason")] == true ? 1 : 0;
                    strSQL = "update LWObjects set Is_Audit_Trail_Required= " + inAuditReq + " , Is_Audit_From_Null_Transaction = " + inAuditFromCreation + ", Display_Audit_Reason = " + inDisplayAuditReason + "  where OBJECT_NAME= '" + dsAuditConfig.Tables[0].Rows[counter]["OBJECT_NAME"].ToString().Replace("'", "''") + "'";
                    // An update that affects no row counts as a failure. The loop stops there,
                    // later objects are not written, and the form stays dirty.
                    if (db.ExecuteNonQuery(CommandType.Text, strSQL) == 0)
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error occured while updating selected records!"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        isPackagesArchived = false;
                        break;
                    }
                    else
                    {
                        isPackagesArchived = true;
                    }
                    counter++;
                }
                // The four reason settings are saved whether or not every object update succeeded.
                intPriviousReason = chkPriviousReason.Checked == true ? -1 : 0;
                intCustomReason = chkCustomReason.Checked == true ? -1 : 0;
                intCustomNewReason = chkSaveCustomReasons.Checked == true ? -1 : 0;
                intAllowLatestReasonAtTop = chkAllowLatestReasonAtTop.Checked == true ? -1 : 0;

                theReasonMaster.SaveReasonSetting(intPriviousReason, "ALLOW_PREVIOUS_REASON");
                theReasonMaster.SaveReasonSetting(intCustomReason, "ALLOW_CUSTOM_REASON");
                theReasonMaster.SaveReasonSetting(intCustomNewReason, "SAVE_CUSTOM_REASON");
                theReasonMaster.SaveReasonSetting(intAllowLatestReasonAtTop, "AUDIT_REASON_LATEST_AT_TOP");

                // The dirty state is cleared only when the last object update affected a row. With
                // no LWObjects rows at all the flag stays false and Apply remains enabled.
                if (isPackagesArchived)
                {
                    isDirty = false;
                    btnApply.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. No message is shown and the form stays dirty.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSADMIN.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closes the application's active form, which raises FormClosing and so shows the
            // discard prompt in DirtyCheck.
            Form activeChildForm = Form.ActiveForm;
            activeChildForm.Close();
        }

        /// <summary>
        /// Overrides the key stroke
        /// </summary>
        /// <param name="keyData">Data for pressed key</param>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            // Escape with no modifier key closes the form. Returning true marks the key as handled
            // so it is not processed further.
            if ((Control.ModifierKeys == Keys.None) && (keyData == System.Windows.Forms.Keys.Escape))
            {
                Close();
                return true;
            }
            else
            {
                return base.ProcessDialogKey(keyData);
            }
        }

        private void LWAuditConfig_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyValue)
            {
                // 27 is the Escape key code, handled here the same way as in ProcessDialogKey.
                case 27:
                    Form activeChildForm = Form.ActiveForm;
                    activeChildForm.Close();
                    break;
            }

        }

        /// <summary>
        /// Loads the data from database into data grids and user interface
        /// </summary>
        private void LWAuditConfig_Load(object sender, EventArgs e)
        {
            try
            {                
                // Order matters: LoadAuditConfig creates db and theReasonMaster, which
                // FillReasonMaster then uses.
                RefreshGUI();
                LoadAuditConfig();
                FillReasonMaster();
                // Programmatic sort mode stops the grid from sorting on its own when a header is
                // clicked. dgvReasonMaster_ColumnHeaderMouseClick does the sorting instead, so the
                // placeholder row can be kept last.
                foreach (DataGridViewColumn c in dgvReasonMaster.Columns)
                    c.SortMode = DataGridViewColumnSortMode.Programmatic;
                dgvReasonMaster.ReadOnly = false;

                // Setting the checkboxes in LoadAuditConfig fires their CheckedChanged handlers,
                // which mark the form dirty and enable Apply, so both are reset here after
                // loading.
                btnSave.Enabled = false;
                btnDelete.Enabled = false;
                isDirty = false;
                btnApply.Enabled = false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSADMIN.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }


        private void LoadAuditConfig()
        {
            // Reads the three audit flags of every object; the values are integers compared
            // against 1 below.
            strSQL = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction,Display_Audit_Reason from LWObjects";
            db = LogonInfo.CreateDatabase();
            // A new ReasonMaster on this connection is made on every load, including reloads
            // triggered by DirtyCheck.
            theReasonMaster = new ReasonMaster(db);
            var dsAuditConfigData = dsAuditConfig = db.ExecuteDataSet(CommandType.Text, strSQL);

            try
            {
                // Four display columns are added next to the raw ones: booleans for the checkbox
                // columns and a copy of the object name. Their headers are localized texts, which
                // btnApply_Click looks up again through the same calls.
                dsAuditConfig.Tables[0].Columns.Add(Localize.GetLocalText(0, "Required Audit"), typeof(Boolean));
                dsAuditConfig.Tables[0].Columns.Add(Localize.GetLocalText(0, "Object Name"), typeof(string));
                dsAuditConfig.Tables[0].Columns.Add(Localize.GetLocalText(0, "Audit From Creation"), typeof(Boolean));
                dsAuditConfig.Tables[0].Columns.Add(Localize.GetLocalText(0, "Display Audit Reason"), typeof(Boolean));
                
                
                int rwCount = 0;

                foreach (DataRow row in dsAuditConfig.Tables[0].Rows)
                {

                    // Any flag value other than 1, such as 0, maps to false.
                    if (Convert.ToInt32(dsAuditConfig.Tables[0].Rows[rwCount]["Is_Audit_Trail_Required"]) == 1)
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Required Audit")] = true;
                    }
                    else
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Required Audit")] = false;
                    }

                    dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Object Name")] = dsAuditConfig.Tables[0].Rows[rwCount]["Object_Name"];

                    if (Convert.ToInt32(dsAuditConfig.Tables[0].Rows[rwCount]["Is_Audit_From_Null_Transaction"]) == 1)
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Audit From Creation")] = true;
                    }
                    else
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Audit From Creation")] = false;
                    }

                    if (Convert.ToInt32(dsAuditConfig.Tables[0].Rows[rwCount]["Display_Audit_Reason"]) == 1)
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Display Audit Reason")] = true;
                    }
                    else
                    {
                        dsAuditConfig.Tables[0].Rows[rwCount][Localize.GetLocalText(0, "Display Audit Reason")] = false;
                    }
                    rwCount++;

                }
                dtAuditConfig = dsAuditConfig.Tables[0];
                dgvConfigAuditTrail.DataSource = dsAuditConfig.Tables[0];
                dgvConfigAuditTrail.Columns["Object Name"].ReadOnly = true;

                foreach (DataGridViewRow objGridRow in dgvConfigAuditTrail.Rows)
                {
                    // Display Audit Reason can only be set for the five listed object names. For
                    // any other object the cell is cleared, greyed out and made read-only.
                    if (!objGridRow.Cells["Object Name"].Value.ToString().Equals("ANALYSIS")
                        && !objGridRow.Cells["Object Name"].Value.ToString().Equals("LOCATIONCODE")
                        && !objGridRow.Cells["Object Name"].Value.ToString().Equals("REPLICATE")
                        && !objGridRow.Cells["Object Name"].Value.ToString().Equals("EWORKSHEET")
                        && !objGridRow.Cells["Object Name"].Value.ToString().Equals("EWORKSHEETTEMPLATE"))
                    {
                        DataGridViewCheckBoxCell cell = objGridRow.Cells["Display Audit Reason"] as DataGridViewCheckBoxCell;
                        cell.Value = false;
                        cell.FlatStyle = FlatStyle.Flat;
                        cell.Style.ForeColor = System.Drawing.Color.DarkGray;
                        cell.ReadOnly = true;
                    }
                    
                }
               
                // Columns 0 to 3 are the raw database columns and are hidden, so only the four
                // display columns are shown.
                dgvConfigAuditTrail.Columns[0].Visible = false;
                dgvConfigAuditTrail.Columns[1].Visible = false;
                dgvConfigAuditTrail.Columns[2].Visible = false;
                dgvConfigAuditTrail.Columns[3].Visible = false;
                dgvConfigAuditTrail.Columns[3].Width = 110;
                dgvConfigAuditTrail.Columns[4].Width = 120;
                dgvConfigAuditTrail.Columns[5].Width = 110;

                // A stored setting of -1 means checked; any other value leaves the box unchecked.
                chkPriviousReason.Checked = theReasonMaster.GetReasonSetting("ALLOW_PREVIOUS_REASON") == -1 ? true : false;
                toolTipResonDisp.SetToolTip(chkPriviousReason, Localize.GetLocalText(0, "Allows previously added reasons to be displayed."));

                chkCustomReason.Checked = theReasonMaster.GetReasonSetting("ALLOW_CUSTOM_REASON") == -1 ? true : false;
                toolTipResonDisp.SetToolTip(chkCustomReason, Localize.GetLocalText(0, "Allows custom reasons to be entered."));
                
                chkSaveCustomReasons.Checked = theReasonMaster.GetReasonSetting("SAVE_CUSTOM_REASON") == -1 ? true : false;
                toolTipResonDisp.SetToolTip(chkSaveCustomReasons, Localize.GetLocalText(0, "Allows custom reasons to be added to Reason Master."));
                chkAllowLatestReasonAtTop.Checked = theReasonMaster.GetReasonSetting("AUDIT_REASON_LATEST_AT_TOP") == -1 ? true : false;
                toolTipResonDisp.SetToolTip(chkAllowLatestReasonAtTop, Localize.GetLocalText(0, "Allows lastest reason to be displayed at top."));
                // Runs after the boxes are set so that the save-custom box matches the loaded
                // custom-reason setting.
                EnableDisableSaveCustomCheckBox();
            }
            finally
            {
                if (dsAuditConfigData != null)
                    dsAuditConfigData.Dispose();
            }
            
        }

        private void BindAuditConfigData(DataTable dtTable)
        {
        }


        private void dgvReasonMaster_SelectionChanged(object sender, EventArgs e)
        {

            try
            {

                // With no selected row, the Delete button state is left unchanged.
                if (dgvReasonMaster.SelectedRows.Count == 0)
                {
                    return;
                }

                // Same rule as RefreshReasonGrid: a grid holding only the placeholder keeps Delete
                // disabled.
                if ((dgvReasonMaster.Rows.Count == 1) && (dgvReasonMaster.Rows[0].Cells["Reason"].Value.Equals("(Add New)")))
                {
                    btnDelete.Enabled = false;
                }
                else
                {
                    btnDelete.Enabled = true;
                }

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSADMIN.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }

        /// <summary>
        /// Deletes the selected reasons from Reason Master
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            string strTitle = string.Empty;
            try
            {
                if (dgvReasonMaster.SelectedRows.Count > 0)
                {
                    DialogResult result = MessageBox.Show(Localize.GetLocalText(0, "Delete selected reason(s)?"), MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        for (int i = 0; i < dgvReasonMaster.SelectedRows.Count; i++)
                        {
                            // Rows without a ReasonID, meaning the placeholder and unsaved new
                            // reasons, are skipped because there is no stored record to delete.
                            if (!dgvReasonMaster.SelectedRows[i].Cells["ReasonID"].Value.Equals(DBNull.Value))
                            {
                                theReasonMaster.DeleteReason(Convert.ToInt32(dgvReasonMaster.SelectedRows[i].Cells["ReasonID"].Value));
                            }
                        }

                        // Reloading from the database removes the deleted rows and also drops any
                        // other unsaved edits, which is why the dirty flag is cleared here.
                        RefreshReasonGrid(true);
                        isDirty = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.FINALUSER.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
          
            int iReasonID = 0;
            string strReasonDesc = string.Empty;
            bool isSave = false;
            // Reasons save logic
            if (dgvReasonMaster.Rows.Count > 0)
            {
                // The last row is the placeholder, so the loop stops before it. Example: three
                // reasons plus the placeholder give Rows.Count 4 and indexes 0 to 2.
                for (int i = 0; i < dgvReasonMaster.Rows.Count - 1; i++)
                {
                    strReasonDesc = dgvReasonMaster.Rows[i].Cells["Reason"].Value.ToString();

                    
                        // A blank reason stops the save at once. Rows before it have already been
                        // written to the database, and the order update is skipped.
                        if (string.IsNullOrEmpty(strReasonDesc))
                        {
                            isSave = false;
                            MessageBox.Show(Localize.GetLocalText(0, "Reason value cannot be blank."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            
                            return;
                        }

                    // An empty ReasonID (DBNull becomes an empty string) marks a reason typed into
                    // a former placeholder row and not yet stored, so it is added. Rows that have
                    // an ID are updated instead.
                    if (string.IsNullOrEmpty(dgvReasonMaster.Rows[i].Cells["ReasonID"].Value.ToString()))
                    {
                        if (!string.IsNullOrEmpty(strReasonDesc))
                        {
                            if (theReasonMaster.AddReason(strReasonDesc))
                            {
                                isSave = true;
                            }
                            else
                            {
                                isSave = false;
                                break;
                            }
                        }
                        else
                        {
                            RefreshReasonGrid(true);
                        }
                    }
                    else
                    {
                        if (!dgvReasonMaster.Rows[i].Cells["ReasonID"].Value.Equals(DBNull.Value))
                        {
                            iReasonID = Convert.ToInt32(dgvReasonMaster.Rows[i].Cells["ReasonID"].Value);
                        }


                        if (!string.IsNullOrEmpty(strReasonDesc))
                        {
                            if (theReasonMaster.UpdateReason(iReasonID, strReasonDesc))
                            {
                                isSave = true;
                            }
                            else
                            {
                                isSave = false;
                                break;
                            }
                        }
                        else
                        {
                            theReasonMaster.DeleteReason(iReasonID);
                            RefreshReasonGrid(true);
                        }

                    }

                }

                // isSave is true only when the loop went through without an add or update failing.
                // In that case the order is written from the current grid positions before the
                // reload.
                if (isSave == true)
                {
                    UpdateReasonOrder();
                    RefreshReasonGrid(true);
                    isDirty = false;
                    btnSave.Enabled = false;
                }
                else
                {
                    // On failure, the row whose description was being saved is selected to show
                    // where saving stopped. This branch is also taken when the grid holds only the
                    // placeholder, because the loop then runs zero times.
                    if (dgvReasonMaster.Rows.Count > 0)
                    {
                        for (int i = 0; i < dgvReasonMaster.Rows.Count; i++)
                        {
                            if (dgvReasonMaster.Rows[i].Cells["Reason"].Value.ToString().Equals(strReasonDesc))
                            {
                                dgvReasonMaster.Rows[i].Selected = true;
                                break;
                            }
                        }
                    }
                    return;
                }
            }
            else
            {
                btnSave.Enabled = false;
                btnDelete.Enabled = false;
            }
        }

        private void tabAuditConfig_Click(object sender, EventArgs e)
        {

        }

        private void chkCustomReason_CheckedChanged(object sender, EventArgs e)
        {
            // A change to this box also updates the save-custom box through
            // EnableDisableSaveCustomCheckBox.
            isDirty = true;
            btnApply.Enabled = true;
            EnableDisableSaveCustomCheckBox();
        }

        private void btnClose1_Click(object sender, EventArgs e)
        {
            // Closes the active form the same way as btnClose_Click, so the discard prompt still
            // applies.
            Form activeChildForm = Form.ActiveForm;
            activeChildForm.Close();
        }

        private void btnUpArrow_Click(object sender, EventArgs e)
        {
            // Moving marks the list dirty because the new order is only written by Save, through
            // UpdateReasonOrder. The form is marked dirty even when the selected row cannot move.
            if (dgvReasonMaster.SelectedRows.Count > 0)
            {
                isDirty = true;
                btnSave.Enabled = true;
                DataGridViewRow selectedRow = dgvReasonMaster.SelectedRows[0];
                int CurIndex = dgvReasonMaster.Rows.IndexOf(selectedRow);
                // The first row cannot move up, nor the sentinel, which stays last.
                if (CurIndex > 0 && CurIndex < dgvReasonMaster.Rows.Count - 1)
                {
                    MoveRow(CurIndex, CurIndex - 1);
                    dgvReasonMaster.Rows[CurIndex].Selected = false;
                    dgvReasonMaster.Rows[CurIndex - 1].Selected = true;

                }

            }
        }

        private void btnBelowArrow_Click(object sender, EventArgs e)
        {
            if (dgvReasonMaster.SelectedRows.Count > 0)
            {
                isDirty = true;
                btnSave.Enabled = true;
                DataGridViewRow selectedRow = dgvReasonMaster.SelectedRows[0];
                int CurIndex = dgvReasonMaster.Rows.IndexOf(selectedRow);
                // The last reason, at Rows.Count - 2, cannot move down because the row below it is
                // the placeholder. Example: three reasons plus the placeholder (Count 4) let only
                // rows 0 and 1 move down.
                if (CurIndex < dgvReasonMaster.Rows.Count - 2)
                {
                    MoveRow(CurIndex, CurIndex + 1);
                    dgvReasonMaster.Rows[CurIndex].Selected = false;
                    dgvReasonMaster.Rows[CurIndex + 1].Selected = true;

                }
            }
        }

        private void LWAuditConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // DirtyCheck is called with no tab name here. Answering Yes discards changes
                // without reloading either tab, and No cancels the close.
                if (!DirtyCheck())
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.FINALUSER.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }

        private void dgvReasonMaster_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Only a click on a visible column of the last row, the placeholder, turns that
                // row into a new entry.
                if (e.ColumnIndex != 0 && e.RowIndex == dgvReasonMaster.RowCount - 1)
                {

                    if (dgvReasonMaster.RowCount > 1)
                    {
                        // A new entry opens only when the row above is not blank and the
                        // placeholder still shows "(Add New)", so at most one empty new row exists
                        // at a time. Example: reasons A and B plus the placeholder at row 2; a
                        // click on row 2 blanks it, and rebinding appends a new placeholder at row
                        // 3, leaving row 2 editable.
                        if (!string.IsNullOrEmpty(dgvReasonMaster.Rows[e.RowIndex - 1].Cells[1].Value.ToString()) && dgvReasonMaster.Rows[e.RowIndex].Cells[1].Value.Equals("(Add New)"))
                        {
                            dgvReasonMaster.Rows[e.RowIndex].Cells[1].Value = string.Empty;

                            dtReasons = dgvReasonMaster.DataSource as DataTable; ;
                            dgvReasonMaster.CellValidating -= new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
                            BindReasonsData(dtReasons);
                            dgvReasonMaster.CellValidating += new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
                            isDirty = true;
                            btnSave.Enabled = true;
                        }
                    }
                    else
                    {
                        // With only the placeholder there is no row above to check. The new entry
                        // is opened without marking the form dirty.
                        dgvReasonMaster.Rows[e.RowIndex].Cells[1].Value = string.Empty;
                        dgvReasonMaster.CellValidating -= new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
                        BindReasonsData(dtReasons);
                        dgvReasonMaster.CellValidating += new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
                    }
                }
            }
            catch
            {              
                throw;
            }
        }

        /// <summary>
        /// Rebinds the grid after appending one empty row to the table, then writes "(Add New)"
        /// into that row's Reason cell and makes the row read-only. That row is the placeholder the
        /// rest of the form works around. The text reaches the table row, which is how Sort finds
        /// it again.
        /// </summary>
        private void BindReasonsData(DataTable dtReasons)
        {
            try
            {

                dgvReasonMaster.DataSource = null;
                dtReasons.Rows.Add();
                dgvReasonMaster.DataSource = dtReasons;


                dgvReasonMaster.Rows[dgvReasonMaster.RowCount - 1].Cells[1].Value = "(Add New)";
                dgvReasonMaster.Rows[dgvReasonMaster.RowCount - 1].ReadOnly = true;

                // Column 0 holds the ReasonID and is hidden; column 1, the reason text, fills the
                // remaining width.
                dgvReasonMaster.Columns[0].Visible = false;
                dgvReasonMaster.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                dgvReasonMaster.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Sunken;
            }
            catch
            {                
                throw;
            }
        }

        private void dgvReasonMaster_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Any edit that starts, even one cancelled later by validation, marks the list dirty
            // and enables Save.
            isDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Removes the placeholder, applies the opposite of the last sort direction to the clicked
        /// column, and returns a sorted copy. The caller rebinds that copy, which adds a new
        /// placeholder at the end so it stays last. Example: the first click sorts by "Reason DESC"
        /// and leaves gridSortOrder as Descending; the next click sorts ASC.
        /// </summary>
        private DataTable Sort(int columnIndex)
        {
            string sortFilter = "";
            try
            {
                // One placeholder is expected; Select finds it by its text and the first match is
                // removed.
                DataRow[] drDefault = dtReasons.Select("Reason = '(Add New)'");
                dtReasons.Rows.Remove(drDefault[0]);
                sortFilter = gridSortOrder == SortOrder.Ascending ? dgvReasonMaster.Columns[columnIndex].Name + " DESC" : dgvReasonMaster.Columns[columnIndex].Name + " ASC";
                gridSortOrder = gridSortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                dtReasons.DefaultView.Sort = sortFilter;

            }
            catch
            {
                throw;
            }

            // ToTable builds a new table in the view's sorted order, so the grid is rebound to a
            // fresh DataTable rather than to the view.
            return dtReasons.DefaultView.ToTable();
        }

        private void dgvReasonMaster_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var datagridview = sender as DataGridView;
            try
            {
                
                dtReasons = Sort(e.ColumnIndex);

                dgvReasonMaster.CellValidating -= new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);
                BindReasonsData(dtReasons);

                dgvReasonMaster.CellValidating += new DataGridViewCellValidatingEventHandler(dgvReasonMaster_CellValidating);

                // gridSortOrder now holds the direction just applied, so the glyph matches the
                // sort.
                datagridview.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection =
                          gridSortOrder == SortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.FINALUSER.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }

        }

        /// <summary>
        /// Rejects a reason that already exists in Reason Master
        /// </summary>
        private void dgvReasonMaster_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {

                int rowIndex = e.RowIndex;
                int iReasonID = 0, iDuplicate = 0;
                if (dgvReasonMaster.Rows[e.RowIndex].IsNewRow) { return; }
                string strReasonDesc = e.FormattedValue.ToString();

                // For a saved row, a duplicate is any row with a different ReasonID and the same
                // text. Excluding the row's own ID lets an unchanged reason pass.
                if (!dgvReasonMaster.Rows[e.RowIndex].Cells["ReasonID"].Value.Equals(DBNull.Value))
                {
                    iReasonID = Convert.ToInt32(dgvReasonMaster.Rows[e.RowIndex].Cells["ReasonID"].Value);
                    // Single quotes are doubled so the typed text fits inside the quoted literal
                    // of the filter expression.
                    iDuplicate = dtReasons.Select("ReasonID <> '" + iReasonID + "' AND Reason = '" + strReasonDesc.Replace("'", "''") + "'").Length;
                }
                else
                {
                    // A blank entry is not checked here; btnSave_Click rejects blank reasons
                    // instead.
                    if (!string.IsNullOrEmpty(strReasonDesc))
                        iDuplicate = dtReasons.Select("(ReasonID is NOT NULL OR ReasonID = '') AND Reason = '" + strReasonDesc.Replace("'", "''") + "'").Length;
                }

                // Cancelling keeps the cell in edit mode, and clearing its value stops the
                // duplicate text from being committed.
                if (iDuplicate > 0)
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Reason already exists!"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    dgvReasonMaster.Rows[rowIndex].Cells["Reason"].Value = string.Empty;
                    e.Cancel = true;
                }

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.FINALUSER.ToString(), Error.LOG_TYPE.SECURITY.ToString());
            }
        }

        private void dgvReasonMaster_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Each rebind regenerates the columns with the default sort mode, so programmatic
            // sorting is set again after every binding.
            DataGridView grid = (DataGridView)sender;
            foreach (DataGridViewColumn c in grid.Columns)
                c.SortMode = DataGridViewColumnSortMode.Programmatic;
        }

        private void chkPriviousReason_CheckedChanged(object sender, EventArgs e)
        {
            // Reason display settings are written only by Apply, so any change here enables it.
            isDirty = true;
            btnApply.Enabled = true;
        }

        private void chkSaveCustomReasons_CheckedChanged(object sender, EventArgs e)
        {
            isDirty = true;
            btnApply.Enabled = true;
        }

        private void tabAuditConfig_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// During Selecting, SelectedTab is already the tab being entered (e.TabPage), so DirtyCheck
        /// reloads the other one, the tab being left.
        /// </summary>
        private void tabAuditConfig_Selecting(object sender, TabControlCancelEventArgs e)
        {
            TabPage current = (sender as TabControl).SelectedTab;
            // Answering No in the discard prompt keeps the current tab selected.
            if (!DirtyCheck(current.Text))
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Returns false only when there are unsaved changes and the user declines to discard them.
        /// On Yes it reloads the tab opposite to the name passed: the audit-config tab name reloads
        /// the reasons, the reason-master tab name reloads the audit config, and an empty name
        /// reloads nothing.
        /// </summary>
        private bool DirtyCheck(string currentTab = "")
        {
            bool returnval = true;
            if (isDirty)
            {
                DialogResult result = MessageBox.Show(Localize.GetLocalText(0, "Discard unsaved changes?"), MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.No)
                {
                    returnval = false;
                }
                else
                {
                    returnval = true;
                    if (currentTab.Equals(tabPageAuditConfig.Text))
                    {
                        FillReasonMaster();
                    }
                    else if (currentTab.Equals(tabPageReasonMaster.Text))
                    {
                        LoadAuditConfig();
                    }
                    // Cleared after the reload, because reloading the audit config sets the
                    // checkboxes, and their handlers mark the form dirty again.
                    isDirty = false;
                }
            }
            return returnval;
        }

        private void dgvConfigAuditTrail_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Any click on cell content, such as a checkbox, counts as a change. The object flags
            // are only written by Apply.
            isDirty = true;
            btnApply.Enabled = true;
        }

        private void chkAllowLatestReasonAtTop_CheckedChanged(object sender, EventArgs e)
        {
            // Like the other reason settings, this one is saved only when Apply is clicked.
            isDirty = true;
            btnApply.Enabled = true;
        }

        
    }
}
