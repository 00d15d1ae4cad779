namespace LWPlatform
{
    using System.Drawing;
    using System.Windows.Forms;

    public partial class ConfigureTransitions
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Layout of the four tabs: state transitions, state master, action codes and privileges.
        /// Each tab holds its object combo, its grid, a group with the edit controls and a row of
        /// buttons, stacked in a TableLayoutPanel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpStateTransitions = new System.Windows.Forms.TabPage();
            this.tpStateMaster = new System.Windows.Forms.TabPage();
            this.tpActionMaster = new System.Windows.Forms.TabPage();
            this.tpPrivileges = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel11 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel12 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel13 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel14 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel15 = new System.Windows.Forms.TableLayoutPanel();
            this.dgvStateTransitions = new System.Windows.Forms.DataGridView();
            this.dgvStateMaster = new System.Windows.Forms.DataGridView();
            this.dgvActionMaster = new System.Windows.Forms.DataGridView();
            this.grpStateTransitions = new System.Windows.Forms.GroupBox();
            this.grpStateMaster = new System.Windows.Forms.GroupBox();
            this.grpActionMaster = new System.Windows.Forms.GroupBox();
            this.lbSTlObject = new System.Windows.Forms.Label();
            this.lblSTStartState = new System.Windows.Forms.Label();
            this.lblEndState = new System.Windows.Forms.Label();
            this.lblTransitionType = new System.Windows.Forms.Label();
            this.lblActionCode = new System.Windows.Forms.Label();
            this.lblPriority = new System.Windows.Forms.Label();
            this.lblPrivilege = new System.Windows.Forms.Label();
            this.lblAutoRule = new System.Windows.Forms.Label();
            this.lblManualeSign = new System.Windows.Forms.Label();
            this.lblNotificationType = new System.Windows.Forms.Label();
            this.lbNotificationTarget = new System.Windows.Forms.Label();
            this.lblSMObject = new System.Windows.Forms.Label();
            this.lblState = new System.Windows.Forms.Label();
            this.lblStateType = new System.Windows.Forms.Label();
            this.lblStateDesc = new System.Windows.Forms.Label();
            this.lblActive = new System.Windows.Forms.Label();
            this.lblSstatus = new System.Windows.Forms.Label();
            this.lblPsstatus = new System.Windows.Forms.Label();
            this.lblColor = new System.Windows.Forms.Label();
            this.lblActionMObject = new System.Windows.Forms.Label();
            this.lblActionCodeM = new System.Windows.Forms.Label();
            this.lblActionLabelM = new System.Windows.Forms.Label();
            this.lblActionType = new System.Windows.Forms.Label();
            this.lblActionTypeM = new System.Windows.Forms.Label();
            this.cmbObject = new System.Windows.Forms.ComboBox();
            this.cmbStartState = new System.Windows.Forms.ComboBox();
            this.cmbEndState = new System.Windows.Forms.ComboBox();
            this.cmbTransitionMode = new System.Windows.Forms.ComboBox();
            this.cmbActionCode = new System.Windows.Forms.ComboBox();
            this.cmbPrivileges = new System.Windows.Forms.ComboBox();
            this.cmbManualEsign = new System.Windows.Forms.ComboBox();
            this.cmbNotificationType = new System.Windows.Forms.ComboBox();
            this.cmbStateMasterObject = new System.Windows.Forms.ComboBox();
            this.cmbStateType = new System.Windows.Forms.ComboBox();
            this.cmbSstatus = new System.Windows.Forms.ComboBox();
            this.cmbPsstatus = new System.Windows.Forms.ComboBox();
            this.cmbActionMasterObject = new System.Windows.Forms.ComboBox();
            this.txtPriority = new System.Windows.Forms.TextBox();
            this.txtAutoRules = new System.Windows.Forms.TextBox();
            this.txtNotificationTarget = new System.Windows.Forms.TextBox();
            this.txtState = new System.Windows.Forms.TextBox();
            this.txtStateDescription = new System.Windows.Forms.TextBox();
            this.txtActionCodeM = new System.Windows.Forms.TextBox();
            this.txtActionLabelM = new System.Windows.Forms.TextBox();
            this.chkActive = new System.Windows.Forms.CheckBox();
            this.btnShowGUI = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnAutoRulesBuilder = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnDeleteStateTransitions = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnValidate = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnShiftUp = new System.Windows.Forms.Button();
            this.btnShiftDown = new System.Windows.Forms.Button();
            this.btnColor = new System.Windows.Forms.Button();
            this.btnAddState = new System.Windows.Forms.Button();
            this.btnSaveState = new System.Windows.Forms.Button();
            this.btnDeleteState = new System.Windows.Forms.Button();
            this.btnCancelState = new System.Windows.Forms.Button();
            this.btnStateMasterClose = new System.Windows.Forms.Button();
            this.btnAddAction = new System.Windows.Forms.Button();
            this.btnSaveAction = new System.Windows.Forms.Button();
            this.btnDeleteAction = new System.Windows.Forms.Button();
            this.btnCancelAction = new System.Windows.Forms.Button();
            this.btnCloseAction = new System.Windows.Forms.Button();
            this.privilegeMasterUserControl1 = new LWPlatform.PrivilegeMasterUserControl();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStateTransitions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStateMaster)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvActionMaster)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tpStateTransitions.SuspendLayout();
            this.tpStateMaster.SuspendLayout();
            this.tpActionMaster.SuspendLayout();
            this.tpPrivileges.SuspendLayout();
            this.SuspendLayout();
            // 
            // labels
            // 
            SetLabel(this.lbSTlObject, "lbSTlObject", "Object");
            SetLabel(this.lblSTStartState, "lblSTStartState", "Start State");
            SetLabel(this.lblEndState, "lblEndState", "End State");
            SetLabel(this.lblTransitionType, "lblTransitionType", "Transition Mode");
            SetLabel(this.lblActionCode, "lblActionCode", "Action Code");
            SetLabel(this.lblPriority, "lblPriority", "Auto Priority");
            SetLabel(this.lblPrivilege, "lblPrivilege", "Privilege");
            SetLabel(this.lblAutoRule, "lblAutoRule", "Auto Rules");
            SetLabel(this.lblManualeSign, "lblManualeSign", "Manual ESignature Dialog");
            SetLabel(this.lblNotificationType, "lblNotificationType", "Notify Type");
            SetLabel(this.lbNotificationTarget, "lbNotificationTarget", "Notify Target");
            SetLabel(this.lblSMObject, "lblSMObject", "Object");
            SetLabel(this.lblState, "lblState", "State");
            SetLabel(this.lblStateType, "lblStateType", "State Type");
            SetLabel(this.lblStateDesc, "lblStateDesc", "State Description");
            SetLabel(this.lblActive, "lblActive", "Active");
            SetLabel(this.lblSstatus, "lblSstatus", "SStatus");
            SetLabel(this.lblPsstatus, "lblPsstatus", "PSStatus");
            SetLabel(this.lblColor, "lblColor", "Color");
            SetLabel(this.lblActionMObject, "lblActionMObject", "Object");
            SetLabel(this.lblActionCodeM, "lblActionCodeM", "Action Code");
            SetLabel(this.lblActionLabelM, "lblActionLabelM", "Action Label");
            SetLabel(this.lblActionType, "lblActionType", "Action Type");
            SetLabel(this.lblActionTypeM, "lblActionTypeM", "Custom");
            // 
            // combos: the object combos and the lookups are filled from the database; the fixed
            // lists hold the values the data access and the workflow engine compare against.
            // 
            SetCombo(this.cmbObject, "cmbObject");
            SetCombo(this.cmbStartState, "cmbStartState");
            SetCombo(this.cmbEndState, "cmbEndState");
            SetCombo(this.cmbTransitionMode, "cmbTransitionMode");
            this.cmbTransitionMode.Items.AddRange(new object[] { "Manual", "Automatic" });
            SetCombo(this.cmbActionCode, "cmbActionCode");
            SetCombo(this.cmbPrivileges, "cmbPrivileges");
            SetCombo(this.cmbManualEsign, "cmbManualEsign");
            this.cmbManualEsign.Items.AddRange(new object[] { "", "DEFAULT", "AUTHENTICATION", "DEFAULT WITH AUTHENTICATION" });
            SetCombo(this.cmbNotificationType, "cmbNotificationType");
            SetCombo(this.cmbStateMasterObject, "cmbStateMasterObject");
            SetCombo(this.cmbStateType, "cmbStateType");
            this.cmbStateType.Items.AddRange(new object[] { "NULL", "PERSISTED", "TRANSIENT", "RETIRED" });
            SetCombo(this.cmbSstatus, "cmbSstatus");
            SetCombo(this.cmbPsstatus, "cmbPsstatus");
            SetCombo(this.cmbActionMasterObject, "cmbActionMasterObject");
            this.cmbObject.SelectedValueChanged += new System.EventHandler(this.cmbObject_SelectedValueChanged);
            this.cmbStartState.SelectedIndexChanged += new System.EventHandler(this.cmbStartState_SelectedIndexChanged);
            this.cmbTransitionMode.SelectedIndexChanged += new System.EventHandler(this.cmbTransitionMode_SelectedIndexChanged);
            this.cmbActionCode.SelectedIndexChanged += new System.EventHandler(this.cmbActionCode_SelectedIndexChanged);
            this.cmbStateMasterObject.SelectedValueChanged += new System.EventHandler(this.cmbStateMasterObject_SelectedValueChanged);
            this.cmbActionMasterObject.SelectedValueChanged += new System.EventHandler(this.cmbActionMasterObject_SelectedValueChanged);
            // 
            // text boxes and check box
            // 
            SetTextBox(this.txtPriority, "txtPriority");
            this.txtPriority.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPriority_KeyPress);
            SetTextBox(this.txtAutoRules, "txtAutoRules");
            SetTextBox(this.txtNotificationTarget, "txtNotificationTarget");
            SetTextBox(this.txtState, "txtState");
            SetTextBox(this.txtStateDescription, "txtStateDescription");
            SetTextBox(this.txtActionCodeM, "txtActionCodeM");
            SetTextBox(this.txtActionLabelM, "txtActionLabelM");
            this.chkActive.AutoSize = true;
            this.chkActive.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkActive.Name = "chkActive";
            this.chkActive.Checked = true;
            // 
            // buttons
            // 
            SetButton(this.btnShowGUI, "btnShowGUI", "Graphical WFA", this.btnShowGUI_Click);
            SetButton(this.btnExport, "btnExport", "Export", this.btnExport_Click);
            SetButton(this.btnImport, "btnImport", "Import", this.btnImport_Click);
            SetButton(this.btnReset, "btnReset", "Reset", this.btnReset_Click);
            SetButton(this.btnAutoRulesBuilder, "btnAutoRulesBuilder", "...", this.btnAutoRulesBuilder_Click);
            this.btnAutoRulesBuilder.Size = new System.Drawing.Size(30, 23);
            SetButton(this.btnAdd, "btnAdd", "Add", this.btnAdd_Click);
            SetButton(this.btnSave, "btnSave", "Save", this.btnSave_Click);
            SetButton(this.btnDeleteStateTransitions, "btnDeleteStateTransitions", "Delete", this.btnDeleteStateTransitions_Click);
            SetButton(this.btnCancel, "btnCancel", "Cancel", this.btnCancel_Click);
            SetButton(this.btnValidate, "btnValidate", "Validate All", this.btnValidate_Click);
            SetButton(this.btnClose, "btnClose", "Close", this.btnClose_Click);
            SetButton(this.btnShiftUp, "btnShiftUp", "Up", this.btnShiftUp_Click);
            SetButton(this.btnShiftDown, "btnShiftDown", "Down", this.btnShiftDown_Click);
            SetButton(this.btnColor, "btnColor", "", this.btnColor_Click);
            SetButton(this.btnAddState, "btnAddState", "Add", this.btnAddState_Click);
            SetButton(this.btnSaveState, "btnSaveState", "Save", this.btnSaveState_Click);
            SetButton(this.btnDeleteState, "btnDeleteState", "Delete", this.btnDeleteState_Click);
            SetButton(this.btnCancelState, "btnCancelState", "Cancel", this.btnCancelState_Click);
            SetButton(this.btnStateMasterClose, "btnStateMasterClose", "Close", this.btnStateMasterClose_Click);
            SetButton(this.btnAddAction, "btnAddAction", "Add", this.btnAddAction_Click);
            SetButton(this.btnSaveAction, "btnSaveAction", "Save", this.btnSaveAction_Click);
            SetButton(this.btnDeleteAction, "btnDeleteAction", "Delete", this.btnDeleteAction_Click);
            SetButton(this.btnCancelAction, "btnCancelAction", "Cancel", this.btnCancelAction_Click);
            SetButton(this.btnCloseAction, "btnCloseAction", "Close", this.btnCloseAction_Click);
            // 
            // grids
            // 
            SetGrid(this.dgvStateTransitions, "dgvStateTransitions");
            this.dgvStateTransitions.SelectionChanged += new System.EventHandler(this.dgvStateTransitions_SelectionChanged);
            SetGrid(this.dgvStateMaster, "dgvStateMaster");
            this.dgvStateMaster.SelectionChanged += new System.EventHandler(this.dgvStateMaster_SelectionChanged);
            SetGrid(this.dgvActionMaster, "dgvActionMaster");
            this.dgvActionMaster.SelectionChanged += new System.EventHandler(this.dgvActionMaster_SelectionChanged);
            // 
            // tpStateTransitions: object row, grid, details, buttons
            // 
            SetRow(this.tableLayoutPanel2, "tableLayoutPanel2", this.lbSTlObject, this.cmbObject, null,
                this.btnShowGUI, this.btnExport, this.btnImport, this.btnReset);
            this.cmbObject.Width = 200;
            SetRow(this.tableLayoutPanel4, "tableLayoutPanel4", this.txtAutoRules, this.btnAutoRulesBuilder);
            this.tableLayoutPanel4.ColumnStyles[0] = new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F);
            this.tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            SetGrid4(this.tableLayoutPanel3, "tableLayoutPanel3",
                this.lblSTStartState, this.cmbStartState, this.lblEndState, this.cmbEndState,
                this.lblTransitionType, this.cmbTransitionMode, this.lblActionCode, this.cmbActionCode,
                this.lblPriority, this.txtPriority, this.lblPrivilege, this.cmbPrivileges,
                this.lblAutoRule, this.tableLayoutPanel4, this.lblManualeSign, this.cmbManualEsign,
                this.lblNotificationType, this.cmbNotificationType, this.lbNotificationTarget, this.txtNotificationTarget);
            SetGroup(this.grpStateTransitions, "grpStateTransitions", "State Transitions", this.tableLayoutPanel3);
            SetRow(this.tableLayoutPanel5, "tableLayoutPanel5", this.btnAdd, this.btnSave, this.btnDeleteStateTransitions,
                this.btnCancel, this.btnValidate, null, this.btnClose);
            SetPage(this.tpStateTransitions, "tpStateTransitions", "State Transitions", this.tableLayoutPanel1, "tableLayoutPanel1",
                this.tableLayoutPanel2, this.dgvStateTransitions, this.grpStateTransitions, this.tableLayoutPanel5);
            // 
            // tpStateMaster: object row, grid with the order buttons, details, buttons
            // 
            SetRow(this.tableLayoutPanel7, "tableLayoutPanel7", this.lblSMObject, this.cmbStateMasterObject, null);
            this.cmbStateMasterObject.Width = 200;
            this.tableLayoutPanel15.Name = "tableLayoutPanel15";
            this.tableLayoutPanel15.AutoSize = true;
            this.tableLayoutPanel15.ColumnCount = 1;
            this.tableLayoutPanel15.RowCount = 2;
            this.tableLayoutPanel15.Controls.Add(this.btnShiftUp, 0, 0);
            this.tableLayoutPanel15.Controls.Add(this.btnShiftDown, 0, 1);
            this.tableLayoutPanel15.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            this.tableLayoutPanel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel8.ColumnCount = 2;
            this.tableLayoutPanel8.RowCount = 1;
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel8.Controls.Add(this.dgvStateMaster, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.tableLayoutPanel15, 1, 0);
            SetGrid4(this.tableLayoutPanel9, "tableLayoutPanel9",
                this.lblState, this.txtState, this.lblStateType, this.cmbStateType,
                this.lblStateDesc, this.txtStateDescription, this.lblActive, this.chkActive,
                this.lblSstatus, this.cmbSstatus, this.lblPsstatus, this.cmbPsstatus,
                this.lblColor, this.btnColor);
            SetGroup(this.grpStateMaster, "grpStateMaster", "State Master", this.tableLayoutPanel9);
            SetRow(this.tableLayoutPanel10, "tableLayoutPanel10", this.btnAddState, this.btnSaveState, this.btnDeleteState,
                this.btnCancelState, null, this.btnStateMasterClose);
            SetPage(this.tpStateMaster, "tpStateMaster", "State Master", this.tableLayoutPanel6, "tableLayoutPanel6",
                this.tableLayoutPanel7, this.tableLayoutPanel8, this.grpStateMaster, this.tableLayoutPanel10);
            // 
            // tpActionMaster: object row, grid, details, buttons
            // 
            SetRow(this.tableLayoutPanel12, "tableLayoutPanel12", this.lblActionMObject, this.cmbActionMasterObject, null);
            this.cmbActionMasterObject.Width = 200;
            SetGrid4(this.tableLayoutPanel13, "tableLayoutPanel13",
                this.lblActionCodeM, this.txtActionCodeM, this.lblActionLabelM, this.txtActionLabelM,
                this.lblActionType, this.lblActionTypeM);
            SetGroup(this.grpActionMaster, "grpActionMaster", "Action Codes", this.tableLayoutPanel13);
            SetRow(this.tableLayoutPanel14, "tableLayoutPanel14", this.btnAddAction, this.btnSaveAction, this.btnDeleteAction,
                this.btnCancelAction, null, this.btnCloseAction);
            SetPage(this.tpActionMaster, "tpActionMaster", "Action Codes", this.tableLayoutPanel11, "tableLayoutPanel11",
                this.tableLayoutPanel12, this.dgvActionMaster, this.grpActionMaster, this.tableLayoutPanel14);
            // 
            // tpPrivileges
            // 
            this.privilegeMasterUserControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.privilegeMasterUserControl1.Name = "privilegeMasterUserControl1";
            this.tpPrivileges.Controls.Add(this.privilegeMasterUserControl1);
            this.tpPrivileges.Name = "tpPrivileges";
            this.tpPrivileges.Padding = new System.Windows.Forms.Padding(3);
            this.tpPrivileges.Text = "Privileges";
            this.tpPrivileges.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpStateTransitions);
            this.tabControl1.Controls.Add(this.tpStateMaster);
            this.tabControl1.Controls.Add(this.tpActionMaster);
            this.tabControl1.Controls.Add(this.tpPrivileges);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // ConfigureTransitions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(940, 640);
            this.Controls.Add(this.tabControl1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(800, 560);
            this.MinimizeBox = false;
            this.Name = "ConfigureTransitions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PRILETOR - State Management";
            this.Load += new System.EventHandler(this.ConfigureTransitions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvStateTransitions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStateMaster)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvActionMaster)).EndInit();
            this.tpStateTransitions.ResumeLayout(false);
            this.tpStateMaster.ResumeLayout(false);
            this.tpActionMaster.ResumeLayout(false);
            this.tpPrivileges.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private static void SetLabel(Label label, string name, string text)
        {
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            label.Name = name;
            label.Text = text;
        }

        private static void SetCombo(ComboBox combo, string name)
        {
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.FormattingEnabled = true;
            combo.Dock = DockStyle.Fill;
            combo.Name = name;
        }

        private static void SetTextBox(TextBox textBox, string name)
        {
            textBox.Dock = DockStyle.Fill;
            textBox.Name = name;
        }

        private static void SetButton(Button button, string name, string text, System.EventHandler click)
        {
            button.Name = name;
            button.Text = text;
            button.Size = new Size(90, 25);
            button.UseVisualStyleBackColor = true;
            button.Click += click;
        }

        private static void SetGrid(DataGridView grid, string name)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.ReadOnly = true;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            grid.Dock = DockStyle.Fill;
            grid.Name = name;
        }

        /// <summary>
        /// One row of controls from left to right; a null entry is a column that takes the spare
        /// width, so the controls after it sit at the right edge.
        /// </summary>
        private static void SetRow(TableLayoutPanel panel, string name, params Control[] controls)
        {
            panel.Name = name;
            panel.AutoSize = true;
            panel.Dock = DockStyle.Fill;
            panel.RowCount = 1;
            panel.ColumnCount = controls.Length;
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            for (int i = 0; i < controls.Length; i++)
            {
                panel.ColumnStyles.Add(controls[i] == null ? new ColumnStyle(SizeType.Percent, 100F) : new ColumnStyle(SizeType.AutoSize));
                if (controls[i] != null)
                {
                    panel.Controls.Add(controls[i], i, 0);
                }
            }
        }

        /// <summary>
        /// Label and field pairs, two pairs to a row.
        /// </summary>
        private static void SetGrid4(TableLayoutPanel panel, string name, params Control[] controls)
        {
            panel.Name = name;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.Dock = DockStyle.Top;
            panel.ColumnCount = 4;
            panel.RowCount = (controls.Length + 3) / 4;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            for (int i = 0; i < controls.Length; i++)
            {
                if (i % 4 == 0)
                {
                    panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                }
                panel.Controls.Add(controls[i], i % 4, i / 4);
            }
        }

        private static void SetGroup(GroupBox group, string name, string text, Control content)
        {
            group.Name = name;
            group.Text = text;
            group.AutoSize = true;
            group.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            group.Dock = DockStyle.Fill;
            group.Controls.Add(content);
        }

        /// <summary>
        /// A tab of four stacked parts: the top row, the grid (which takes the spare height), the
        /// detail group and the button row.
        /// </summary>
        private static void SetPage(TabPage page, string name, string text, TableLayoutPanel panel, string panelName,
            Control top, Control grid, Control details, Control buttons)
        {
            panel.Name = panelName;
            panel.Dock = DockStyle.Fill;
            panel.ColumnCount = 1;
            panel.RowCount = 4;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.Controls.Add(top, 0, 0);
            panel.Controls.Add(grid, 0, 1);
            panel.Controls.Add(details, 0, 2);
            panel.Controls.Add(buttons, 0, 3);
            page.Controls.Add(panel);
            page.Name = name;
            page.Text = text;
            page.Padding = new Padding(3);
            page.UseVisualStyleBackColor = true;
        }

        #endregion
    }
}
