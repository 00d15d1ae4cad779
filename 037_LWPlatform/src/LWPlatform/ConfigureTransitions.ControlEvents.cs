/*
 * Event handlers for a WinForms form with three linked editors: one for state transitions, one for
 * the state master list, and one for the action-code master list. Most handlers read the editing
 * controls into the shared static CommanPropertyClass fields, then call CommonDataAccessClass and
 * refill the matching grid. The three object combo boxes copy their selection to one another, so
 * choosing an object on any tab reloads the other two. Validation walks the rows bound to
 * dgvStateTransitions and stops at the first rule that fails. Import and export move transitions
 * to and from XML files picked by the user.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using LWStateManagement;

namespace LWPlatform
{
    public partial class ConfigureTransitions : Form
    {
        /// <summary>
        /// Checks every row bound to dgvStateTransitions, in order, and stops at the first failing
        /// rule with a message. The loop counter is declared outside the loop so it can be read
        /// afterwards: only a run with no break leaves index equal to the row count, and only that
        /// run shows the success message. The rules depend on whether the selected object is SAMPLE
        /// and whether a row's TransMode is "A".
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            string transMode = "";
            string startState = "";
            string endState = "";

            DataTable dt = new DataTable();
            int index = 0;

            // Fills the shared properties from the editing controls before validating. The object
            // name is upper-cased here so the SAMPLE test and later database checks all see the
            // same form.
            CommanPropertyClass.ObjectName = (cmbObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
            CommanPropertyClass.StartState = cmbStartState.Text.Trim();
            CommanPropertyClass.EndState = cmbEndState.Text.Trim();
            CommanPropertyClass.TransitionType = cmbTransitionMode.Text;
            CommanPropertyClass.ActionCode = cmbActionCode.Text;
            CommanPropertyClass.AutoRule = txtAutoRules.Text;
            CommanPropertyClass.Privilege = cmbPrivileges.Text;
            CommanPropertyClass.Priority = txtPriority.Text;
            CommanPropertyClass.Manual_eSign = cmbManualEsign.Text;
            CommanPropertyClass.NotifyType = cmbNotificationType.Text;
            CommanPropertyClass.NotifyTarget = txtNotificationTarget.Text;
            this.objCommonDataAccess = new CommonDataAccessClass();
            // The grid must be bound to a DataTable. The cast fails on any other data source, and
            // a null source fails on the row count below, because this handler has no try/catch.
            dt = (DataTable)dgvStateTransitions.DataSource;

            // An empty table returns at once, with no message at all, neither success nor failure.
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // The transient states for the object are loaded once, before the loop, and reused for
            // every automatic row. A null result simply skips the grouped automatic checks.
            var workflowWrapper = new CalroTecWrapper(new CalroTecArgs { ObjectTable = CommanPropertyClass.ObjectName });
            var transientStates = workflowWrapper.GetTransientStates();
            bool isSample = string.Equals(CommanPropertyClass.ObjectName, "SAMPLE", StringComparison.OrdinalIgnoreCase);

            for (index = 0; index < dt.Rows.Count; index++)
            {
                startState = dt.Rows[index]["StartState"].ToString();
                endState = dt.Rows[index]["EndState"].ToString();
                transMode = dt.Rows[index]["TransMode"].ToString();

                // For SAMPLE, a row whose start and end states are the same ends validation here
                // without any message of its own. Because index is then less than the row count,
                // the success message is not shown either.
                if (isSample && StartEndStatesAreSame(startState, endState))
                {
                    break;
                }

                // The duplicate-transition lookup runs only for the SAMPLE object. It is keyed on
                // the object name plus the row's start and end states.
                if (isSample &&
                    objCommonDataAccess.CheckDoublingTransitionExist(CommanPropertyClass.ObjectName, startState, endState))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "State transition already exists."), MSG_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    break;
                }

                // The start state must pass CheckConsistency except when the object is SAMPLE and
                // the start state equals ANY_STATE (case-insensitive). That wildcard start is
                // exempt only for SAMPLE.
                if (!isSample || !string.Equals(startState, ANY_STATE, StringComparison.OrdinalIgnoreCase))
                {
                    if (!objCommonDataAccess.CheckConsistency(startState))
                    {
                        MessageBox.Show(
                            Localize.GetLocalText(0, "There must be a consistency in states and state transitions.") +
                            " " + startState + Localize.GetLocalText(0, "State is not there in State Master table."),
                            MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        break;
                    }
                }

                // The end state is always checked, with no wildcard exemption, for every object.
                if (!objCommonDataAccess.CheckConsistency(endState))
                {
                    MessageBox.Show(
                        Localize.GetLocalText(0, "There must be a consistency in states and state transitions.") + " " +
                        endState + Localize.GetLocalText(0, "State is not there in State Master table."),
                        MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    break;
                }

                // "A" marks an automatic row. Any other TransMode value, including blank, falls to
                // the manual branches below.
                if (transMode == "A")
                {
                    // The group checks (default state, rules, default priority) run only when the
                    // start state is transient. They are re-run for each automatic row that shares
                    // that start state.
                    if (transientStates != null && transientStates.Contains(startState))
                    {
                        // Selects every automatic row with the same start state. Single quotes are
                        // doubled because DataTable.Select parses a filter expression: a start
                        // state O'Neil becomes 'O''Neil' inside the filter.
                        DataRow[] drrow = dt.Select("TransMode = 'A' AND StartState = '" + startState.Replace("'", "''") + "'");
                        // Clone copies only the schema, with no rows. ImportRow then copies each
                        // matching row in, giving the check methods a table that holds just this
                        // start state's automatic transitions.
                        DataTable filteredTransitions = dt.Clone();
                        Array.ForEach(drrow, row => filteredTransitions.ImportRow(row));

                        if (!objCommonDataAccess.CheckDefaultStateCount(filteredTransitions))
                        {
                            MessageBox.Show(
                                Localize.GetLocalText(0, "There must be a default state for automatic transitions from") +
                                " " + startState + " " + Localize.GetLocalText(0,"State"),
                                MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            break;
                        }

                        if (!this.objCommonDataAccess.CheckRulesForAutoTrans(filteredTransitions))
                        {
                            MessageBox.Show(
                                Localize.GetLocalText(0, "There must be a rule for automatic transitions from") + " " +
                                startState + " "+ Localize.GetLocalText(0,"State"),
                                MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            break;
                        }

                        if (!this.objCommonDataAccess.CheckPriorityForDefaultAutoTrans(filteredTransitions))
                        {
                            MessageBox.Show(
                                Localize.GetLocalText(0, "Priority for default automatic transition from") + " " +
                                startState + " " + Localize.GetLocalText(0,"State  must be 0"),
                                MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            break;
                        }
                    }

                    // Automatic rows, transient or not, must leave the privilege and e-signature
                    // columns blank. Any non-empty text stops validation.
                    if (dt.Rows[index]["ManualPrivs"].ToString() != "")
                    {
                        MessageBox.Show(
                           Localize.GetLocalText(0, "Privilege for automatic transition from") + " " +
                                startState + " " + Localize.GetLocalText(0,"State must not be specified"),
                            MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        break;
                    }

                    if (dt.Rows[index]["ManualESignDialog"].ToString() != "")
                    {
                        MessageBox.Show(
                            Localize.GetLocalText(0, "ESignature for automatic transition from") + " " +
                            startState + " " + Localize.GetLocalText(0,"State must not be specified"),
                            MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        break;
                    }
                }
                else if (!isSample && dt.Rows[index]["ActionCode"].ToString() == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Manual transitions must have action code"), MSG_TITLE,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    break;
                }
                else
                {
                    // Manual rows must carry a priority of exactly "0". The comparison is on text,
                    // so a value like "00" or a blank also fails.
                    if (dt.Rows[index]["AutoPriority"].ToString() != "0")
                    {
                        MessageBox.Show(
                            Localize.GetLocalText(0, "Priority for manual transition from") + " " +
                            startState + " " + Localize.GetLocalText(0,"State must be 0"),
                            MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        break;
                    }
                }
            }

            if (index == dt.Rows.Count)
            {
                MessageBox.Show(Localize.GetLocalText(0, "State transitions validated"), MSG_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Reloads the end-state list whenever the start state changes. The query is keyed only on
        /// the object selected in cmbObject, not on the chosen start state. Failures are written to
        /// the error log with no message shown.
        /// </summary>
        private void cmbStartState_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataTable dt = new DataTable();
            CommonDataAccessClass da = new CommonDataAccessClass();

            try
            {
                dt = da.GetEndStates(cmbObject.SelectedValue?.ToString() ?? string.Empty);
                // The data source is set before ValueMember and DisplayMember, and both point at
                // the StateName column.
                cmbEndState.DataSource = dt;
                cmbEndState.ValueMember = "StateName";
                cmbEndState.DisplayMember = "StateName";
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        /// <summary>
        /// Opens the graphical transition editor modally for the chosen object. After it closes,
        /// the form switches to EDIT mode and reloads the grid, so any changes made in the dialog
        /// show up.
        /// </summary>
        private void btnShowGUI_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Unlike the other handlers, this one trims the object name but does not
                // upper-case it.
                CommanPropertyClass.ObjectName = (cmbObject.SelectedValue?.ToString() ?? string.Empty).Trim();
                GUIConfigureTransitions objGUIConfigureTransitions = new GUIConfigureTransitions();
                objGUIConfigureTransitions.ShowDialog();
                this.dgvStateTransitions.Enabled = true;
                this.btnAdd.Enabled = true;
                this.TransitionMode = TRANSITIONMODE.EDIT.ToString();
                FillStateTransitionsGrid();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        /// <summary>
        /// Deletes the selected transition after the user confirms. If the delete succeeds, it
        /// rebinds the grid from CommonDataAccessClass.dtStateTransition, saves, and selects the
        /// first remaining row.
        /// </summary>
        private void btnDeleteStateTransitions_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The shared fields are filled from the editing controls before the confirmation
                // and before the delete call, which itself takes no arguments.
                CommanPropertyClass.ObjectName = (cmbObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                CommanPropertyClass.StartState = cmbStartState.Text.Trim();
                CommanPropertyClass.EndState = cmbEndState.Text.Trim();
                CommanPropertyClass.TransitionType = cmbTransitionMode.Text;
                CommanPropertyClass.ActionCode = cmbActionCode.Text;
                CommanPropertyClass.AutoRule = txtAutoRules.Text;
                CommanPropertyClass.Privilege = cmbPrivileges.Text;
                CommanPropertyClass.Priority = txtPriority.Text;
                CommanPropertyClass.Manual_eSign = cmbManualEsign.Text;
                CommanPropertyClass.NotifyType = cmbNotificationType.Text;
                CommanPropertyClass.NotifyTarget = txtNotificationTarget.Text;
                objCommonDataAccess = new CommonDataAccessClass();

                if (this.dgvStateTransitions.SelectedRows.Count > 0)
                {
                    // The prompt shows the start and end states read from the selected grid row's
                    // cells.
                    if (MessageBox.Show(Localize.GetLocalText(0, "Delete State transition for states") + " '" +
                        Convert.ToString(dgvStateTransitions.SelectedRows[0].Cells["STARTSTATE"].Value) + "' and '" +
                        Convert.ToString(dgvStateTransitions.SelectedRows[0].Cells["ENDSTATE"].Value) +
                        "'", MSG_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        if (CommonDataAccessClass.DeleteStateTransitions())
                        {
                            // The grid is rebound from the static table first, then
                            // saveStateTransitions runs, then the first row is reselected when any
                            // rows are left.
                            BindStateTransitionsGrid(CommonDataAccessClass.dtStateTransition);
                            objCommonDataAccess.saveStateTransitions();

                            if (dgvStateTransitions.Rows.Count > 0)
                            {
                                dgvStateTransitions.Rows[0].Selected = true;
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Error while deleting the selected state transition"), MSG_TITLE,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "No row selected"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        /// <summary>
        /// Picking an object on the state-master tab reloads its grid and pushes the same value
        /// into the action-master and transition combos. A null selection is ignored.
        /// </summary>
        private void cmbStateMasterObject_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbStateMasterObject.SelectedValue != null)
            {
                FillStatesMasterGrid();
                cmbActionMasterObject.SelectedValue = cmbStateMasterObject.SelectedValue;
                cmbObject.SelectedValue = cmbStateMasterObject.SelectedValue;
            }
        }

        /// <summary>
        /// Changing the transition object resets the editing controls, refills the lookup lists and
        /// the transition grid, then mirrors the value into the other two object combos.
        /// </summary>
        private void cmbObject_SelectedValueChanged(object sender, System.EventArgs e)
        {
            if (cmbObject.SelectedValue != null)
            {
                // This stores the raw selected value, not upper-cased, while the button handlers
                // store it upper-cased.
                CommanPropertyClass.ObjectName = cmbObject.SelectedValue.ToString();
                ResetStateTransitionControls();
                FillControls();
                FillStateTransitionsGrid();
                cmbStateMasterObject.SelectedValue = cmbObject.SelectedValue;
                cmbActionMasterObject.SelectedValue = cmbObject.SelectedValue;

                // For SAMPLE the state name box is disabled and a reset button is shown. Every
                // other object gets the opposite settings.
                if (string.Equals(CommanPropertyClass.ObjectName, "SAMPLE", StringComparison.OrdinalIgnoreCase))
                {
                    txtState.Enabled = false;
                    btnReset.Show();
                }
                else
                {
                    txtState.Enabled = true;
                    btnReset.Hide();
                }
            }
        }

        /// <summary>
        /// Rejects any key that ValidateNumeric refuses by marking the event handled, so the
        /// character never reaches the priority box.
        /// </summary>
        private void txtPriority_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!ValidateNumeric(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts Unicode number characters plus Backspace (Keys.Back converts to '\b').
        /// char.IsNumber also accepts characters such as '²', so the box is not limited to 0-9.
        /// </summary>
        private static bool ValidateNumeric(KeyPressEventArgs e)
        {
            if (char.IsNumber(e.KeyChar) || e.KeyChar == Convert.ToChar(Keys.Back))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// TheParent is set before RefreshGUI so the privilege user control already has its parent
        /// form when the GUI is refreshed.
        /// </summary>
        private void ConfigureTransitions_Load(object sender, EventArgs e)
        {
            privilegeMasterUserControl1.TheParent = this;
            RefreshGUI();
        }

        /// <summary>
        /// Deletes the state named in txtState for the object on the state-master tab. Default
        /// SAMPLE states cannot be deleted. A state that CheckUsageOfState reports as in use cannot
        /// be deleted either. A state used by transitions is deleted together with those
        /// transitions only after a second Yes.
        /// </summary>
        private void btnDeleteState_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The same upper-cased object name goes into both StateObjectName and ObjectName.
                string objectName = (cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                CommanPropertyClass.StateObjectName = objectName;
                // The state to delete comes from the text box, while the confirmation prompt shows
                // the selected grid cell.
                CommanPropertyClass.StateName = txtState.Text;
                CommanPropertyClass.ObjectName = objectName;
                objCommonDataAccess = new CommonDataAccessClass();

                if (this.dgvStateMaster.SelectedRows.Count > 0)
                {
                    if (string.Equals(CommanPropertyClass.ObjectName, "SAMPLE", StringComparison.OrdinalIgnoreCase) &&
                        CheckIfDefaultSampleState(CommanPropertyClass.StateName))
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Default Sample states cannot be deleted"), this.MSG_TITLE,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return;
                    }

                    if (MessageBox.Show(Localize.GetLocalText(0, "Delete state '") + Convert.ToString(dgvStateMaster.SelectedRows[0].Cells["STATENAME"].Value) +
                     "'?", MSG_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        // Quotes are doubled for both the usage checks. A true result from
                        // CheckUsageOfState means the state cannot be removed and leads to the
                        // final else message.
                        if (this.CheckUsageOfState(txtState.Text.Replace("'", "''"), (cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper().Replace("'", "''")) == false)
                        {
                            if (this.CheckUsageOfStatesInTransitions(txtState.Text.Replace("'", "''"), (cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper().Replace("'", "''")))
                            {
                                if (MessageBox.Show(Localize.GetLocalText(0, "There are few transitions in StateTransitions table having start state or end state as") + " " + txtState.Text + ". \n" +
                                    Localize.GetLocalText(0, "All those transitions will also be deleted. Do you want to continue?"), this.MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                                {
                                    // The delete results are not checked on this path. The
                                    // transitions delete gets the raw text, without doubled
                                    // quotes, and the grid is refilled either way.
                                    objCommonDataAccess.DeleteState();
                                    objCommonDataAccess.DeleteStateTransitions(txtState.Text);
                                    FillStatesMasterGrid();
                                }
                            }
                            else if (objCommonDataAccess.DeleteState())
                            {
                                FillStatesMasterGrid();
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error while deleting the selected state"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Few") + " " + cmbStateMasterObject.Text + " " + Localize.GetLocalText(0, "are there in ") + txtState.Text + " " +
                                Localize.GetLocalText(0, "state, so cannot delete this state"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "No row selected"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        /// <summary>
        /// Opens the rule builder seeded with the current object and rule text. The text box is
        /// replaced with the builder's RESULT only when the dialog returns OK.
        /// </summary>
        private void btnAutoRulesBuilder_Click(object sender, System.EventArgs e)
        {
            frmStringBuilder strBuilder = new frmStringBuilder(cmbObject.SelectedValue?.ToString() ?? string.Empty, txtAutoRules.Text);
            if (strBuilder.ShowDialog() == DialogResult.OK)
            {
                txtAutoRules.Text = strBuilder.RESULT;
            }
        }

        private void btnPrivileges_Click(object sender, EventArgs e)
        {
            PrivilegeMaster objPrivilegeMaster = new PrivilegeMaster();
            objPrivilegeMaster.ShowDialog();
        }

        /// <summary>
        /// Matches the name against defaultSampleStates ignoring case, so "Pending" and "PENDING"
        /// count as the same entry.
        /// </summary>
        private bool CheckIfDefaultSampleState(string state)
        {
            return defaultSampleStates.Any(s => string.Equals(s, state, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Export runs only when the transition grid has rows. ExportStateInformationToXml returns
        /// true or false, which picks the success or error message.
        /// </summary>
        private void btnExport_Click(object sender, System.EventArgs e)
        {
            if (dgvStateTransitions.RowCount > 0)
            {
                var saveFileDialog = new SaveFileDialog
                {
                    Filter = "xml files (*.xml)|*.xml",
                    Title = "Please select xml file to export state transitions"
                };
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fileName = saveFileDialog.FileName;
                    if (ExportStateInformationToXml(fileName))
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "State transitions exported"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error in exporting state transitions"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            else
            {
                // This message, unlike the others, is not passed through Localize.
                MessageBox.Show("No data to export", MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Imports transitions from a chosen XML file. A return of -1 means success and 0 means
        /// failure. Any other value shows no message and skips the reload.
        /// </summary>
        private void btnImport_Click(object sender, System.EventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "xml files (*.xml)|*.xml",
                Title = "Please select xml file to import state transitions"
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = openFileDialog.FileName;
                if (File.Exists(fileName))
                {
                    int retVal = ImportStateInformationToXml(fileName);

                    if (retVal == -1)
                    {

                        MessageBox.Show(Localize.GetLocalText(0, "State transitions imported"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                        // After a successful import, the selection handlers are called directly to
                        // reload the grids and lists. They do nothing while their combo has no
                        // selected value.
                        cmbObject_SelectedValueChanged(sender, e);
                        cmbStateMasterObject_SelectedValueChanged(sender, e);
                        this.dgvStateTransitions.Enabled = true;
                        this.btnAdd.Enabled = true;
                        this.TransitionMode = TRANSITIONMODE.EDIT.ToString();
                    }
                    else if (retVal == 0)
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error in importing state transitions, please see error log."), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                }
            }
        }

        private void cmbActionCode_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Enters ADD mode: it clears the selection and locks the grid and the add and delete
        /// buttons until the action is saved or cancelled, then blanks the fields and sets which
        /// controls can be edited.
        /// </summary>
        private void btnAddAction_Click(object sender, System.EventArgs e)
        {
            dgvActionMaster.ClearSelection();
            ActionMode = ACTIONMASTERMODE.ADD.ToString();
            btnAddAction.Enabled = false;
            btnDeleteAction.Enabled = false;
            dgvActionMaster.Enabled = false;
            ResetActionMasterControls();
            SetActionControlsAsPerActionType();
        }
        /// <summary>
        /// The EDIT-mode selection check runs first, then the code, then the label. Blank or
        /// whitespace-only text fails, and the failing field gets focus. The grid is refilled only
        /// when SaveActionCode returns true.
        /// </summary>
        private void btnSaveAction_Click(object sender, EventArgs e)
        {
            if (ActionMode == ACTIONMASTERMODE.EDIT.ToString() && this.dgvActionMaster.SelectedRows.Count == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "No row selected"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }
            if (txtActionCodeM.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Action Code cannot be blank"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                txtActionCodeM.Focus();
                return;
            }
            if (txtActionLabelM.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Action Label cannnot be blank"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                txtActionLabelM.Focus();
                return;
            }
            if (SaveActionCode())
            {
                FillActionCodesMasterGrid();
            }
        }
        /// <summary>
        /// Leaves ADD mode and goes back to EDIT. Delete is enabled only when a first row exists to
        /// select, and the details are then redrawn from the selection.
        /// </summary>
        private void btnCancelAction_Click(object sender, EventArgs e)
        {
            ActionMode = ACTIONMASTERMODE.EDIT.ToString();
            btnAddAction.Enabled = true;
            dgvActionMaster.Enabled = true;
            if (dgvActionMaster.RowCount > 0)
            {
                dgvActionMaster.Rows[0].Selected = true;
                btnDeleteAction.Enabled = true;
            }
            DisplayActionMasterDetails();
        }
        /// <summary>
        /// The action type label sets the controls, compared case-insensitively. STANDARD codes are
        /// read-only and cannot be deleted. CUSTOM codes are editable, and delete is re-enabled
        /// only in EDIT mode with rows present. Any other label text leaves the controls as they
        /// were.
        /// </summary>
        private void SetActionControlsAsPerActionType()
        {

            if (lblActionTypeM.Text.ToUpperInvariant() == "STANDARD")
            {
                txtActionCodeM.Enabled = false;
                txtActionCodeM.BackColor = System.Drawing.Color.White;
                btnDeleteAction.Enabled = false;
            }
            else if (lblActionTypeM.Text.ToUpperInvariant() == "CUSTOM")
            {
                txtActionCodeM.Enabled = true;
                if (dgvActionMaster.RowCount > 0)
                {
                    if (ActionMode == ACTIONMASTERMODE.EDIT.ToString())
                    {
                        btnDeleteAction.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the action-code grid for the chosen object and mirrors the value into the
        /// state-master and transition combos.
        /// </summary>
        private void cmbActionMasterObject_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbActionMasterObject.SelectedValue != null)
            {
                FillActionCodesMasterGrid();
                cmbStateMasterObject.SelectedValue = cmbActionMasterObject.SelectedValue;
                cmbObject.SelectedValue = cmbActionMasterObject.SelectedValue;
            }
        }

        /// <summary>
        /// Each selection change puts the controls back in EDIT mode and shows the selected row.
        /// Errors here are shown in a message box rather than written to the error log.
        /// </summary>
        private void dgvActionMaster_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                SetActionCodeMasterControls(ACTIONMASTERMODE.EDIT.ToString());
                DisplayActionMasterDetails();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCloseAction_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Deletes the action code in txtActionCodeM for the object on the action-master tab. When
        /// transitions use the code, a second Yes deletes the code together with those transitions,
        /// and the transitions delete gets the trimmed, unescaped code.
        /// </summary>
        private void btnDeleteAction_Click(object sender, System.EventArgs e)
        {
            try
            {
                CommanPropertyClass.ActionCode = txtActionCodeM.Text.Trim();
                CommanPropertyClass.ObjectName = (cmbActionMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                objCommonDataAccess = new CommonDataAccessClass();

                if (this.dgvActionMaster.SelectedRows.Count > 0)
                {
                    if (MessageBox.Show(Localize.GetLocalText(0, "Delete Action Code '" + Convert.ToString(dgvActionMaster.SelectedRows[0].Cells["ACTIONCODE"].Value) +
                     "'?"), this.MSG_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                    {
                        // Quotes in the code and object name are doubled only for this usage
                        // check.
                        if (this.CheckUsageOfActionCodesInTransitions(txtActionCodeM.Text.Trim().Replace("'", "''"), (cmbActionMasterObject.SelectedValue?.ToString() ?? string.Empty).ToUpper().Replace("'", "''")))
                        {
                            if (MessageBox.Show(Localize.GetLocalText(0, "There are few transitions in StateTransitions table having Action Code as ") + txtActionCodeM.Text.Trim() + ". \n" +
                                Localize.GetLocalText(0, "All those transitions will also be updated.") + Localize.GetLocalText(0, "Do you want to continue?"), this.MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                // Neither delete result is checked on this path, and the grid is
                                // refilled afterwards.
                                objCommonDataAccess.DeleteActionCode();
                                objCommonDataAccess.DeleteStateTransitionsAsPerActionCode(txtActionCodeM.Text.Trim());
                                FillActionCodesMasterGrid();
                            }
                        }
                        else if (objCommonDataAccess.DeleteActionCode())
                        {
                            FillActionCodesMasterGrid();
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Error while deleting the selected Action code"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                MessageBoxDefaultButton.Button1);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Localize.GetLocalText(0, "No row selected"), this.MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.USER.ToString());
            }
        }

        /// <summary>
        /// Choosing "Automatic" clears the action code, privilege and e-signature, disables the
        /// manual-only controls and enables the rule builder. Choosing "Manual" re-enables
        /// privilege and e-signature but leaves the rule controls as they were. The match is exact
        /// and case-sensitive.
        /// </summary>
        private void cmbTransitionMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbTransitionMode.Text == "Automatic")
            {
                cmbActionCode.Text = "";
                cmbPrivileges.Enabled = false;
                cmbPrivileges.Text = string.Empty;
                txtAutoRules.Enabled = true;
                btnAutoRulesBuilder.Enabled = true;
                cmbManualEsign.Enabled = false;
                cmbManualEsign.Text = string.Empty;
            }
            else if (cmbTransitionMode.Text == "Manual")
            {
                cmbPrivileges.Enabled = true;
                cmbManualEsign.Enabled = true;
            }
        }

        /// <summary>
        /// Escape with no modifier keys closes the form. The key is still passed to the base class,
        /// whose return value is returned.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (ModifierKeys == Keys.None && keyData == Keys.Escape)
            {
                Close();
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// AllowFullOpen set to false limits the dialog to the basic palette. The chosen colour is
        /// kept only as the button's BackColor.
        /// </summary>
        private void btnColor_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.AllowFullOpen = false;
            colorDialog.ShowHelp = true;
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                btnColor.BackColor = colorDialog.Color;
            }
        }

        /// <summary>
        /// Order is 1-based and is taken to match the row position. For Order 3 it swaps rows 1 and
        /// 2 (0-based) through MakeRowShift and selects row 1. The first row (Order 1) and
        /// non-numeric values are ignored.
        /// </summary>
        private void btnShiftUp_Click(object sender, EventArgs e)
        {
            if (dgvStateMaster.SelectedRows.Count > 0)
            {
                int iOrder = 0;
                if (int.TryParse(dgvStateMaster.SelectedRows[0].Cells["Order"].Value.ToString(), out iOrder))
                {
                    if (iOrder > 1)
                    {
                        MakeRowShift(iOrder - 2, iOrder - 1);
                        dgvStateMaster.Rows[iOrder - 2].Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// For Order 2 in a five-row grid it calls MakeRowShift(2, 1) and selects row 2. When Order
        /// equals the row count the row is already last, so nothing moves.
        /// </summary>
        private void btnShiftDown_Click(object sender, EventArgs e)
        {
            if (dgvStateMaster.SelectedRows.Count > 0)
            {
                int iOrder = 0;
                if (int.TryParse(dgvStateMaster.SelectedRows[0].Cells["Order"].Value.ToString(), out iOrder))
                {
                    if (iOrder < dgvStateMaster.Rows.Count)
                    {
                        MakeRowShift(iOrder, iOrder - 1);
                        dgvStateMaster.Rows[iOrder].Selected = true;
                    }
                }
            }
        }
    }
}
