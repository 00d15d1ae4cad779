    /*
     * Maintains the PRIVS table of privilege values and descriptions through one dialog. A
     * read-only grid lists every row, and the selected row is copied into two text boxes that Add,
     * Save, Delete and Cancel act on. A string mode field switches Save between inserting a new
     * row and updating the selected one: Add sets ADD mode and locks the grid, while a successful
     * save or Cancel returns to EDIT. After each successful insert, update or delete the grid is
     * reloaded, which in EDIT mode also reselects the row matching the value text box. Exceptions
     * are logged to the database rather than shown.
     */
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;

    using Microsoft.Practices.EnterpriseLibrary.Data;

    namespace LWPlatform
    {
        public partial class PrivilegeMaster : Form
        {
             #region Attributes
            // Declarations
            private string mstrMode = PrivilegeMaster.MODE.EDIT.ToString();
            /// <summary>
            /// Placeholder title; the constructor replaces it with localized text before any
            /// message box can use it.
            /// </summary>
            private string MSG_TITLE = "PRILETOR - Privilege Master";          

            /// <summary>
            /// The mode is stored and compared as the enum member's name string, such as "EDIT", so
            /// every check goes through ToString() rather than comparing enum values.
            /// </summary>
            enum MODE
            {
                EDIT,
                ADD,
            }
            /// <summary>
            /// Backed by mstrMode, which starts as "EDIT"; only btnAdd_Click sets ADD, and a
            /// successful SavePrivileges or btnCancel_Click sets it back to EDIT.
            /// </summary>
            string PrivilegeMode
            {
                get { return mstrMode; }
                set { mstrMode = value; }
            }

            /// <summary>
            /// Created once in the constructor and shared by every query, insert, update and delete
            /// in the form.
            /// </summary>
            private Database db;
            #endregion            

             #region Constructors

            /// <summary>
            /// The designer setup must run first so the grid and text boxes exist before
            /// FillPrivilegeMasterGrid binds data; control captions are localized later, in the
            /// Load handler.
            /// </summary>
            public PrivilegeMaster()
            {
                InitializeComponent();

                //Get LW database connection and save as new connection.
                db = LogonInfo.CreateDatabase();

                // Setting localized message title
                MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Privilege Master");
                
                // Fill the Privileges Grid View
                FillPrivilegeMasterGrid();
               
            }

            #endregion

            /// <summary>
            /// Reloads every PRIVS row into the grid, with the two selected columns aliased to
            /// localized header text, then in EDIT mode reselects the row whose value equals the
            /// value text box.
            /// </summary>
            private void FillPrivilegeMasterGrid()
            {
                DataSet ds = new DataSet();
                string strSQLGetPertGridDetails;
                try
                {
                    System.Data.DataRow[] drRecQueryGroup = null;
                    // Captured before rebinding, because rebinding can raise SelectionChanged and
                    // copy another row into the text box. Quotes are doubled for the
                    // DataTable.Select filter literal: "O'Neil" becomes 'O''Neil' in the filter,
                    // which matches the stored "O'Neil".
                    string strURValue = txtURValue.Text.Trim().Replace("'", "''");

                    // Used for the Datagridview column headers
                    strSQLGetPertGridDetails = "Select URVALUE AS \""+Localize.GetLocalText(0, "URVALUE")+"\" ,PRIVDESCR AS \""
                           + Localize.GetLocalText(0, "PRIVDESCR") +"\"  FROM PRIVS";

                     using (ds = db.ExecuteDataSet(CommandType.Text, strSQLGetPertGridDetails))
                      {
                            dgvPrivileges.DataSource = ds.Tables[0];
                      }
                      // Indexes 0 and 1 exist because the query returns exactly two columns;
                      // widths are set after binding since the columns are generated from the
                      // bound table.
                      dgvPrivileges.Columns[0].Width = 280;
                      dgvPrivileges.Columns[1].Width = 300;

                    // The Delete button is enabled in EDIT mode even when no row matched; ADD mode
                    // keeps it disabled.
                    if (PrivilegeMode == PrivilegeMaster.MODE.EDIT.ToString())
                    {
                        if (dgvPrivileges.RowCount > 0)
                        {
                            if (ds.Tables[0] != null)
                            {
                                drRecQueryGroup = ds.Tables[0].Select("URVALUE = '" + strURValue + "'");
                            }

                            // Only the first matching row is reselected.
                            if (drRecQueryGroup != null && drRecQueryGroup.Length > 0)
                            {
                                for (int i = 0; i < dgvPrivileges.Rows.Count; ++i)
                                {
                                    // Compares the DataRow behind each grid row with the row found
                                    // by Select, so the match works whatever the grid's sort
                                    // order.
                                    if ((dgvPrivileges.Rows[i].DataBoundItem as DataRowView).Row.Equals(drRecQueryGroup[0]) == true)
                                    {
                                        dgvPrivileges.Rows[i].Selected = true;
                                        break;
                                    }
                                }
                            }
                        }
                        btnDeletePrivilege.Enabled = true;
                    }
                    else
                    {
                        btnDeletePrivilege.Enabled = false;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the grid may stay bound to the earlier data and the button state
                    // is left unchanged.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.H.ToString(), Error.LOG_TYPE.LOGS.ToString());
                }
            }

            /// <summary>
            /// Copies the selected row's two cells into the text boxes; with no selected row the
            /// boxes keep whatever they held.
            /// </summary>
            private void DisplayPrivilegeMasterDetails() 
            {
                string strURValue = "";
                string strPrivDescr = "";
                DataSet ds = new DataSet();  
                try
                {
                    if (dgvPrivileges.SelectedRows.Count > 0)
                    {
                        strURValue = dgvPrivileges.SelectedRows[0].Cells["URVALUE"].Value.ToString();
                        strPrivDescr = dgvPrivileges.SelectedRows[0].Cells["PRIVDESCR"].Value.ToString();
                        txtURValue.Text = strURValue;
                        txtPrivDesc.Text = strPrivDescr;
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.H.ToString(), Error.LOG_TYPE.LOGS.ToString());
                }
            }

            /// <summary>
            /// Returns true only when a row was inserted or updated. In ADD mode it inserts after
            /// CheckPrivilege finds no existing value. In EDIT mode the selected grid row supplies
            /// the old key, and the duplicate check runs only when the value changed. Example:
            /// selected "ADMIN" saved as "ADMIN" with a new description skips the check and updates
            /// WHERE URVALUE = 'ADMIN'; renaming it to an existing "USER" shows a message and
            /// returns false.
            /// </summary>
            private bool SavePrivileges()
            {
                string strURValue = "";
                string strURValueOld = "";
                string strPrivDescr = "";
                string strSQL;
                bool isSuccess = false;
                try
                {
                    // Quotes are doubled because both values are embedded in single-quoted SQL
                    // literals; the already-doubled value is passed to CheckPrivilege, which
                    // embeds it unchanged.
                    strURValue = txtURValue.Text.Trim().Replace("'", "''");
                    strPrivDescr = txtPrivDesc.Text.Trim().Replace("'", "''");

                    if (PrivilegeMode == PrivilegeMaster.MODE.ADD.ToString())
                    {
                        if (!CheckPrivilege(strURValue)) 
                        {
                            strSQL = "Insert Into PRIVS (URVALUE, PRIVDESCR) Values ('" + strURValue + "','" + strPrivDescr + "')";
                            if(db.ExecuteNonQuery(CommandType.Text,strSQL) > 0)
                            { 
                                MessageBox.Show(Localize.GetLocalText(0, "New privilege added"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                isSuccess = true;
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error occurred while adding new privilege"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Privilege already exists"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        }
                    }
                    else
                    {
                        // In EDIT mode with no selected row nothing is written and false is
                        // returned.
                        if (dgvPrivileges.SelectedRows.Count > 0)
                        {
                            // The old value gets the same trimming and doubling, so it compares
                            // like-for-like with strURValue and matches in the WHERE clause.
                            strURValueOld = dgvPrivileges.SelectedRows[0].Cells["URVALUE"].Value.ToString().Trim().Replace("'", "''");
                            string strPrivilegeDescriptionOld = dgvPrivileges.SelectedRows[0].Cells["PRIVDESCR"].Value.ToString().Trim().Replace("'", "''");

                            if ((strURValue != strURValueOld) && (CheckPrivilege(strURValue)))
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Privilege already exists"), MSG_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                return isSuccess;
                            }
                            strSQL = "Update PRIVS Set URVALUE = '" + strURValue + "', PRIVDESCR = '" + strPrivDescr + "' WHERE URVALUE = '" + strURValueOld +"'";
                            if (db.ExecuteNonQuery(CommandType.Text, strSQL) > 0)
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Selected privilege updated"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                                isSuccess = true;
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Error occurred while updating selected privilege"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }
                        }
                    }
                    // Undoes the locks from btnAdd_Click; after a failure the form stays in ADD
                    // mode so the user can correct the entry and save again.
                    if (isSuccess == true)
                    {
                        dgvPrivileges.Enabled = true;
                        btnAdd.Enabled = true;
                        PrivilegeMode = PrivilegeMaster.MODE.EDIT.ToString();
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.H.ToString(), Error.LOG_TYPE.LOGS.ToString());
                }
                // An exception leaves isSuccess false, so btnSave_Click does not reload the grid.
                return isSuccess;
            }

            /// <summary>
            /// Returns true when the SELECT yields a value for an already quote-doubled key. An
            /// exception is logged and reported as false, the same as "not found", so the caller
            /// goes on to insert or update.
            /// </summary>
            private bool CheckPrivilege(string strURValue)
            {
                try
                {
                    string strSQL = "Select URVALUE FROM PRIVS WHERE URVALUE = '" + strURValue + "'";
                    if (db.ExecuteScalar(CommandType.Text, strSQL) != null)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.H.ToString(), Error.LOG_TYPE.LOGS.ToString());
                    return false;
                }
            }

            /// <summary>
            /// Deletes by the selected row's value and returns true when at least one row was
            /// removed; btnDeletePrivilege_Click only calls it when a row is selected.
            /// </summary>
            private bool DeletePrivilege()
            {
                string strURValue="";
                try
                {
                    if (dgvPrivileges.SelectedRows.Count > 0)
                    {
                        strURValue = dgvPrivileges.SelectedRows[0].Cells["URVALUE"].Value.ToString();
                    }

                    string strSQL = "Delete FROM PRIVS WHERE URVALUE = '" + strURValue.Replace("'", "''") + "'";
                    if (db.ExecuteNonQuery(CommandType.Text, strSQL) > 0) 
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.H.ToString(), Error.LOG_TYPE.LOGS.ToString());
                    return false;
                }
            }

        /// <summary>
        /// Keeps the text boxes in step with the grid; FillPrivilegeMasterGrid and btnCancel_Click
        /// both rely on selection changes reaching this handler.
        /// </summary>
        private void dgvPrivileges_SelectionChanged(object sender, EventArgs e)
        {
            DisplayPrivilegeMasterDetails();
        }

        /// <summary>
        /// Clearing the selection comes before emptying the boxes, so no selection event refills
        /// them afterwards. Disabling the grid stops a new selection from overwriting the new entry
        /// while in ADD mode.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            dgvPrivileges.ClearSelection();
            PrivilegeMode = PrivilegeMaster.MODE.ADD.ToString();
            btnAdd.Enabled = false;
            btnDeletePrivilege.Enabled=false;
            dgvPrivileges.Enabled = false;
            txtPrivDesc.Text = "";
            txtURValue.Text = "";
        }

        /// <summary>
        /// Both fields must be non-blank after trimming before SavePrivileges runs. The grid is
        /// reloaded only on success; by then the mode is EDIT, so the reload reselects the new or
        /// renamed row through txtURValue.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (txtURValue.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Privilege cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                txtURValue.Focus();
                return;
            }
            if (txtPrivDesc.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Description cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                txtPrivDesc.Focus();
                return;
            }
            if(SavePrivileges())
            {
                FillPrivilegeMasterGrid();
            }
        }

        /// <summary>
        /// Returns to EDIT mode and reloads the boxes from the first row, discarding unsaved edits.
        /// Delete is re-enabled only when the grid has rows.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            PrivilegeMode = PrivilegeMaster.MODE.EDIT.ToString();
            btnAdd.Enabled = true;
            dgvPrivileges.Enabled = true;
            if (dgvPrivileges.RowCount > 0)
            {
                dgvPrivileges.Rows[0].Selected = true;
                btnDeletePrivilege.Enabled = true;
            }
            DisplayPrivilegeMasterDetails();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks for confirmation showing the selected value. After a successful delete the reload
        /// finds no row matching the deleted value in the text box, so it selects no row
        /// explicitly.
        /// </summary>
        private void btnDeletePrivilege_Click(object sender, EventArgs e)
        {
            if (dgvPrivileges.SelectedRows.Count > 0)
            {
                if (MessageBox.Show(Localize.GetLocalText(0, "Delete privilege '" + dgvPrivileges.SelectedRows[0].Cells["URVALUE"].Value.ToString() + "'?"), MSG_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
                {
                    if (DeletePrivilege())
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Selected privilege deleted"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        FillPrivilegeMasterGrid();
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText(0, "Error while deleting the selected privilege"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            else
            {
                MessageBox.Show(Localize.GetLocalText(0, "No row selected"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Runs after the constructor has already filled the grid, so only captions are changed
        /// here.
        /// </summary>
        private void PrivilegeMaster_Load(object sender, EventArgs e)
        {
            RefreshGUI();
        }

        /// <summary>
        /// Replaces each designer caption with the text that Localize.GetLocalText returns for the
        /// given id and default text; the grid's column headers are localized separately in the
        /// SELECT aliases.
        /// </summary>
        private void RefreshGUI()
        {
            this.Text = Localize.GetLocalText(3935, "Privileges");
            lblURvalue.Text = Localize.GetLocalText(0, "URVALUE");
            lblPrivdescr.Text = Localize.GetLocalText(0, "PRIVDESCR");
            grpPrivilegeDetails.Text = Localize.GetLocalText(0, "Privilege Details");
            btnAdd.Text = Localize.GetLocalText(5708, "Add");
            btnSave.Text = Localize.GetLocalText(194, "Save");
            btnDeletePrivilege.Text = Localize.GetLocalText(555, "Delete");
            btnCancel.Text = Localize.GetLocalText(2, "Cancel");
            btnClose.Text = Localize.GetLocalText(346, "Close");
        }    
    }
 }
