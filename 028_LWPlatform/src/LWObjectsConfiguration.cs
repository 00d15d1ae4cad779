/*
 * Shows the LWOBJECTS table in a read-only grid and lets the user add, edit or delete its rows
 * through a detail panel below it. Selecting a row copies its values into the panel. Add switches
 * the shared mode string to ADD and unlocks the name box. Save then either inserts a new row,
 * after a duplicate check and after writing default states and transitions to STATEMASTER and
 * STATETRANSITIONS, or updates the selected row, keyed by its stored name. All SQL runs through
 * the one Database created in the constructor, and errors are logged through LWErrorHandler rather
 * than rethrown.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;



namespace LWPlatform
{
    public partial class LWObjectsConfiguration : Form
    {
        /// <summary>
        /// Shared database handle, created once in the constructor and used by every query method
        /// in the form, so it must be set before any of them runs.
        /// </summary>
        Database db;
        /// <summary>
        /// The mode is held as the enum member's name and compared against MODE.X.ToString(). It
        /// starts as EDIT, so Save updates the selected row unless Add was pressed first.
        /// </summary>
        private String mstrMode = MODE.EDIT.ToString();
        /// <summary>
        /// Caption for every message box. The constructor replaces this default with localized
        /// text.
        /// </summary>
        private String MSG_TITLE = "LWOBJECT MASTER";

        /// <summary>
        /// EDIT means Save updates the selected grid row; ADD means Save inserts a new LWOBJECTS
        /// row.
        /// </summary>
        private enum MODE { EDIT, ADD }

        /// <summary>
        /// All reads and writes of the mode go through this property, which passes straight through
        /// to mstrMode.
        /// </summary>
        private String LWObjectMode
        {
            get { return mstrMode; }
            set { mstrMode = value; }
        }

        public LWObjectsConfiguration()
        {
            // Controls must exist before FillLWObjects binds the grid, and db must exist before it
            // queries, so these three steps must stay in this order.
            InitializeComponent();
            db = LogonInfo.CreateDatabase();
            MSG_TITLE = Localize.GetLocalText(0, "LWOBJECT MASTER");
            FillLWObjects();
        }

        

        /// <summary>
        /// Fill all LWObject names and ATREquired flags in grid.
        /// </summary>
        private void FillLWObjects()
        {
            string strSQL;
            DataSet dsLWObjects = new DataSet();
            try
            {
                // The column names selected here are the keys used for every grid lookup in this
                // form (Cells["OBJECT_NAME"] and so on). Renaming or aliasing a column breaks
                // those lookups.
                strSQL = "SELECT OBJECT_NAME, OBJECT_DESCRIPTION, IS_AUDIT_TRAIL_REQUIRED, " +
                        "IS_AUDIT_FROM_NULL_TRANSACTION FROM LWOBJECTS";
                // The grid keeps its reference to Tables[0], so the rows stay displayed after the
                // using block disposes the DataSet.
                using (dsLWObjects = db.ExecuteDataSet(System.Data.CommandType.Text, strSQL))
                {
                    this.dgvLWObjects.DataSource = dsLWObjects.Tables[0];
                }
                // The widths total 150+200+165+140 = 655, which roughly matches the grid's
                // designed width of 654. Changing one width may produce a horizontal scrollbar.
                this.dgvLWObjects.Columns["OBJECT_NAME"].Width = 150;
                this.dgvLWObjects.Columns["OBJECT_DESCRIPTION"].Width = 200;
                this.dgvLWObjects.Columns["IS_AUDIT_TRAIL_REQUIRED"].Width = 165;
                this.dgvLWObjects.Columns["IS_AUDIT_FROM_NULL_TRANSACTION"].Width = 140;
                // Columns are found by name, which works only because binding the DataSource
                // generated them automatically; a failed query therefore fails here and ends in
                // the catch.
                this.dgvLWObjects.Columns["OBJECT_NAME"].HeaderText = Localize.GetLocalText(0, "OBJECT NAME");
                this.dgvLWObjects.Columns["OBJECT_DESCRIPTION"].HeaderText = Localize.GetLocalText(0, "OBJECT DESCRIPTION");
                this.dgvLWObjects.Columns["IS_AUDIT_TRAIL_REQUIRED"].HeaderText = Localize.GetLocalText(0, "AUDIT TRAIL REQUIRED");
                this.dgvLWObjects.Columns["IS_AUDIT_FROM_NULL_TRANSACTION"].HeaderText = Localize.GetLocalText(0, "AUDIT FROM NULL");
            }
            catch (Exception ex)
            {
                // On any failure the error is only logged, and the grid keeps whatever it showed
                // before.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        /// <summary>
        /// Display LWObject details.
        /// </summary>
        private void DisplayLWObjectDetails()
        {
            try
            {
                // MultiSelect is off and selection is by full row, so at most one row is selected.
                // When none is selected the boxes keep their previous contents.
                if (this.dgvLWObjects.SelectedRows.Count > 0)
                {
                    // DBNull.ToString() gives an empty string, so a missing description shows as
                    // blank rather than throwing.
                    this.txtObjectName.Text = this.dgvLWObjects.SelectedRows[0].Cells["OBJECT_NAME"].Value.ToString();
                    this.txtObjectDescription.Text = this.dgvLWObjects.SelectedRows[0].Cells["OBJECT_DESCRIPTION"].Value.ToString();
                    // SaveLWObjects writes the flags as 1 or 0, and Convert.ToBoolean maps 1 to
                    // true and 0 to false. A DBNull flag makes Convert throw, which lands in the
                    // catch below.
                    this.chkATRequired.Checked = Convert.ToBoolean(this.dgvLWObjects.SelectedRows[0].Cells["IS_AUDIT_TRAIL_REQUIRED"].Value);
                    this.chkAuditFromNull.Checked = Convert.ToBoolean(this.dgvLWObjects.SelectedRows[0].Cells["IS_AUDIT_FROM_NULL_TRANSACTION"].Value);
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one both shows the error to the user and logs it.
                MessageBox.Show(ex.Message);
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        /// <summary>
        /// Delete LWObject states from statemaster.
        /// </summary>
        private bool DeleteStates(string strLWObject)
        {
            string strSQL = "";
            try
            {
                // Doubling single quotes keeps a name such as O'K inside the literal as 'O''K'.
                // Every statement removes all STATEMASTER rows for that object type.
                strSQL = "DELETE FROM STATEMASTER WHERE OBJECTTYPE = '" + strLWObject.Replace("'", "''") + "'"; 
                // The method returns true only when at least one row was removed. Zero matches and
                // a logged exception both return false, so callers cannot tell them apart.
                if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }      
        }

        /// <summary>
        /// Delete LWObject state transitions from state transitions.
        /// </summary>
        private bool DeleteStateTransitions(string strLWObject)
        {
            string strSQL = "";
            try
            {
                // Same pattern as DeleteStates, applied to STATETRANSITIONS: it removes every
                // transition recorded for the object type.
                strSQL = "DELETE FROM STATETRANSITIONS WHERE OBJECTTYPE = '" + strLWObject.Replace("'", "''") + "'";
                if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }
        }

        /// <summary>
        /// Check that required parameters exist for the LWObject.
        /// </summary>
        private bool CheckRequiredParameters(string strObjectName)
        {
            try
            {
                // Only the empty string is rejected. btnSave trims the name before calling, so an
                // input of "   " arrives as "" and is rejected too.
                if (strObjectName == "")
                {
                    MessageBox.Show(Localize.GetLocalText(0, "LWObject name must be added!"),
                           MSG_TITLE, MessageBoxButtons.OK,
                           MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                // Logged at LOW level, unlike the MED level used by most database methods here.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }
        }

        /// <summary>
        /// Check duplicate of LWObject name.
        /// </summary>
        private bool CheckDuplicate(string strLWObjectName)
        {
            DataTable dtLWObjects = new DataTable();
            string strSQL = "";
            string strLWObject = "";
            try
            {
                // The match is exact on the trimmed name. btnSave has already upper-cased the
                // name, so "order" typed in the box is looked up as 'ORDER'.
                strSQL = "SELECT OBJECT_NAME FROM LWOBJECTS WHERE OBJECT_NAME = '" +
                        strLWObjectName.Trim().Replace("'", "''") + "'";
                // ExecuteScalar yields the first column of the first row, or nothing when no row
                // matches. Convert.ToString turns null and DBNull into "", so "not found" arrives
                // as "".
                strLWObject = Convert.ToString(db.ExecuteScalar(System.Data.CommandType.Text, strSQL));
                if (strLWObject != "" & strLWObject != null)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                // A failed query returns false, which callers read the same as "no duplicate".
                return false;
            }
        }

        /// <summary>
        /// Check State for LWObject already exist.
        /// </summary>
        private bool CheckStateForObjectExist(string strLWObjectName)
        {
            DataTable dtLWObjectStates = new DataTable();
            string strSQL = "";
            string strLWObjectStates = "";
            try
            {
                // A single matching STATEMASTER row is enough to return true; only the first
                // STATENAME is read and tested for being non-empty.
                strSQL = "SELECT STATENAME FROM STATEMASTER WHERE OBJECTTYPE = '" + strLWObjectName.Trim().Replace("'", "''") + "'";
                strLWObjectStates = Convert.ToString(db.ExecuteScalar(System.Data.CommandType.Text, strSQL));
                if (strLWObjectStates != "" & strLWObjectStates != null)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }
        }

        /// <summary>
        /// Check state transitions for LWObject already exist.
        /// </summary>
        private bool CheckTransitionsForObjectExist(string strLWObjectName)
        {
            DataTable dtLWObjectStateTransitions = new DataTable();
            string strSQL = "";
            string strSTLWObjectName = "";
            try
            {
                // This selects OBJECTTYPE itself, so any matching row yields the non-empty name
                // and the method returns true.
                strSQL = "SELECT OBJECTTYPE FROM STATETRANSITIONS WHERE OBJECTTYPE = '" + strLWObjectName.Trim().Replace("'", "''") + "'";
                strSTLWObjectName = Convert.ToString(db.ExecuteScalar(System.Data.CommandType.Text, strSQL));
                if (strSTLWObjectName != "" & strSTLWObjectName != null)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }
        }

        /// <summary>
        /// Validate LWObject for consistency.
        /// </summary>
        private void ValidateLWObjectForConsistency(string strLWObjectName)
        {
            // For each table, when rows already exist the user chooses between Yes, which replaces
            // them with the defaults, and No, which keeps them as they are. When no rows exist the
            // defaults are inserted without asking.
            try
            {
                //Check Statemaster table for this LWObject
                if (CheckStateForObjectExist(strLWObjectName))
                {
                    if (MessageBox.Show(
                            Localize.GetLocalText(0, "States for this LWObject already exists in state master, do you want to delete existing states?"), 
                            MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // Deleting first means the three default states replace the existing rows
                        // for this object type instead of being added next to them.
                        DeleteStates(strLWObjectName);
                        SaveStates(strLWObjectName);
                    }                   
                }
                else
                {
                    SaveStates(strLWObjectName);                    
                }
                //Check statetransitions table for this LWObject
                if (CheckTransitionsForObjectExist(strLWObjectName))
                {
                    // States and transitions are decided separately, so the user can replace one
                    // set and keep the other.
                    if (MessageBox.Show(
                            Localize.GetLocalText(0, "State transitions for this LWObject already exists, do you want to delete existing transitions?"),
                            MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // Same delete-then-insert order as for states, so the two default
                        // transitions replace the old ones.
                        DeleteStateTransitions(strLWObjectName);
                        SaveStateTransitions(strLWObjectName);
                    }                    
                }
                else
                {
                    SaveStateTransitions(strLWObjectName);
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged. SaveLWObjects continues and still inserts the
                // LWOBJECTS row.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        /// <summary>
        /// Save state transitions for LWObject.
        /// </summary>
        private void SaveStateTransitions(string strLWObjectName)
        {
            string strSQL = "";
            string strSQL1 = "";
            string strCreateAction = "";
            string strDeleteAction = "";
            try
            {
                // Action codes are built from the upper-cased, trimmed name; for example, " order"
                // gives ORDER_CREATE and ORDER_DELETE. Quotes are already doubled here, so both
                // codes are placed into the SQL as-is.
                strCreateAction = strLWObjectName.ToUpper().Trim().Replace("'", "''") + "_CREATE";
                strDeleteAction = strLWObjectName.ToUpper().Trim().Replace("'", "''") + "_DELETE";
                // First transition: from state 'NULL' to 'ACTIVE' with X_CREATE. Here 'NULL' is
                // the text state name that SaveStates inserts, not SQL NULL. TransMode is 'M' and
                // AutoPriority is 0.
                strSQL = "INSERT INTO STATETRANSITIONS (ObjectType, StartState, EndState, TransMode, AutoPriority, ActionCode ) Values ('" +
                    strLWObjectName.ToUpper().Trim().Replace("'", "''") + "', " +
                    "'NULL','ACTIVE', " +
                    "'M', " +
                    "0, " +
                    "'" + strCreateAction + "')";
                // Second transition: from 'ACTIVE' to 'RETIRED' with X_DELETE. Together with
                // SaveStates this forms the chain NULL → ACTIVE → RETIRED for the object type.
                strSQL1 = "INSERT INTO STATETRANSITIONS (ObjectType, StartState, EndState, TransMode, AutoPriority, ActionCode ) Values ('" +
                    strLWObjectName.ToUpper().Trim().Replace("'", "''") + "', " +
                    "'ACTIVE','RETIRED', " +
                    "'M', " +
                    "0," +
                    "'" + strDeleteAction + "')";

                // The two inserts run as separate statements. If the second throws, the first row
                // stays in place and the error is only logged.
                db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL);
                db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL1);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }            
        }

        /// <summary>
        /// Save states for LWObject, on saving LWObject with AT.
        /// </summary>
        private bool SaveStates(string strLWObjectName)
        {
            string strSQL = "";
            string strSQL1 = "";
            string strSQL2 = "";

            try
            {
                // Three states are written per object type: 'NULL' of type 'NULL', 'ACTIVE' of
                // type PERSISTED, and 'RETIRED' of type RETIRED, each with an empty description.
                // ObjectType is upper-cased and trimmed so it matches what SaveStateTransitions
                // writes.
                strSQL = "INSERT INTO  STATEMASTER(StateName, StateType, StateDescr, ObjectType) Values " +
                    "('NULL','NULL', '','" + strLWObjectName.ToUpper().Trim().Replace("'", "''") + "')";
                strSQL1 = "INSERT INTO  STATEMASTER(StateName, StateType, StateDescr, ObjectType) Values " +
                    "('ACTIVE','PERSISTED', '','" + strLWObjectName.ToUpper().Trim().Replace("'", "''") + "')";
                strSQL2 = "INSERT INTO  STATEMASTER(StateName, StateType, StateDescr, ObjectType) Values " +
                    "('RETIRED','RETIRED', '','" + strLWObjectName.ToUpper().Trim().Replace("'", "''") + "')";

                // && short-circuits, so if one insert affects no rows the later inserts are
                // skipped and false is returned. Rows inserted before that point remain.
                if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0 &&
                    db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL1) > 0 &&
                    db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL2) > 0)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
                return false;
            }
        }

        /// <summary>
        /// Save LWObject, Save LWObject with AT, Verify and save if LWObject states and transitions.
        /// </summary>
        private void SaveLWObjects( string strLWObjectName, 
                                    string strObjectDesc, 
                                    Int32 intATRequired, 
                                    Int32 intATFromNull)
        {
            // btnSave passes the name already trimmed and upper-cased and the flags as 1 or 0. The
            // current mode chooses between the insert path and the update path.
            string strSQL = "";
            string strOldLWObjectName = "";
            try
            {
                if (LWObjectMode == MODE.ADD.ToString())
                {
                    //Check duplicate LWObject names
                    if (CheckDuplicate(strLWObjectName))
                    {
                        // A duplicate name returns before ValidateLWObjectForConsistency runs, so
                        // Add never touches an existing object's states or transitions.
                        MessageBox.Show(Localize.GetLocalText(0, "LWObject with this name already exists!"),
                           MSG_TITLE, MessageBoxButtons.OK,
                           MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return;
                    }
                    //Check for consistency of LWObject 
                    ValidateLWObjectForConsistency(strLWObjectName);
                    // States and transitions are handled before this insert runs, so a failure
                    // here leaves them in place. The flags go in as bare numbers; for example,
                    // checked/unchecked gives "..., 1, 0)".
                    strSQL = "INSERT INTO LWOBJECTS (OBJECT_NAME, OBJECT_DESCRIPTION, IS_AUDIT_TRAIL_REQUIRED, " +
                    "IS_AUDIT_FROM_NULL_TRANSACTION) Values ('" + strLWObjectName.Replace("'", "''") + "','" +
                    strObjectDesc.Replace("'", "''") + "', " +
                    intATRequired.ToString() + ", " + intATFromNull.ToString() + ")";

                    if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0)
                    {
                        MessageBox.Show("New LWObject added sucessfully!", MSG_TITLE, MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error occured while adding new LWObject!"),
                           MSG_TITLE, MessageBoxButtons.OK,
                           MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }
                else
                {
                    // Edits need a confirmation. Answering No returns with nothing written, but
                    // btnSave still reloads the grid and resets the mode afterwards.
                    if (MessageBox.Show(
                        Localize.GetLocalText(0, "Are you sure to save the changes made to selected LWObject?"),
                        MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                        == DialogResult.Yes)
                    {
                        if (this.dgvLWObjects.SelectedRows.Count > 0)
                        {
                            // The WHERE key is the name as stored in the grid, while OBJECT_NAME
                            // is set from the box. The name box is read-only in EDIT mode, so the
                            // two differ only by btnSave's trimming and upper-casing.
                            strOldLWObjectName = this.dgvLWObjects.SelectedRows[0].Cells["OBJECT_NAME"].Value.ToString();

                            // Only LWOBJECTS is updated; the rows in STATEMASTER and
                            // STATETRANSITIONS keyed by the object type are left as they are.
                            strSQL = "UPDATE LWOBJECTS SET OBJECT_NAME = '" + strLWObjectName.Replace("'", "''") + "', " +
                            "OBJECT_DESCRIPTION = '" + strObjectDesc.Replace("'", "''") + "', " +
                            "IS_AUDIT_TRAIL_REQUIRED = " + intATRequired.ToString() + ", " +
                            "IS_AUDIT_FROM_NULL_TRANSACTION = " + intATFromNull.ToString() + " " +
                            "WHERE OBJECT_NAME = '" + strOldLWObjectName.Replace("'", "''") + "'";

                            // Zero affected rows, for example when the stored name no longer
                            // matches, shows the update error message.
                            if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0)
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Selected LWObject updated sucessfully!"),
                                    MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error occured while updating selected LWObject!"),
                                    MSG_TITLE, MessageBoxButtons.OK,
                                    MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }            
            catch (Exception ex)
            {
                // Errors from either branch are only logged; no message box is shown for an
                // exception here.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());               
            }
        }

        /// <summary>
        /// Validate references for LWObject and delete LWObject from LWObjects.
        /// </summary>
        private bool DeleteLWObject(string strLWObjectName)
        {
            string strSQL;
            try
            {
                // Each dependent table is checked, and the user decides for each one. Answering No
                // keeps those rows, and the LWOBJECTS row below is still deleted.
                if (CheckStateForObjectExist(strLWObjectName))
                {
                    if (MessageBox.Show(
                            Localize.GetLocalText(0, "States for this LWObject exists in state master, do you want to delete these states?"),
                            MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        DeleteStates(strLWObjectName);
                    }
                }
                //Check statetransitions table for this LWObject
                if (CheckTransitionsForObjectExist(strLWObjectName))
                {
                    if (MessageBox.Show(
                            Localize.GetLocalText(0, "State transitions for this LWObject exists in state transitions, do you want to delete these transitions?"),
                            MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        DeleteStateTransitions(strLWObjectName);
                    }
                }

                // The name comes from the grid cell exactly as stored, with no trimming, so it
                // matches the row that was selected.
                strSQL = "Delete FROM LWOBJECTS WHERE OBJECT_NAME = '" + strLWObjectName.Replace("'", "''") + "'";

                // The method returns true only if a row was removed. When nothing was selected the
                // name is "", nothing matches, and false is returned.
                if (db.ExecuteNonQuery(System.Data.CommandType.Text, strSQL) > 0)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());                
                return false;
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Entering ADD disables the grid so the user cannot move the selection while
                // typing, and disables Add itself. Save or Cancel re-enables both.
                LWObjectMode = MODE.ADD.ToString();
                this.btnAdd.Enabled = false;
                this.dgvLWObjects.Enabled = false;
                this.txtObjectDescription.Text = "";
                this.txtObjectName.Text = "";
                this.chkATRequired.Checked = false;
                this.chkAuditFromNull.Checked = false;
                // The name box is editable only in ADD mode, and its Upper casing setting
                // upper-cases typed characters.
                this.txtObjectName.ReadOnly = false;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string strLWObjectName = "";
            string strObjectDesc = "";
            Int32 intATRequired;
            Int32 intATFromNull;
            try
            {
                // The name is upper-cased and trimmed here; for example, "  order " becomes
                // "ORDER". The description is only trimmed.
                strLWObjectName = this.txtObjectName.Text.ToUpper().Trim();
                strObjectDesc = this.txtObjectDescription.Text.Trim();
                // Checkbox states become 1 or 0, the form the SQL in SaveLWObjects expects for
                // both flag columns.
                intATRequired = (this.chkATRequired.Checked) ? 1 : 0;
                intATFromNull = (this.chkAuditFromNull.Checked) ? 1 : 0;
                //Validate required fields.
                if (CheckRequiredParameters(strLWObjectName))
                {
                    //Save LWObject
                    SaveLWObjects(strLWObjectName, strObjectDesc, intATRequired, intATFromNull);
                    // The grid reloads after every attempt, including a declined edit or a
                    // rejected duplicate, so it always reflects the table.
                    FillLWObjects();
                }
                // These resets run even when validation fails. An empty name in ADD mode drops
                // back to EDIT without saving, and the user must press Add again.
                LWObjectMode = MODE.EDIT.ToString();
                this.txtObjectName.ReadOnly = true;
                this.dgvLWObjects.Enabled = true;
                this.btnAdd.Enabled = true;
            }            
            catch (Exception ex)
            {
                // Logged with type DB, whereas the other handlers in this form log with type APP.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.DB.ToString());              
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            string strLWObjectName = "";
            try
            {
                // With no row selected the name stays "". The confirmation still appears, and
                // DeleteLWObject then reports failure.
                if (this.dgvLWObjects.SelectedRows.Count > 0)
                {
                    strLWObjectName = this.dgvLWObjects.SelectedRows[0].Cells["OBJECT_NAME"].Value.ToString();
                }
                if (MessageBox.Show(
                        Localize.GetLocalText(0, "Are you sure to delete the selected LWObject?"),
                        MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                == DialogResult.Yes)
                {
                    if (DeleteLWObject(strLWObjectName))
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Selected LWObject deleted successfully!"),
                            MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        // The grid is reloaded only after a successful delete.
                        FillLWObjects();
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error while deleting the selected LWObject!"),
                            MSG_TITLE, MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                }
            }            
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves ADD mode and restores the panel from the selected row. If no row is selected,
            // DisplayLWObjectDetails does nothing and the typed values remain.
            LWObjectMode = MODE.EDIT.ToString();
            this.btnAdd.Enabled = true;
            this.txtObjectName.ReadOnly = true;
            this.dgvLWObjects.Enabled = true;
            DisplayLWObjectDetails();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void dgvLWObjects_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps the panel in step with the grid's current row. Because the grid is
                // disabled in ADD mode, the user cannot trigger this while entering a new object.
                DisplayLWObjectDetails();
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MED.ToString(), Error.LOG_TYPE.APP.ToString());
            }
        }

        private void LWObjectsConfiguration_Load(object sender, EventArgs e)
        {
            // Captions are localized when the form loads; the grid headers are localized
            // separately in FillLWObjects.
            RefreshGUI();
        }

        private void RefreshGUI()
        {
            // GetLocalText takes an id and a default text. The form's own labels pass id 0 with
            // their English text, while the buttons below pass specific ids.
            this.Text = Localize.GetLocalText(0, "LWObjects Configuration");
            this.lblObjectName.Text = Localize.GetLocalText(0, "Object Name");
            this.lblObjectDesc.Text = Localize.GetLocalText(0, "Object Description");
            this.grpLWObjects.Text = Localize.GetLocalText(0, "LWObjects Details");
            this.chkATRequired.Text = Localize.GetLocalText(0, "Is_Audit_Trail_Required");
            this.chkAuditFromNull.Text = Localize.GetLocalText(0, "Is_Audit_From_Null_Transaction");
            this.btnAdd.Text = Localize.GetLocalText(5708, "Add");
            this.btnSave.Text = Localize.GetLocalText(194, "Save");
            this.btnDelete.Text = Localize.GetLocalText(555, "Delete");
            this.btnCancel.Text = Localize.GetLocalText(2, "Cancel");
            this.btnClose.Text = Localize.GetLocalText(346, "Close");
        }
    }
}
