/*
 * Backs the State Master and Action Master tabs of the transitions form and sets the form's
 * localized captions. Selecting a grid row copies it into the edit controls, and the save methods
 * write added or edited states and action codes to the database with SQL they build themselves.
 * Before a rename, the usage checks look in the object's record table and in StateTransitions, and
 * if transitions use the old name the user must confirm before they are renamed too. After a state
 * save, SaveSortOrder writes the current order of dtStates to SortOrder and then the grid is
 * refilled. Text values have single quotes doubled before going into SQL literals, and errors are
 * logged with LWErrorHandler instead of being thrown.
 */
namespace LWPlatform
{
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.Data;
    using System.Windows.Forms;
    using LWStateManagement;

    public partial class ConfigureTransitions : Form
    {

        #region Control Events

        /// <summary>
        /// Copies the first selected state row into the edit controls, and changes nothing when no
        /// row is selected. MakeRowShift calls it after swapping two rows. An exception, such as a
        /// null cell value, is logged and can leave the controls partly filled.
        /// </summary>
        private void DisplayStateMasterDetails()
        {
            try
            {
                if (this.dgvStateMaster.SelectedRows.Count > 0)
                {
                    this.cmbStateType.SelectedItem = this.dgvStateMaster.SelectedRows[0].Cells["StateType"].Value.ToString();
                    this.txtState.Text = this.dgvStateMaster.SelectedRows[0].Cells["StateName"].Value.ToString();
                    this.txtStateDescription.Text = this.dgvStateMaster.SelectedRows[0].Cells["StateDescr"].Value.ToString();
                    this.chkActive.Enabled = true;
                    // Active is stored as -1 for true, the encoding SaveState writes. Only the
                    // exact text "-1" checks the box, and "0" or any other text leaves it
                    // unchecked.
                    this.chkActive.Checked = (this.dgvStateMaster.SelectedRows[0].Cells["Active"].Value.ToString().CompareTo("-1") == 0);

                    // For the SAMPLE object type in any letter case, an active state used as a
                    // start or end state in StateTransitions gets a locked check box, so it cannot
                    // be deactivated here. The check returns true on a failed query, so an error
                    // also locks it.
                    if (string.Equals(this.cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty, "SAMPLE", StringComparison.OrdinalIgnoreCase))
                    {
                        // Both arguments are quote-doubled here because
                        // CheckUsageOfStatesInTransitions puts them straight into its SQL.
                        if (this.CheckUsageOfStatesInTransitions(this.txtState.Text.Replace("'", "''"), (this.cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).Replace("'", "''")) && this.chkActive.Checked)
                        {
                            this.chkActive.Enabled = false;
                        }
                    }

                    // SSTATUS
                    cmbSstatus.SelectedItem = this.dgvStateMaster.SelectedRows[0].Cells["SSTATUS"].Value.ToString();

                    cmbPsstatus.SelectedItem = this.dgvStateMaster.SelectedRows[0].Cells["PSSTATUS"].Value.ToString();

                    // COLOR
                    int iColor = 0;
                    // ColorNumber holds the signed ARGB integer that SaveState writes from
                    // btnColor.BackColor.ToArgb(). For example, -65536 is 0xFFFF0000, which is
                    // opaque red. An empty or non-numeric value falls back to Transparent.
                    string sColorNumber = this.dgvStateMaster.SelectedRows[0].Cells["ColorNumber"].Value.ToString();
                    if (!string.IsNullOrEmpty(sColorNumber) && int.TryParse(sColorNumber, out iColor))
                    {
                        this.btnColor.BackColor = System.Drawing.Color.FromArgb(iColor);
                    }
                    else
                    {
                        // default to transparent
                        this.btnColor.BackColor = System.Drawing.Color.Transparent;
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }   
        }

        /// <summary>
        /// Reads the selected action code again from ACTIONCODES by object type and code, instead
        /// of using the grid cells, and shows its code, label and type. If the query returns no
        /// rows, Rows[0] throws, the error is logged and SetActionControlsAsPerActionType is
        /// skipped.
        /// </summary>
        private void DisplayActionMasterDetails()
        {
            string strObjectType = "";
            string strActionCode = "";
            string strQry;
            System.Data.DataSet dstActionCodeDetails = new DataSet();

            try
            {
                if (this.dgvActionMaster.SelectedRows.Count > 0)
                {
                    strObjectType = dgvActionMaster.SelectedRows[0].Cells["ObjectType"].Value.ToString().Replace("'", "''");
                    strActionCode = dgvActionMaster.SelectedRows[0].Cells["ActionCode"].Value.ToString().Replace("'", "''");

                    strQry = "SELECT * FROM ACTIONCODES WHERE OBJECTTYPE = '" + strObjectType + "' AND ACTIONCODE = '" + strActionCode + "'";
                    // The DataSet is disposed once the three fields have been read into the
                    // controls.
                    using (dstActionCodeDetails = db.ExecuteDataSet(CommandType.Text, strQry))
                    {
                        this.txtActionCodeM.Text = dstActionCodeDetails.Tables[0].Rows[0]["ActionCode"].ToString().Trim();
                        this.txtActionLabelM.Text = dstActionCodeDetails.Tables[0].Rows[0]["ActionLabel"].ToString().Trim();
                        this.lblActionTypeM.Text = dstActionCodeDetails.Tables[0].Rows[0]["ActionType"].ToString().Trim();
                    }
                }
                // Runs even when no row is selected, so the action controls follow whatever type
                // text lblActionTypeM currently shows.
                this.SetActionControlsAsPerActionType();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        /// <summary>
        /// To save newly added State or updated state as per the selected mode 
        /// </summary>
        /// <returns>true if State is saved</returns>

        private bool SaveState()
        {
            // SaveState works in add or edit mode depending on StateMode and returns true only
            // when a write was reported as done. In that case it also saves the sort order,
            // switches the controls to edit mode and refills the grid.
            string strLWObject = "";
            string strStateName = "";
            string strStateType = "";
            string strQry = "";
            string strStateMasterObject = "";
            string strStateActive;
            string strStateDescr = "";
            string strOrigStateName = "";
            bool blnSaved = false;

            string strSstatus = "";
            string strPsstatus = "";


            // The object type is upper-cased before quoting, so a state is always stored under the
            // upper-case object name, whatever the letter case of the combo value.
            strLWObject = (cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper().Replace("'", "''");
            strStateName = txtState.Text.Trim().Replace("'", "''");
            strStateType = cmbStateType.Text.Replace("'", "''");
            strStateDescr = this.txtStateDescription.Text.Trim().Replace("'", "''");

            // The status combos show text, and StatusHelper turns each into the key that is
            // written to SSTATUS and PSSTATUS.
            strSstatus = StatusHelper.GetSstatusKey(cmbSstatus.Text);
            strPsstatus = StatusHelper.GetPsstatusKey(cmbPsstatus.Text);
            // The colour is saved as a signed ARGB integer. For example, Transparent (A=0,
            // R=G=B=255) becomes 0x00FFFFFF, which is 16777215.
            int iColor = this.btnColor.BackColor.ToArgb();


            // objCommonDataAccess is a form field that is replaced with a new instance on every
            // save.
            objCommonDataAccess = new CommonDataAccessClass();
            try
            {

                // -1 for checked and 0 otherwise, the values DisplayStateMasterDetails reads back.
                if (chkActive.Checked == true)
                {
                    strStateActive = "-1";
                }
                else
                {
                    strStateActive = "0";
                }

                // StateMode holds the mode as text, so it is compared with the enum member's name.
                if (this.StateMode == STATEMASTERMODE.ADD.ToString())
                {
                    // In add mode the duplicate check runs before any SQL is built. A name that
                    // already exists under the same object stops the save and puts focus back in
                    // the name box.
                    if (objCommonDataAccess.IsStateAssociatedWithObject(strStateName, strLWObject) == false)
                    {


                        // The two insert statements differ only in the colour column. On Oracle it
                        // is the quoted upper-case identifier "COLOR", elsewhere it is plain
                        // Color. Active and the colour are numeric and go in without quotes.
                        if (isOracle)
                        {
                            strQry = "Insert Into StateMaster (StateName, StateType, StateDescr, ObjectType, Active, \"COLOR\", " +
                                                        "SSTATUS, PSSTATUS) " +
                                                        "Values ('" + strStateName + "','" + strStateType + "','" + strStateDescr + "','" + strLWObject + "', " + strStateActive + ", " + iColor.ToString() + ", '" +
                                                        strSstatus + "', '" + strPsstatus + "')";
                        }
                        else
                        {
                            strQry = "Insert Into StateMaster (StateName, StateType, StateDescr, ObjectType, Active, Color, " +
                                                        "SSTATUS, PSSTATUS) " +
                                                        "Values ('" + strStateName + "','" + strStateType + "','" + strStateDescr + "','" + strLWObject + "', " + strStateActive + ", " + iColor.ToString() + ", '" +
                                                        strSstatus + "', '" + strPsstatus + "')";
                        }

                        // Success means at least one affected row. With zero rows the user sees an
                        // error and false is returned.
                        if (db.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "New State added."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                            blnSaved = true;
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Error occurred while adding new state"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "State already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        this.txtState.Focus();
                    }
                }
                else
                {
                    // Edit mode needs a selected row, and without one nothing is written and false
                    // is returned. The WHERE clause uses the row's original object type and name,
                    // so the same update can move the state to another object and rename it.
                    if (dgvStateMaster.SelectedRows.Count > 0)
                    {
                        strStateMasterObject = this.dgvStateMaster.SelectedRows[0].Cells["ObjectType"].Value.ToString().Replace("'", "''");
                        strOrigStateName = this.dgvStateMaster.SelectedRows[0].Cells["StateName"].Value.ToString().Replace("'", "''");

                        if (isOracle)
                        {
                            strQry = "Update StateMaster Set ObjectType = '" + strLWObject + "', StateName = '" + strStateName + "', StateType = '" + strStateType + "' , StateDescr = '" + strStateDescr + "' , Active = " + strStateActive + ", \"COLOR\" = " + iColor.ToString() + ", " +
                                                    "SSTATUS = '" + strSstatus + "', PSSTATUS = '" + strPsstatus + "' " +
                                                    "WHERE ObjectType = '" + strStateMasterObject + "' AND StateName = '" + strOrigStateName + "'";
                        }
                        else
                        {
                            strQry = "Update StateMaster Set ObjectType = '" + strLWObject + "', StateName = '" + strStateName + "', StateType = '" + strStateType + "' , " +
                                                    "StateDescr = '" + strStateDescr + "' , Active = " + strStateActive + ", Color = " + iColor.ToString() + ", " +
                                                    "SSTATUS = '" + strSstatus + "', PSSTATUS = '" + strPsstatus + "' " +
                                                    "WHERE ObjectType = '" + strStateMasterObject + "' AND StateName = '" + strOrigStateName + "'";
                        }

                        // A rename has three conditions: the new name must be free under the new
                        // object, no record of the object may currently be in the old state, and
                        // the user must confirm when transitions use the old name. Declining the
                        // prompt writes nothing and returns false.
                        if (strOrigStateName != strStateName)
                        {
                            if (objCommonDataAccess.IsStateAssociatedWithObject(strStateName, strLWObject) == false)
                            {
                                // CheckUsageOfState returns true when it fails, so a lookup error
                                // blocks the rename just as a state in use does.
                                if (CheckUsageOfState(strOrigStateName, strStateMasterObject) == false)
                                {
                                    if (this.CheckUsageOfStatesInTransitions(strOrigStateName, strStateMasterObject))
                                    {
                                        if (MessageBox.Show(Localize.GetLocalText(0, "There are few transitions in StateTransitions table having start state or end state as ") + strOrigStateName + ". \n" + Localize.GetLocalText(0, "All those transitions will also be updated.") + Localize.GetLocalText(0, "Do you want to continue?"), MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                        {
                                            // The master row is updated first, then the
                                            // transitions are renamed. UpdateStateTransitions gets
                                            // only the old and new names, already quote-doubled.
                                            // The current object name goes into
                                            // CommanPropertyClass.ObjectName just before it, and a
                                            // new CommonDataAccessClass is created.
                                            db.ExecuteNonQuery(CommandType.Text, strQry);

                                            CommanPropertyClass.ObjectName = (cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                                            objCommonDataAccess = new CommonDataAccessClass();
                                            objCommonDataAccess.UpdateStateTransitions(strOrigStateName, strStateName);

                                            MessageBox.Show(Localize.GetLocalText(0, "State updated."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                            blnSaved = true;
                                        }
                                    }
                                    else
                                    {
                                        // No transition uses the old name, so only the StateMaster
                                        // row is updated.
                                        db.ExecuteNonQuery(CommandType.Text, strQry);
                                        MessageBox.Show(Localize.GetLocalText(0, "State updated."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                        blnSaved = true;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Few LWObjects are currently in this state, so you cannot modify this state now"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "State already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                this.txtState.Focus();
                            }
                        }
                        else
                        {
                            // When the name is unchanged, the duplicate and usage checks are
                            // skipped, and success again depends on the affected row count.
                            if (db.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "State updated"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                blnSaved = true;
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error occurred while updating selected state"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                }
                // SaveSortOrder runs before FillStatesMasterGrid, while dtStates still holds the
                // row order the user arranged, for example with MakeRowShift.
                if (blnSaved)
                {
                    this.SaveSortOrder();
                    this.SetStateMasterControls(STATEMASTERMODE.EDIT.ToString());
                    this.FillStatesMasterGrid();
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }
            return blnSaved;
        }

        /// <summary>
        /// Writes the position of each dtStates row into StateMaster.SortOrder, numbered from 1, in
        /// one transaction. For example, rows A, B, C get 1, 2, 3, and after MakeRowShift(0, 1) B
        /// gets 1 and A gets 2. A failure inside the loop is logged and rolled back, so either all
        /// of the orders change or none do. A failure to open the connection goes to the caller.
        /// </summary>
        private void SaveSortOrder()
        {
            using (var db_connection = db.CreateConnection())
            {
                db_connection.Open();
                // Each update is given the transaction t, so all of them commit or roll back
                // together.
                using (var t = db_connection.BeginTransaction())
                {
                    try
                    {
                        int i = 0;
                        string strQry = string.Empty;
                        foreach (DataRow row in dtStates.Rows)
                        {
                            // ++i increments before use, so the first row gets SortOrder 1. The
                            // rows are matched by their object type and name, with quotes doubled.
                            strQry = "UPDATE StateMaster SET SortOrder = " + (++i).ToString() + " WHERE ObjectType = '" + row["ObjectType"]?.ToString().Replace("'", "''") + "' AND StateName = '" + row["StateName"]?.ToString().Replace("'", "''") + "'";
                            db.ExecuteNonQuery(t, CommandType.Text, strQry);
                        }
                        t.Commit();
                    }
                    catch (Exception ex)
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                        t.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// To save newly as per the selected mode 
        /// </summary>
        /// <returns>true if Action Code is saved</returns>

        private bool SaveActionCode()
        {
            // SaveActionCode adds or edits an action code depending on ActionMode and returns true
            // only when a write was reported as done. On success it switches the controls to edit
            // mode but does not refill the grid.
            string strLWObject = "";
            string strQry = "";

            string strActionCode = "";
            string strActionLabel = "";
            string strActionType = "";
            string strActionMasterObject = "";
            string strOrigActionCode = "";
            bool blnSaved = false;
            int intRowOrder;

            // As with states, the object type is upper-cased and quote-doubled. The action type
            // comes from the label and is never edited by the user here.
            strLWObject = (cmbActionMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper().Replace("'", "''");
            strActionCode = txtActionCodeM.Text.Trim().Replace("'", "''");
            strActionLabel = this.txtActionLabelM.Text.Trim().Replace("'", "''");
            strActionType = this.lblActionTypeM.Text.Replace("'", "''");

            objCommonDataAccess = new CommonDataAccessClass();

            try
            {
                // In add mode the insert is built first. It runs only if both the code and the
                // label are unused for this object.
                if (this.ActionMode == ACTIONMASTERMODE.ADD.ToString())
                {
                    // The new code goes after the highest ACTIONCODEORDER currently in the grid's
                    // table.
                    intRowOrder = GetMaxActionCodeRowOrder();
                    strQry = "INSERT INTO ACTIONCODES (ACTIONCODE, ACTIONLABEL, OBJECTTYPE, ACTIONTYPE,ACTIONCODEORDER) VALUES ('" + strActionCode + "','" + strActionLabel + "','" + strLWObject + "','" + strActionType + "'," + intRowOrder.ToString() + ")";
                    if (objCommonDataAccess.IsActionCodeAssociatedWithObject(strActionCode, strLWObject) == false)
                    {
                        // The label check also gets the new code as its third argument.
                        if (objCommonDataAccess.IsActionLabelAssociatedWithObject(strActionLabel, strLWObject, strActionCode) == false)
                        {
                            if (db.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "New Action Code added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                blnSaved = true;
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error occurred while adding new Action code"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Action Label already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                            this.txtActionLabelM.Focus();
                        }
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Action Code already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        this.txtActionCodeM.Focus();
                    }
                }
                else
                {
                    // Edit mode needs a selected row. The WHERE clause uses the row's original
                    // object type and code, and ACTIONTYPE is never changed by this update.
                    if (this.dgvActionMaster.SelectedRows.Count > 0)
                    {
                        strActionMasterObject = this.dgvActionMaster.SelectedRows[0].Cells["ObjectType"].Value.ToString().Replace("'", "''");
                        strOrigActionCode = this.dgvActionMaster.SelectedRows[0].Cells["ActionCode"].Value.ToString().Replace("'", "''");

                        strQry = "UPDATE ACTIONCODES SET OBJECTTYPE = '" + strLWObject + "', ACTIONCODE = '" + strActionCode + "', ACTIONLABEL = '" + strActionLabel + "' WHERE OBJECTTYPE = '" + strActionMasterObject + "' AND ACTIONCODE = '" + strOrigActionCode + "'";
                        // Action type is compared without regard to case. CUSTOM codes go through
                        // the rename checks, and STANDARD codes run the same update after only the
                        // label check. Any other type text saves nothing and returns false.
                        if (strActionType.ToUpperInvariant() == "CUSTOM")
                        {
                            if (strOrigActionCode != strActionCode)
                            {
                                // For a renamed code, the duplicate and label checks use the
                                // object type from the selected row, not the combo value.
                                if (objCommonDataAccess.IsActionCodeAssociatedWithObject(strActionCode, strActionMasterObject) == false)
                                {
                                    if (objCommonDataAccess.IsActionLabelAssociatedWithObject(strActionLabel, strActionMasterObject, strOrigActionCode) == false)
                                    {
                                        if (this.CheckUsageOfActionCodesInTransitions(strOrigActionCode, strActionMasterObject))
                                        {
                                            if (MessageBox.Show(Localize.GetLocalText(0, "There are few transitions in StateTransitions table having Action code as ") + strOrigActionCode + ". \n" + Localize.GetLocalText(0, "All those transitions will also be updated.") + Localize.GetLocalText(0, "Do you want to continue?"), MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                            {
                                                // The ACTIONCODES row is updated first. Then the
                                                // object name is placed in
                                                // CommanPropertyClass.ObjectName, and the old code
                                                // is replaced with the new one in the transitions
                                                // through a new CommonDataAccessClass.
                                                db.ExecuteNonQuery(CommandType.Text, strQry);

                                                CommanPropertyClass.ObjectName = (cmbActionMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                                                objCommonDataAccess = new CommonDataAccessClass();
                                                objCommonDataAccess.UpdateStateTransitionsAsPerActionCode(strOrigActionCode, strActionCode);

                                                MessageBox.Show(Localize.GetLocalText(0, "Action Code updated."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                                blnSaved = true;
                                            }
                                        }
                                        else
                                        {
                                            // No transition uses the old code, so only the
                                            // ACTIONCODES row is updated.
                                            db.ExecuteNonQuery(CommandType.Text, strQry);
                                            MessageBox.Show(Localize.GetLocalText(0, "Action Code updated."), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                            blnSaved = true;
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show(Localize.GetLocalText(0, "Action Label already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                        this.txtActionLabelM.Focus();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Action Code already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                    this.txtActionCodeM.Focus();
                                }
                            }
                            else
                            {
                                // When the code is unchanged, only the label must be free,
                                // excluding the code being edited.
                                if (objCommonDataAccess.IsActionLabelAssociatedWithObject(strActionLabel, strActionMasterObject, strOrigActionCode) == false)
                                {
                                    if (db.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                                    {
                                        MessageBox.Show(Localize.GetLocalText(0, "Action Code updated"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                        blnSaved = true;
                                    }
                                    else
                                    {
                                        MessageBox.Show(Localize.GetLocalText(0, "Error occurred while updating selected Action code"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    }

                                }
                                else
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Action Label already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                }
                            }
                        }
                        else if (strActionType.ToUpperInvariant() == "STANDARD")
                        {
                            // STANDARD codes skip the code duplicate check and the transitions
                            // prompt. The label must still be free.
                            if (objCommonDataAccess.IsActionLabelAssociatedWithObject(strActionLabel, strActionMasterObject, strOrigActionCode) == false)
                            {
                                if (db.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Action Code updated"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                    blnSaved = true;
                                }
                                else
                                {
                                    MessageBox.Show(Localize.GetLocalText(0, "Error occurred while updating selected Action code"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }

                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Action Label already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                }

                if (blnSaved)
                {
                    this.SetActionCodeMasterControls(ACTIONMASTERMODE.EDIT.ToString());
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }


            return blnSaved;
        }

        /// <summary>
        /// Returns one more than the largest ACTIONCODEORDER in the grid's DataTable, or 0 when the
        /// table is null or empty. For example, orders 0, 3 and 7 give 8.
        /// </summary>
        private int GetMaxActionCodeRowOrder()
        {
            int startValue = 0;

            // The cast is outside the try, so a data source that is not a DataTable throws to the
            // caller, whose catch logs it.
            DataTable dt = (DataTable)this.dgvActionMaster.DataSource;
            try
            {
                if (dt != null && dt.Rows.Count != 0)
                {
                    // If MAX is DBNull or does not fit in Int16, Convert throws, the catch ignores
                    // it, and 0 is returned.
                    startValue = Convert.ToInt16(dt.Compute("MAX(ACTIONCODEORDER)", string.Empty)) + 1;
                }
            }
            catch
            {
                //..ignore
            }
            return startValue;
        }

        /// <summary>
        /// To check weather State is used by any LWObject or not
        /// </summary>
        /// 

        private bool CheckUsageOfState(string strStateName, string strLWObject)
        {
            // Looks up the object's record table in LWObjects, then checks whether any record has
            // CURRENT_STATE equal to the given name. Any error returns true, which callers treat
            // as "in use".
            string strTableName = "";
            string strQry = "";
            string strCurrentStateName = "";

            try
            {
                // If the lookup fails this is an empty string. The query below is then malformed
                // and fails, so the result is true.
                strTableName = GetTableNameForLWObject(strLWObject);

                // Only the state name is matched, because the table is chosen for the object.
                strQry = "SELECT CURRENT_STATE FROM " + strTableName + " Where  CURRENT_STATE = '" + strStateName + "'";
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows. An empty string also counts as not in use.
                strCurrentStateName = (string)db.ExecuteScalar(CommandType.Text, strQry);

                if (strCurrentStateName != "" && strCurrentStateName != null)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return true;
            }
        }

        /// <summary>
        /// To check whether the state used in transitions or not?
        /// </summary>
        /// <param name="strStateName">string: State name to be checked</param>
        /// <param name="strLWObject">string: LWObject name</param>
        /// <returns>bool: true if state is used else false</returns>
        private bool CheckUsageOfStatesInTransitions(string strStateName, string strLWObject)
        {
            // Looks for the state as a start state and then as an end state of this object's
            // transitions. A match in either query returns true, and any error also returns true.
            string strQry = "";
            string strStartState = "";
            string strEndState = "";

            try
            {
                strQry = "SELECT StartState FROM StateTransitions Where  StartState = '" + strStateName + "' AND ObjectType = '" + strLWObject + "'";
                strStartState = (string)db.ExecuteScalar(CommandType.Text, strQry);
                // A null result means no row matched, and it is turned into an empty string so one
                // test covers both queries.
                strStartState = strStartState == null ? "" : strStartState;

                strQry = "SELECT EndState FROM StateTransitions Where EndState = '" + strStateName + "' AND ObjectType = '" + strLWObject + "'";
                strEndState = (string)db.ExecuteScalar(CommandType.Text, strQry);
                strEndState = strEndState == null ? "" : strEndState;

                if (strStartState == "" && strEndState == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return true;
            }
        }

        /// <summary>
        /// To check whether the action code is used in transitions or not?
        /// </summary>
        /// <param name="strActionCode">string: Action code to be checked</param>
        /// <param name="strLWObject">string: LWObject name</param>
        /// <returns>bool: true if action code is used else false</returns>

        private bool CheckUsageOfActionCodesInTransitions(string strActionCode, string strLWObject)
        {
            // Returns true when any transition of the object uses this action code, and also when
            // the query fails.
            string strQry = "";
            string strActionCodeInTrans = "";

            try
            {
                strQry = "SELECT ActionCode FROM StateTransitions Where  ActionCode = '" + strActionCode + "' AND ObjectType = '" + strLWObject + "'";
                strActionCodeInTrans = (string)db.ExecuteScalar(CommandType.Text, strQry);
                strActionCodeInTrans = strActionCodeInTrans == null ? "" : strActionCodeInTrans;

                if (strActionCodeInTrans == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return true;
            }
        }

        /// <summary>
        /// Returns the object's table name from LWObjects. It returns null when no row matches and
        /// an empty string when the query fails.
        /// </summary>
        private string GetTableNameForLWObject(string strLWObject)
        {
            string strQry = "";

            try
            {
                strQry = "Select ObjectTableName from LWObjects Where  Object_Name = '" + strLWObject + "'";
                return (string)db.ExecuteScalar(CommandType.Text, strQry);

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return "";
            }
        }

        #endregion

        #region Localize GUI Text

        /// <summary>
        /// To Refresh the whole GUI to the localized languages
        /// </summary>
        
        private void RefreshGUI()
        {
            // Sets the form, tab, label and button captions through Localize.GetLocalText.
            // Captions without a numeric text id use 0 with the English default. Buttons repeated
            // on both tabs, such as Add, Save, Cancel and Close, use the same id and default text
            // in both places.
            try
            {
                this.Text = MSG_TITLE;
                this.tpStateTransitions.Text = Localize.GetLocalText(0, "State Transitions");
                this.lbSTlObject.Text = Localize.GetLocalText(0, "Object");
                this.grpStateTransitions.Text = Localize.GetLocalText(0, "State Transitions");
                this.lblSTStartState.Text = Localize.GetLocalText(0, "Start State");
                this.lblEndState.Text = Localize.GetLocalText(0, "End State");
                this.lblTransitionType.Text = Localize.GetLocalText(0, "Transition Mode");
                this.lblManualeSign.Text = Localize.GetLocalText(0, "Manual ESignature Dialog");
                this.lblPrivilege.Text = Localize.GetLocalText(0, "Privilege");
                this.lblNotificationType.Text = Localize.GetLocalText(0, "Notify Type");
                this.lblAutoRule.Text = Localize.GetLocalText(0, "Auto Rules");
                this.lblPriority.Text = Localize.GetLocalText(0, "Auto Priority");
                this.lbNotificationTarget.Text = Localize.GetLocalText(0, "Notify Target");
                this.lblActionCode.Text = Localize.GetLocalText(0, "Action Code");
                this.btnAdd.Text = Localize.GetLocalText(5708, "Add");
                this.btnSave.Text = Localize.GetLocalText(194, "Save");
                this.btnDeleteStateTransitions.Text = Localize.GetLocalText(555, "Delete");
                this.btnCancel.Text = Localize.GetLocalText(2, "Cancel");
                this.btnValidate.Text = Localize.GetLocalText(3529, "Validate All");
                this.btnClose.Text = Localize.GetLocalText(346, "Close");
                this.tpStateMaster.Text = Localize.GetLocalText(0, "State Master");
                this.lblSMObject.Text = Localize.GetLocalText(0, "Object");
                this.grpStateMaster.Text = Localize.GetLocalText(0, "State Master");
                this.lblState.Text = Localize.GetLocalText(0, "State");
                this.lblStateType.Text = Localize.GetLocalText(0, "State Type");
                this.lblStateDesc.Text = Localize.GetLocalText(0, "State Description");
                this.btnAddState.Text = Localize.GetLocalText(5708, "Add");
                this.btnSaveState.Text = Localize.GetLocalText(194, "Save");
                this.btnCancelState.Text = Localize.GetLocalText(2, "Cancel");
                this.btnShowGUI.Text = Localize.GetLocalText(0, "Graphical WFA");
                this.btnStateMasterClose.Text = Localize.GetLocalText(346, "Close");

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.ERROR.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        #endregion
    }
}
