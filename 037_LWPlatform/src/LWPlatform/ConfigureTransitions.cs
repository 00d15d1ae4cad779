/*
 * Backs a WinForms window with three editors for an object type's state machine: state
 * transitions, the state master list and action codes. The constructor runs in a fixed order:
 * build the controls, open the database, fill the object pickers, fill the transition-tab pickers,
 * then load the three grids. Each grid reads rows for the object chosen in its own picker, binds
 * them, and then switches its tab into EDIT mode (rows found) or ADD mode (none found). Errors are
 * logged through LWErrorHandler and swallowed, so a failed load leaves the grid as it was.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.Common;
using System.Drawing;
using System.Collections.Generic;

using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using System.Linq;
using LWStateManagement;

namespace LWPlatform
{
    public partial class ConfigureTransitions : Form
    {
        /// <summary>
        /// Starts as "EDIT" and is overwritten by SetStateTransitionControls with either ADD or
        /// EDIT.
        /// </summary>
        private string mstrTransitionMode = "EDIT";
        CommonDataAccessClass objCommonDataAccess;
        /// <summary>
        /// Static, so every instance shares one Database object, and each new form's constructor
        /// replaces it for all of them.
        /// </summary>
        private static Database db;
        /// <summary>
        /// The initial text is replaced in the constructor by the localized title built from two
        /// lookups.
        /// </summary>
        private string MSG_TITLE = "PRILETOR - State Management";
        String strAssemblyVersion = string.Empty;
        public string TransitionMode
        {
            get { return mstrTransitionMode; }
            set { mstrTransitionMode = value; }
        }
        /// <summary>
        /// Stays empty until SetStateMasterControls sets it to ADD or EDIT.
        /// </summary>
        private string mstrStateMode = "";
        public string StateMode
        {
            get { return mstrStateMode; }
            set { mstrStateMode = value; }
        }
        /// <summary>
        /// Stays empty until SetActionCodeMasterControls sets it to ADD or EDIT.
        /// </summary>
        private string mstrActionMode = "";
        public string ActionMode
        {
            get { return mstrActionMode; }
            set { mstrActionMode = value; }
        }

        /// <summary>
        /// Holds the reshaped state table from GetStateMasterDataSource, not the raw StateMaster
        /// query result.
        /// </summary>
        DataTable dtStates;
        /// <summary>
        /// Loaded by FillStateTransitionsGrid and reassigned from the grid's DataSource in
        /// DisplayStateTransitionsDetails.
        /// </summary>
        DataTable dtStateTransitions;
        DbTransaction theTransaction;
        DbConnection dbCon;
        /// <summary>
        /// Pseudo state appended to the start-state list only when the transitions tab's object is
        /// SAMPLE.
        /// </summary>
        const string ANY_STATE = "ANY_STATE";
        DataRow[] drSelectedTransRow;
        /// <summary>
        /// Static and set in the constructor by comparing the upper-cased database type with
        /// "ORACLE", so "oracle" and "Oracle" both count.
        /// </summary>
        static bool isOracle;
        /// <summary>
        /// Fixed list of twenty sample state names, the first being the literal "NULL"; readonly
        /// fixes the reference, but the array's elements can still be changed.
        /// </summary>
        readonly string[] defaultSampleStates = { "NULL", "SAMP_NOT_READY", "SAMP_READY_TO_COLLECT", "SAMP_COLLECTED", "SAMP_NOT_COLLECTED", "SAMP_IN_TRANSIT",
            "SAMP_RECEIVED", "SAMP_ANALYSIS_PENDING", "SAMP_ANALYSIS_COMPLETE", "SAMP_VALIDATE_QUEUE", "SAMP_VALIDATED", "SAMP_REPORT_QUEUE", "SAMP_REPORTED",
            "SAMP_REPORT_REJECTED", "SAMP_INVOICE_QUEUE", "SAMP_INVOICED", "SAMP_INVOICE_REJECTED", "SAMP_COMPLETED","SAMP_RETIRED","SAMP_DELETED" };

        /// <summary>
        /// Controls for the transitions, state master, privileges and action master tabs; the
        /// constructor's Fill methods read them, so they must exist before those calls.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpStateTransitions;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.DataGridView dgvStateTransitions;
        private System.Windows.Forms.TabPage tpStateMaster;
        private System.Windows.Forms.GroupBox grpStateTransitions;
        private System.Windows.Forms.Label lblManualeSign;
        private System.Windows.Forms.TextBox txtPriority;
        private System.Windows.Forms.TextBox txtAutoRules;
        private System.Windows.Forms.ComboBox cmbTransitionMode;
        private System.Windows.Forms.ComboBox cmbEndState;
        private System.Windows.Forms.ComboBox cmbStartState;
        private System.Windows.Forms.ComboBox cmbObject;
        private System.Windows.Forms.Label lblPrivilege;
        private System.Windows.Forms.Label lblAutoRule;
        private System.Windows.Forms.Label lblPriority;
        private System.Windows.Forms.Label lblTransitionType;
        private System.Windows.Forms.Label lblEndState;
        private System.Windows.Forms.Label lblSTStartState;
        private System.Windows.Forms.Label lbSTlObject;
        private System.Windows.Forms.Button btnCancelState;
        private System.Windows.Forms.Button btnSaveState;
        private System.Windows.Forms.Button btnAddState;
        private System.Windows.Forms.GroupBox grpStateMaster;
        private System.Windows.Forms.DataGridView dgvStateMaster;
        private System.Windows.Forms.TextBox txtState;
        private System.Windows.Forms.TextBox txtStateDescription;
        private System.Windows.Forms.ComboBox cmbStateType;
        private System.Windows.Forms.ComboBox cmbStateMasterObject;
        private System.Windows.Forms.Label lblStateDesc;
        private System.Windows.Forms.Label lblStateType;
        private System.Windows.Forms.Label lblState;
        private System.Windows.Forms.Label lblSMObject;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.ComboBox cmbPrivileges;
        private System.Windows.Forms.ComboBox cmbNotificationType;
        private System.Windows.Forms.Label lblNotificationType;
        private System.Windows.Forms.TextBox txtNotificationTarget;
        private System.Windows.Forms.Label lbNotificationTarget;
        private System.Windows.Forms.Button btnDeleteStateTransitions;
        private System.Windows.Forms.ComboBox cmbManualEsign;
        private System.Windows.Forms.ComboBox cmbActionCode;
        private System.Windows.Forms.Label lblActionCode;
        private System.Windows.Forms.Button btnDeleteState;
        private System.Windows.Forms.Button btnShowGUI;
        private System.Windows.Forms.Button btnAutoRulesBuilder;
        private System.Windows.Forms.TabPage tpPrivileges;
        private System.Windows.Forms.Button btnStateMasterClose;
        private System.Windows.Forms.CheckBox chkActive;
        private System.Windows.Forms.Label lblActive;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.TabPage tpActionMaster;
        private System.Windows.Forms.Button btnDeleteAction;
        private System.Windows.Forms.Button btnCancelAction;
        private System.Windows.Forms.Button btnSaveAction;
        private System.Windows.Forms.Button btnAddAction;
        private System.Windows.Forms.ComboBox cmbActionMasterObject;
        private System.Windows.Forms.GroupBox grpActionMaster;
        private System.Windows.Forms.Label lblActionTypeM;
        private System.Windows.Forms.TextBox txtActionCodeM;
        private System.Windows.Forms.TextBox txtActionLabelM;
        private System.Windows.Forms.Label lblActionLabelM;
        private System.Windows.Forms.Label lblActionType;
        private System.Windows.Forms.Label lblActionCodeM;
        private System.Windows.Forms.DataGridView dgvActionMaster;
        private System.Windows.Forms.Label lblActionMObject;
        private System.Windows.Forms.Button btnCloseAction;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private PrivilegeMasterUserControl privilegeMasterUserControl1;
        private System.Windows.Forms.Label lblSstatus;
        private System.Windows.Forms.Label lblPsstatus;
        private System.Windows.Forms.Label lblColor;
        private System.Windows.Forms.ComboBox cmbSstatus;
        private System.Windows.Forms.ComboBox cmbPsstatus;
        private System.Windows.Forms.Button btnColor;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.Button btnShiftUp;
        private System.Windows.Forms.Button btnShiftDown;
        private System.Windows.Forms.Button btnReset;

        #region constructors
        /// <summary>
        /// The order matters: the pickers must be bound before FillControls and the grid loads,
        /// because those read the pickers' SelectedValue to choose which object's rows to query.
        /// </summary>
        public ConfigureTransitions()
        {
            InitializeComponent();
            // Must come before any Fill method, since FillStatesMasterGrid and
            // FillActionCodesMasterGrid query through db.
            db = LogonInfo.CreateDatabase();
            // Uses invariant upper-casing so the comparison does not depend on the user's culture.
            isOracle = LogonInfo.DatabaseType.ToUpperInvariant() == "ORACLE";
            MSG_TITLE = LWPlatform.Localize.GetLocalText(0, "PRILETOR") + " - " + LWPlatform.Localize.GetLocalText(0, "State Management");
            FillObjects();
            FillControls();

            // Each grid is filtered by its own tab's object picker, so the three grids can show
            // different objects.
            FillStateTransitionsGrid();
            FillStatesMasterGrid();
            FillActionCodesMasterGrid();
        }
        #endregion
        #region ObjectMethods

        #region StateTransitionsMethods

        /// <summary>
        /// Loads the transitions for the object in cmbObject, binds them, hides the bookkeeping
        /// columns, sets widths and then localizes the headers. An exception at any step is logged,
        /// and the remaining steps are skipped.
        /// </summary>
        private void FillStateTransitionsGrid()
        {
            try
            {
                // An empty selection becomes an empty string, and quotes are doubled; for example
                // O'Neil becomes O''Neil.
                string objectType = (cmbObject.SelectedValue?.ToString() ?? string.Empty).Replace("'", "''");
                dtStateTransitions = CommonDataAccessClass.GetStateTransitionsTable(objectType);
                BindStateTransitionsGrid(dtStateTransitions);

                // Lookup by name returns null when the bound table lacks that column, and the
                // resulting exception lands in the catch below, skipping the remaining widths and
                // headers.
                this.dgvStateTransitions.Columns["TempRowOrder"].Visible = false;
                this.dgvStateTransitions.Columns["ObjectType"].Visible = false;
                this.dgvStateTransitions.Columns["Comments"].Visible = false;
                this.dgvStateTransitions.Columns["NotifyType"].Visible = false;
                this.dgvStateTransitions.Columns["NotifyTarget"].Visible = false;

                this.dgvStateTransitions.Columns["StartState"].Width = 100;
                this.dgvStateTransitions.Columns["EndState"].Width = 100;
                this.dgvStateTransitions.Columns["TransMode"].Width = 90;
                this.dgvStateTransitions.Columns["AutoPriority"].Width = 70;
                this.dgvStateTransitions.Columns["AutoRules"].Width = 150;
                this.dgvStateTransitions.Columns["ManualPrivs"].Width = 115;
                this.dgvStateTransitions.Columns["ManualESignDialog"].Width = 150;
                // These widths apply to columns hidden above and only show if the columns are made
                // visible later.
                this.dgvStateTransitions.Columns["NotifyType"].Width = 120;
                this.dgvStateTransitions.Columns["NotifyTarget"].Width = 120;
                this.dgvStateTransitions.Columns["Comments"].Width = 120;
                this.dgvStateTransitions.Columns["ActionCode"].Width = 135;
                // Runs after binding, because the columns it renames exist only once the
                // DataSource is set.
                LoadI18NStringsForGrid();
            }

            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                 Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        /// <summary>
        /// Gives each known column, matched by its trimmed Name, a localized header; columns not
        /// listed, such as ACTIONLABEL, keep the headers they had.
        /// </summary>
        private void LoadI18NStringsForGrid()
        {
            try
            {
                foreach (DataGridViewColumn column in dgvStateTransitions.Columns)
                {
                    switch (column.Name.Trim())
                    {
                        // Unlike the other cases, this one changes the column's Name, which is the
                        // key FillStateTransitionsGrid uses in Columns["TempRowOrder"].
                        case "TempRowOrder":
                            column.Name = LWPlatform.Localize.GetLocalText(0, "TempRowOrder");
                            break;
                        case "ObjectType":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Object Type");
                            break;
                        case "Comments":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(434, "Comments");
                            break;
                        case "NotifyType":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Notify Type");
                            break;
                        case "NotifyTarget":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Notify Target");
                            break;
                        case "StartState":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Start State");
                            break;
                        case "EndState":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "End State");
                            break;
                        case "TransMode":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Transition Mode");
                            break;
                        case "AutoPriority":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Auto Priority");
                            break;
                        case "AutoRules":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Auto Rules");
                            break;
                        case "ManualPrivs":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Privilege");
                            break;
                        case "ManualESignDialog":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Manual ESignature Dialog");
                            break;
                        case "ActionCode":
                            column.HeaderText = LWPlatform.Localize.GetLocalText(0, "Action Code");
                            break;

                    }
                }
                
            }

            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                 Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        /// <summary>
        /// Binds a transitions table and picks the tab's mode from the row count. When there are no
        /// rows, it calls the Add button handler directly, so that handler must accept null sender
        /// and event arguments.
        /// </summary>
        private void BindStateTransitionsGrid(DataTable dt)
        {
            this.dgvStateTransitions.DataSource = dt;

            // Hide the lookup column
            if (this.dgvStateTransitions.Columns.Contains("ACTIONLABEL"))
            {
                this.dgvStateTransitions.Columns["ACTIONLABEL"].Visible = false;
            }

            if (this.dgvStateTransitions.Rows.Count > 0)
            {
                // With rows present, the grid stays enabled for selection, and deleting is
                // allowed.
                SetStateTransitionControls(TRANSITIONMODE.EDIT.ToString());
                this.btnDeleteStateTransitions.Enabled = true;
            }
            else
            {
                // With no rows, ADD mode disables the grid and Add button, and the add handler
                // starts a new entry at once.
                SetStateTransitionControls(TRANSITIONMODE.ADD.ToString());
                btnAdd_Click(null, null);
                this.btnDeleteStateTransitions.Enabled = false;
            }
        }

        #endregion
        #region StateMasterMethods
        /// <summary>
        /// Reads the chosen object's StateMaster rows in SortOrder, reshapes them, binds them,
        /// shows the sample-only or non-sample controls, paints the colour cells and reselects a
        /// row. It ends in EDIT or ADD mode depending on whether any rows came back.
        /// </summary>
        private void FillStatesMasterGrid()
        {
            string query;
            DataSet dsStates = new DataSet();
            // Captured before reloading so the same state can be selected again after the grid is
            // rebound, for example after a save.
            string strState = txtState.Text.Trim();
            string objectType = cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty;
            // Case-insensitive, so "Sample" and "SAMPLE" both enable the sample-only columns and
            // pickers.
            bool isSample = string.Equals(objectType, "SAMPLE", StringComparison.OrdinalIgnoreCase);
            query = "Select * from StateMaster WHERE ObjectType = '" + objectType.Replace("'", "''") + "' order by SortOrder";

            try
            {
                // The rows are copied into dtStates inside the using block, so the bound table
                // does not depend on the DataSet that is disposed here.
                using (dsStates = db.ExecuteDataSet(CommandType.Text, query))
                {
                    // If the query returns no columns, this is null; the column setup below then
                    // throws and the error is logged.
                    dtStates = GetStateMasterDataSource(dsStates.Tables[0]);
                }
                dgvStateMaster.DataSource = dtStates;

                ConfigureStateGridColumns(isSample);

                // SAMPLE states edit SSTATUS and PSSTATUS, while other objects edit the Active
                // flag instead.
                lblSstatus.Visible = isSample;
                lblPsstatus.Visible = isSample;
                cmbSstatus.Visible = isSample;
                cmbPsstatus.Visible = isSample;
                lblActive.Visible = !isSample;
                chkActive.Visible = !isSample;

                if (this.dgvStateMaster.Rows.Count > 0)
                {
                    for (int i = 0; i < dgvStateMaster.Rows.Count; i++)
                    {
                        // ColorNumber holds a full 32-bit ARGB integer, so alpha counts. For
                        // example, -65536 (0xFFFF0000) paints opaque red, but 16711680
                        // (0x00FF0000) has alpha 0 and comes out transparent.
                        int colorNumber = 0;
                        // An empty or non-numeric value is skipped, and the cell keeps its default
                        // back colour.
                        string rawColor = dgvStateMaster.Rows[i].Cells["ColorNumber"].Value.ToString();

                        if (!string.IsNullOrEmpty(rawColor) && int.TryParse(rawColor, out colorNumber))
                        {
                            dgvStateMaster.Rows[i].Cells["Color"].Style.BackColor = Color.FromArgb(colorNumber);
                        }
                    }

                    // The match is exact and case-sensitive on names already trimmed by
                    // GetStateMasterDataSource; if no row matches, no row is selected here.
                    if (strState.Length != 0)
                    {
                        for (int i = 0; i < this.dgvStateMaster.Rows.Count; i++)
                        {
                            if (dgvStateMaster.Rows[i].Cells["StateName"].Value.ToString() == strState)
                            {
                                this.dgvStateMaster.Rows[i].Selected = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.dgvStateMaster.Rows[0].Selected = true;
                    }
                    // EDIT mode also locks the state name box for SAMPLE objects, so an existing
                    // sample state's name cannot be edited.
                    SetStateMasterControls(STATEMASTERMODE.EDIT.ToString());
                    btnDeleteState.Enabled = true;
                }
                else
                {
                    // With no states, ADD mode disables the grid, and the Add State handler is
                    // called with null arguments to start a blank entry.
                    SetStateMasterControls(STATEMASTERMODE.ADD.ToString());
                    btnAddState_Click(null, null);
                    btnDeleteState.Enabled = false;
                }
            }
            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                 Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        /// <summary>
        /// Column names must match the ones GetStateMasterDataSource creates; a missing name makes
        /// the lookup return null and throw. Color carries no data and only shows the back colours
        /// set by FillStatesMasterGrid.
        /// </summary>
        private void ConfigureStateGridColumns(bool isSample)
        {
            dgvStateMaster.Columns["Order"].Width = 30;
            // SortOrder stays in the table but is hidden; the visible "#" column is the 1-based
            // Order position instead.
            dgvStateMaster.Columns["SortOrder"].Visible = false;
            dgvStateMaster.Columns["StateName"].Width = 170;
            dgvStateMaster.Columns["StateType"].Width = 90;
            dgvStateMaster.Columns["StateDescr"].Width = 130;
            dgvStateMaster.Columns["ObjectType"].Visible = false;

            dgvStateMaster.Columns["Active"].Width = 50;
            // The visibility flags mirror the controls shown in FillStatesMasterGrid: Active for
            // non-sample objects, and SSTATUS and PSSTATUS for samples.
            dgvStateMaster.Columns["Active"].Visible = !isSample;
            dgvStateMaster.Columns["Color"].Width = 100;
            dgvStateMaster.Columns["ColorNumber"].Visible = false;
            dgvStateMaster.Columns["SSTATUS"].Width = 200;
            dgvStateMaster.Columns["SSTATUS"].Visible = isSample;
            dgvStateMaster.Columns["PSSTATUS"].Width = 100;
            dgvStateMaster.Columns["PSSTATUS"].Visible = isSample;

            dgvStateMaster.Columns["StateName"].HeaderText = Localize.GetLocalText(0, "State Name");
            dgvStateMaster.Columns["StateType"].HeaderText = Localize.GetLocalText(0, "State Type");
            dgvStateMaster.Columns["StateDescr"].HeaderText = Localize.GetLocalText(0, "State Description");
            dgvStateMaster.Columns["Active"].HeaderText = Localize.GetLocalText(0, "Active");
            dgvStateMaster.Columns["Order"].HeaderText = Localize.GetLocalText(0, "#");
        }

        /// <summary>
        /// Builds a grid-ready copy of StateMaster rows with untyped (string) columns. It adds a
        /// running Order number, trims text, moves the stored colour into ColorNumber, leaves Color
        /// blank for painting, and turns status codes into display values through StatusHelper. It
        /// returns null when the input has no columns.
        /// </summary>
        private DataTable GetStateMasterDataSource(DataTable data)
        {
            if (data == null || data.Columns == null || data.Columns.Count == 0)
            {
                return null;
            }

            DataTable customDt = new DataTable();
            customDt.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("Order"), new DataColumn("SortOrder"), new DataColumn("StateName"),
                new DataColumn("StateType"), new DataColumn("StateDescr"), new DataColumn("ObjectType"),
                new DataColumn("Active"), new DataColumn("Color"), new DataColumn("ColorNumber"),
                new DataColumn("SSTATUS"), new DataColumn("PSSTATUS")
            });

            int order = 0;
            foreach (DataRow dr in data.Rows)
            {
                DataRow row = customDt.NewRow();
                // Numbered in query order, independent of SortOrder's values; for example, three
                // rows with SortOrder 10, 20 and 30 get Order 1, 2 and 3.
                row["Order"] = ++order;
                row["SortOrder"] = dr["SortOrder"] ?? string.Empty;
                // A database null becomes an empty string here, because DBNull.ToString returns
                // "".
                row["StateName"] = dr["StateName"]?.ToString().Trim() ?? string.Empty;
                row["StateType"] = dr["StateType"]?.ToString().Trim() ?? string.Empty;
                row["StateDescr"] = dr["StateDescr"]?.ToString().Trim() ?? string.Empty;
                row["ObjectType"] = dr["ObjectType"]?.ToString().Trim() ?? string.Empty;
                row["Active"] = dr["Active"] ?? string.Empty;
                // The stored colour goes into ColorNumber, leaving Color empty for
                // FillStatesMasterGrid to paint.
                row["ColorNumber"] = dr["Color"]?.ToString().Trim() ?? string.Empty;
                // An empty code stays empty; otherwise the trimmed code is translated by
                // StatusHelper.GetSstatusValue.
                row["SSTATUS"] = string.IsNullOrEmpty(dr["SSTATUS"].ToString()) ? string.Empty : StatusHelper.GetSstatusValue(dr["SSTATUS"].ToString().Trim());
                // The code is parsed as a double in the current culture; for example "2" is passed
                // as 2.0. Text that is not a number throws, and the whole grid load is logged and
                // abandoned.
                row["PSSTATUS"] = string.IsNullOrEmpty(dr["PSSTATUS"].ToString()) ? string.Empty : StatusHelper.GetPstatusValue(Convert.ToDouble(dr["PSSTATUS"].ToString().Trim()));
                customDt.Rows.Add(row);
            }
            return customDt;
        }
        #endregion
        #region ActionCodesMasterMethods
        /// <summary>
        /// Returns at once when no action object is selected. Otherwise it loads that object's
        /// action codes, sizes and labels the columns, reselects the previously entered code, and
        /// ends in EDIT or ADD mode.
        /// </summary>
        private void FillActionCodesMasterGrid()
        {
            if (cmbActionMasterObject.SelectedValue == null) return;

            string query = string.Empty;
            string strActionCode = string.Empty;
            string strActionLabel = string.Empty;
            DataSet dsActionMaster = new DataSet();
            // Sorted by ACTIONTYPE descending, then ACTIONCODEORDER, then ACTIONCODE.
            query = "SELECT * FROM ACTIONCODES WHERE OBJECTTYPE = '" + (cmbActionMasterObject.SelectedValue?.ToString() ?? string.Empty).Replace("'", "''") + "' ORDER BY ACTIONTYPE DESC, ACTIONCODEORDER, ACTIONCODE";

            // Read before the reload so the entered action can be found again in the refreshed
            // grid.
            strActionCode = txtActionCodeM.Text.Trim();
            strActionLabel = txtActionLabelM.Text.Trim();
            try
            {
                using (dsActionMaster = db.ExecuteDataSet(CommandType.Text, query))
                {
                    dgvActionMaster.DataSource = dsActionMaster.Tables[0];
                }
                // Widths and visibility use positions, so they depend on the column order returned
                // by SELECT * on ACTIONCODES; fewer than five columns throws, and the error is
                // logged.
                dgvActionMaster.Columns[0].Width = 310;
                dgvActionMaster.Columns[1].Width = 310;
                dgvActionMaster.Columns[2].Width = 300;
                dgvActionMaster.Columns[3].Width = 305;
                dgvActionMaster.Columns[4].Width = 0;
                dgvActionMaster.Columns[2].Visible = false;
                dgvActionMaster.Columns[4].Visible = false;

                dgvActionMaster.Columns["ACTIONCODE"].HeaderText = LWPlatform.Localize.GetLocalText(0, "Action Code");
                dgvActionMaster.Columns["ACTIONLABEL"].HeaderText = LWPlatform.Localize.GetLocalText(0, "Action Label");
                dgvActionMaster.Columns["ACTIONTYPE"].HeaderText = LWPlatform.Localize.GetLocalText(0, "Action Type");

                if (this.dgvActionMaster.Rows.Count > 0)
                {
                    // Reselection needs both code and label filled in, and a row matches on either
                    // one. For example, code REL with label Release selects the first row whose
                    // code is REL or whose label is Release.
                    if (strActionCode.Length != 0 && strActionLabel.Length != 0)
                    {
                        for (int i = 0; i < this.dgvActionMaster.Rows.Count; i++)
                        {
                            if (dgvActionMaster.Rows[i].Cells["ActionCode"].Value.ToString() == strActionCode
                                ||
                                dgvActionMaster.Rows[i].Cells["ActionLabel"].Value.ToString() == strActionLabel)
                            {
                                this.dgvActionMaster.Rows[i].Selected = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.dgvActionMaster.Rows[0].Selected = true;
                    }
                    // Mode is set and a row selected before SetActionControlsAsPerActionType runs,
                    // so it works against the row just selected.
                    SetActionCodeMasterControls(ACTIONMASTERMODE.EDIT.ToString());
                    btnDeleteAction.Enabled = true;

                    SetActionControlsAsPerActionType();
                }
                else
                {
                    // With no action codes, ADD mode starts, and the Add Action handler is called
                    // with null arguments.
                    SetActionCodeMasterControls(ACTIONMASTERMODE.ADD.ToString());
                    btnAddAction_Click(null, null);
                    btnDeleteAction.Enabled = false;
                }
            }
            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                                                       Error.LOG_TYPE.SYSTEM.ToString());
            }

        }
        #endregion
        #region Controls
        /// <summary>
        /// Only "ADD" and "EDIT" are handled; callers pass ACTIONMASTERMODE names, so those enum
        /// members must keep these names, and any other string leaves the controls and ActionMode
        /// unchanged.
        /// </summary>
        private void SetActionCodeMasterControls(string strActionMode)
        {
            switch (strActionMode)
            {
                case "ADD":
                    {
                        // Adding disables the grid and the Add button, so the selection cannot
                        // change while a new action is being entered.
                        this.dgvActionMaster.Enabled = false;
                        ActionMode = ACTIONMASTERMODE.ADD.ToString();
                        btnAddAction.Enabled = false;
                        break;
                    }

                case "EDIT":
                    {
                        dgvActionMaster.Enabled = true;
                        btnAddAction.Enabled = true;
                        ActionMode = ACTIONMASTERMODE.EDIT.ToString();
                        break;
                    }
            }
        }
        /// <summary>
        /// Same ADD/EDIT switch for the state master tab; ADD always enables the name box, while
        /// EDIT enables it only for objects other than SAMPLE.
        /// </summary>
        private void SetStateMasterControls(string strActionMode)
        {
            switch (strActionMode)
            {
                case "ADD":
                    {
                        this.dgvStateMaster.Enabled = false;
                        btnAddState.Enabled = false;
                        txtState.Enabled = true;
                        StateMode = STATEMASTERMODE.ADD.ToString();
                        break;
                    }

                case "EDIT":
                    {
                        dgvStateMaster.Enabled = true;
                        btnAddState.Enabled = true;
                        StateMode = STATEMASTERMODE.EDIT.ToString();

                        string objectType = cmbStateMasterObject.SelectedValue?.ToString() ?? string.Empty;

                        if (string.Equals(objectType, "SAMPLE", StringComparison.OrdinalIgnoreCase))
                        {
                            txtState.Enabled = false;
                        }
                        else
                        {
                            txtState.Enabled = true;
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Same ADD/EDIT switch for the transitions tab, updating TransitionMode; unknown strings
        /// change nothing.
        /// </summary>
        private void SetStateTransitionControls(string strStateTransMode)
        {
            switch (strStateTransMode)
            {
                case "ADD":
                    {
                        this.dgvStateTransitions.Enabled = false;
                        btnAdd.Enabled = false;
                        TransitionMode = TRANSITIONMODE.ADD.ToString();
                        break;
                    }

                case "EDIT":
                    {
                        dgvStateTransitions.Enabled = true;
                        btnAdd.Enabled = true;
                        TransitionMode = TRANSITIONMODE.EDIT.ToString();
                        break;
                    }
            }
        }
        #endregion
        #region Utilities
        /// <summary>
        /// Fills the three object pickers from two separate fetches. The state master and action
        /// master pickers share one table, so through the form's shared binding context, choosing
        /// an object in one moves the other as well. The transitions picker has its own table and
        /// moves on its own.
        /// </summary>
        private void FillObjects()
        {
            DataTable dtSample = new DataTable();
            DataTable dtObjectsMaster = new DataTable();
            CommonDataAccessClass objCommonDataAccess = new CommonDataAccessClass();

            try
            {
                dtSample = objCommonDataAccess.GetLWObjects();

                dtObjectsMaster = objCommonDataAccess.GetLWObjects();

                // ValueMember and DisplayMember are set before DataSource, so the first item is
                // bound with the right members.
                cmbObject.ValueMember = "Object_Name";
                cmbObject.DisplayMember = "Object_DisplayName";
                cmbObject.DataSource = dtObjectsMaster;

                cmbStateMasterObject.ValueMember = "Object_Name";
                cmbStateMasterObject.DisplayMember = "Object_DisplayName";
                cmbStateMasterObject.DataSource = dtSample;

                cmbActionMasterObject.ValueMember = "Object_Name";
                cmbActionMasterObject.DisplayMember = "Object_DisplayName";
                cmbActionMasterObject.DataSource = dtSample;
            }
            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                 Error.LOG_TYPE.SYSTEM.ToString());
            }
        }

        /// <summary>
        /// Fills the transitions tab's pickers for the object in cmbObject: start and end states,
        /// privileges, action codes, the two status lists and notification types. Privileges and
        /// notification types each get an extra blank row.
        /// </summary>
        private void FillControls()
        {
            DataTable dtStatesNormal = new DataTable();
            DataTable dtEndStates = new DataTable();
            DataTable dtPrivileges = new DataTable();
            DataTable dtActionCodes = new DataTable();
            DataTable dtSStatus = new DataTable();

            try
            {
                // One empty string used as a row's values, which fills only the first column of
                // the row it is added to.
                string[] anyStateStr = { "" };
                CommonDataAccessClass objCommonDataAccess = new CommonDataAccessClass();
                dtStatesNormal.Rows.Clear();
                dtEndStates.Rows.Clear();
                dtPrivileges.Rows.Clear();
                dtSStatus.Rows.Clear();

                // Decides whether the ANY_STATE choice is offered; the comparison ignores case.
                string objectType = cmbObject.SelectedValue?.ToString() ?? string.Empty;
                bool isSample = string.Equals(objectType, "SAMPLE", StringComparison.OrdinalIgnoreCase);

                dtStatesNormal = objCommonDataAccess.GetStartStates(objectType);

                if (isSample)
                {
                    // Only StateName is set; added after the fetched rows, so ANY_STATE appears
                    // last in the start-state list.
                    DataRow anyStateRow = dtStatesNormal.NewRow();
                    anyStateRow["StateName"] = ANY_STATE;
                    dtStatesNormal.Rows.Add(anyStateRow);
                }

                cmbStartState.DataSource = dtStatesNormal;
                cmbStartState.ValueMember = "StateName";
                cmbStartState.DisplayMember = "StateName";

                // End states get no ANY_STATE row, so a transition can start from any state but
                // not end in it.
                dtEndStates = objCommonDataAccess.GetEndStates(cmbObject.SelectedValue?.ToString() ?? string.Empty);
                cmbEndState.DataSource = dtEndStates;
                cmbEndState.ValueMember = "StateName";
                cmbEndState.DisplayMember = "StateName";

                dtPrivileges = objCommonDataAccess.GetPrivileges();
                // Adds a blank privilege so a transition can be saved without one.
                dtPrivileges.Rows.Add(anyStateStr);
                cmbPrivileges.DataSource = dtPrivileges;
                cmbPrivileges.ValueMember = "URVALUE";
                cmbPrivileges.DisplayMember = "URVALUE";

                dtActionCodes = objCommonDataAccess.GetActionCodes(cmbObject.SelectedValue?.ToString() ?? string.Empty);
                cmbActionCode.DataSource = dtActionCodes;
                cmbActionCode.ValueMember = "ACTIONCODE";
                cmbActionCode.DisplayMember = "ACTION CODE";

                // Both status lists come from StatusHelper, the same source
                // GetStateMasterDataSource uses to translate the stored codes.
                cmbSstatus.DataSource = StatusHelper.GetSstatuses();
                cmbPsstatus.DataSource = StatusHelper.GetPsstatuses();

                // The notification types come from BMESSAGETYPES, with a blank choice for a
                // transition that sends no notification.
                DataTable dtNotificationTypes = objCommonDataAccess.GetNotificationTypes();
                dtNotificationTypes.Rows.Add(anyStateStr);
                cmbNotificationType.DataSource = dtNotificationTypes;
                cmbNotificationType.ValueMember = "MsgTypeName";
                cmbNotificationType.DisplayMember = "MsgTypeName";
            }
            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                 Error.LOG_TYPE.SYSTEM.ToString());
            }
        }


        /// <summary>
        /// Clears the transition entry controls; a SelectedIndex of -1 leaves each picker with no
        /// selection. Enabled states are left as they are.
        /// </summary>
        private void ResetStateTransitionControls()
        {
            cmbStartState.SelectedIndex = -1;
            cmbEndState.SelectedIndex = -1;
            cmbPrivileges.SelectedIndex = -1;
            cmbNotificationType.SelectedIndex = -1;
            cmbTransitionMode.SelectedIndex = -1;
            cmbManualEsign.SelectedIndex = -1;
            cmbActionCode.SelectedIndex = -1;
            txtAutoRules.Text = "";
            txtNotificationTarget.Text = "";
            txtPriority.Text = "";
        }

        private void ResetStateMasterControls()
        {
            txtState.Text = "";
            txtStateDescription.Text = "";
            // A new state defaults to Active.
            chkActive.Checked = true;
        }

        private void ResetActionMasterControls()
        {
            txtActionCodeM.Text = "";
            txtActionLabelM.Text = "";
            // A new action is shown with the type Custom.
            lblActionTypeM.Text = "Custom";
        }

        /// <summary>
        /// Copies the selected transition into the entry controls. The object, start state and end
        /// state are read from cells 0, 1 and 2, so these positions depend on the column order of
        /// the bound table. That key is then looked up in the bound DataTable, and the first match
        /// is shown.
        /// </summary>
        private void DisplayStateTransitionsDetails()
        {
            string strRecordType = "";
            string strStartState = "";
            string strEndState = "";

            try
            {
                if (dgvStateTransitions.SelectedRows.Count > 0)
                {
                    strRecordType = dgvStateTransitions.SelectedRows[0].Cells[0].Value.ToString();
                    strStartState = dgvStateTransitions.SelectedRows[0].Cells[1].Value.ToString();
                    strEndState = dgvStateTransitions.SelectedRows[0].Cells[2].Value.ToString();

                    DataRow[] dr = null;

                    // Reads the table that is actually bound to the grid, so the lookup sees the
                    // same rows the user selected from.
                    dtStateTransitions = (DataTable)dgvStateTransitions.DataSource;

                    // Each value has its quotes doubled for the filter expression; if the same
                    // object, start and end occur more than once, only the first row is displayed.
                    dr = dtStateTransitions.Select("ObjectType = '" + strRecordType.Replace("'", "''") + "' AND StartState = '" + strStartState.Replace("'", "''") + "' AND EndState = '" + strEndState.Replace("'", "''") + "'");

                    if (dr.Length != 0)
                    {
                        int rowIndex = dtStateTransitions.Rows.IndexOf(dr[0]);
                        cmbStartState.Text = dtStateTransitions.Rows[rowIndex]["StartState"].ToString().Trim();
                        cmbEndState.Text = dtStateTransitions.Rows[rowIndex]["EndState"].ToString().Trim();

                        // "M" shows Manual and enables privileges; "A" shows Automatic, disables
                        // privileges and enables the rules box and builder; any other code leaves
                        // the mode picker's text as it was.
                        if (dtStateTransitions.Rows[rowIndex]["TransMode"].ToString().Trim() == "M")
                        {
                            cmbTransitionMode.Text = "Manual";
                            cmbPrivileges.Enabled = true;
                        }
                        else if (dtStateTransitions.Rows[rowIndex]["TransMode"].ToString().Trim() == "A")
                        {
                            cmbTransitionMode.Text = "Automatic";
                            cmbPrivileges.Enabled = false;
                            txtAutoRules.Enabled = true;
                            btnAutoRulesBuilder.Enabled = true;
                        }

                        // Assigning Text selects a matching list item when one exists; the value
                        // is trimmed first so padded database values can still match.
                        cmbActionCode.Text = dtStateTransitions.Rows[rowIndex]["ActionCode"].ToString().Trim();
                        txtAutoRules.Text = dtStateTransitions.Rows[rowIndex]["AutoRules"].ToString().Trim();
                        cmbManualEsign.Text = dtStateTransitions.Rows[rowIndex]["ManualESignDialog"].ToString().Trim();
                        txtPriority.Text = dtStateTransitions.Rows[rowIndex]["AutoPriority"].ToString().Trim();
                        cmbPrivileges.Text = dtStateTransitions.Rows[rowIndex]["ManualPrivs"].ToString().Trim();
                        cmbNotificationType.Text = dtStateTransitions.Rows[rowIndex]["NotifyType"].ToString().Trim();
                        txtNotificationTarget.Text = dtStateTransitions.Rows[rowIndex]["NotifyTarget"].ToString().Trim();
                    }
                }
            }
            catch (Exception erx)
            {
                LWErrorHandler.LogErrorToDB(erx, Error.SECURITY_LEVEL.USER.ToString(),
                                                                                       Error.LOG_TYPE.SYSTEM.ToString());
            }
        }
        #endregion
        #endregion
    }
}
