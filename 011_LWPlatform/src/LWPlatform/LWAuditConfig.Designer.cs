using System.ComponentModel;
using System.Windows.Forms;

namespace LWPlatform
{
    partial class LWAuditConfig
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.CheckBox chkSaveCustomReasons;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.CheckBox chkCustomReason;
        private System.Windows.Forms.CheckBox chkPriviousReason;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TabPage tabPageReasonMaster;
        private System.Windows.Forms.DataGridView dgvConfigAuditTrail;
        private System.Windows.Forms.Label lblSelect;
        private System.Windows.Forms.TabControl tabAuditConfig;
        private System.Windows.Forms.TabPage tabPageAuditConfig;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.BindingSource lWObjectsBindingSource;
        private System.Windows.Forms.Button btnClose1;
        private System.Windows.Forms.Button btnBelowArrow;
        private System.Windows.Forms.Button btnUpArrow;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGridView dgvReasonMaster;
        private ToolTip toolTipResonDisp;
        private CheckBox chkAllowLatestReasonAtTop;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LWAuditConfig));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.chkSaveCustomReasons = new System.Windows.Forms.CheckBox();
            this.btnDelete = new System.Windows.Forms.Button();
            this.chkCustomReason = new System.Windows.Forms.CheckBox();
            this.chkPriviousReason = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.tabPageReasonMaster = new System.Windows.Forms.TabPage();
            this.dgvReasonMaster = new System.Windows.Forms.DataGridView();
            this.btnBelowArrow = new System.Windows.Forms.Button();
            this.btnUpArrow = new System.Windows.Forms.Button();
            this.btnClose1 = new System.Windows.Forms.Button();
            this.dgvConfigAuditTrail = new System.Windows.Forms.DataGridView();
            this.lblSelect = new System.Windows.Forms.Label();
            this.tabAuditConfig = new System.Windows.Forms.TabControl();
            this.tabPageAuditConfig = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkAllowLatestReasonAtTop = new System.Windows.Forms.CheckBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.lWObjectsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.toolTipResonDisp = new System.Windows.Forms.ToolTip(this.components);
            this.tabPageReasonMaster.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvReasonMaster)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfigAuditTrail)).BeginInit();
            this.tabAuditConfig.SuspendLayout();
            this.tabPageAuditConfig.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lWObjectsBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // chkSaveCustomReasons
            // 
            this.chkSaveCustomReasons.AutoSize = true;
            this.chkSaveCustomReasons.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkSaveCustomReasons.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.chkSaveCustomReasons.Location = new System.Drawing.Point(21, 66);
            this.chkSaveCustomReasons.Name = "chkSaveCustomReasons";
            this.chkSaveCustomReasons.Size = new System.Drawing.Size(131, 17);
            this.chkSaveCustomReasons.TabIndex = 5;
            this.chkSaveCustomReasons.Text = "Save Custom Reasons";
            this.chkSaveCustomReasons.UseVisualStyleBackColor = true;
            this.chkSaveCustomReasons.CheckedChanged += new System.EventHandler(this.chkSaveCustomReasons_CheckedChanged);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(311, 392);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 25);
            this.btnDelete.TabIndex = 14;
            this.btnDelete.Text = "Delete";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // chkCustomReason
            // 
            this.chkCustomReason.AutoSize = true;
            this.chkCustomReason.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkCustomReason.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.chkCustomReason.Location = new System.Drawing.Point(21, 43);
            this.chkCustomReason.Name = "chkCustomReason";
            this.chkCustomReason.Size = new System.Drawing.Size(125, 17);
            this.chkCustomReason.TabIndex = 4;
            this.chkCustomReason.Text = "Allow custom reasons";
            this.chkCustomReason.UseVisualStyleBackColor = true;
            this.chkCustomReason.CheckedChanged += new System.EventHandler(this.chkCustomReason_CheckedChanged);
            // 
            // chkPriviousReason
            // 
            this.chkPriviousReason.AutoSize = true;
            this.chkPriviousReason.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkPriviousReason.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.chkPriviousReason.Location = new System.Drawing.Point(21, 20);
            this.chkPriviousReason.Name = "chkPriviousReason";
            this.chkPriviousReason.Size = new System.Drawing.Size(131, 17);
            this.chkPriviousReason.TabIndex = 3;
            this.chkPriviousReason.Text = "Allow previous reasons";
            this.chkPriviousReason.UseVisualStyleBackColor = true;
            this.chkPriviousReason.CheckedChanged += new System.EventHandler(this.chkPriviousReason_CheckedChanged);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(233, 392);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 25);
            this.btnSave.TabIndex = 15;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tabPageReasonMaster
            // 
            this.tabPageReasonMaster.Controls.Add(this.dgvReasonMaster);
            this.tabPageReasonMaster.Controls.Add(this.btnBelowArrow);
            this.tabPageReasonMaster.Controls.Add(this.btnUpArrow);
            this.tabPageReasonMaster.Controls.Add(this.btnClose1);
            this.tabPageReasonMaster.Controls.Add(this.btnSave);
            this.tabPageReasonMaster.Controls.Add(this.btnDelete);
            this.tabPageReasonMaster.Location = new System.Drawing.Point(4, 28);
            this.tabPageReasonMaster.Name = "tabPageReasonMaster";
            this.tabPageReasonMaster.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageReasonMaster.Size = new System.Drawing.Size(517, 427);
            this.tabPageReasonMaster.TabIndex = 1;
            this.tabPageReasonMaster.Text = "Reason Master";
            this.tabPageReasonMaster.UseVisualStyleBackColor = true;
            // 
            // dgvReasonMaster
            // 
            this.dgvReasonMaster.AllowUserToAddRows = false;
            this.dgvReasonMaster.AllowUserToDeleteRows = false;
            this.dgvReasonMaster.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
            this.dgvReasonMaster.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvReasonMaster.Location = new System.Drawing.Point(12, 18);
            this.dgvReasonMaster.Name = "dgvReasonMaster";
            this.dgvReasonMaster.RowHeadersVisible = false;
            this.dgvReasonMaster.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvReasonMaster.RowTemplate.Height = 25;
            this.dgvReasonMaster.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvReasonMaster.Size = new System.Drawing.Size(450, 368);
            this.dgvReasonMaster.TabIndex = 8;
            this.dgvReasonMaster.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvReasonMaster_CellBeginEdit);
            this.dgvReasonMaster.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvReasonMaster_CellClick);
            this.dgvReasonMaster.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvReasonMaster_CellValidating);
            this.dgvReasonMaster.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvReasonMaster_ColumnHeaderMouseClick);
            this.dgvReasonMaster.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvReasonMaster_DataBindingComplete);
            this.dgvReasonMaster.SelectionChanged += new System.EventHandler(this.dgvReasonMaster_SelectionChanged);
            // 
            // btnBelowArrow
            // 
            this.btnBelowArrow.BackgroundImage = ((System.Drawing.Image)( resources.GetObject("btnBelowArrow.BackgroundImage") ));
            this.btnBelowArrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBelowArrow.Location = new System.Drawing.Point(471, 205);
            this.btnBelowArrow.Name = "btnBelowArrow";
            this.btnBelowArrow.Size = new System.Drawing.Size(34, 34);
            this.btnBelowArrow.TabIndex = 10;
            this.btnBelowArrow.UseVisualStyleBackColor = true;
            this.btnBelowArrow.Click += new System.EventHandler(this.btnBelowArrow_Click);
            // 
            // btnUpArrow
            // 
            this.btnUpArrow.BackColor = System.Drawing.Color.Transparent;
            this.btnUpArrow.BackgroundImage = ((System.Drawing.Image)( resources.GetObject("btnUpArrow.BackgroundImage") ));
            this.btnUpArrow.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnUpArrow.Location = new System.Drawing.Point(471, 166);
            this.btnUpArrow.Margin = new System.Windows.Forms.Padding(0);
            this.btnUpArrow.Name = "btnUpArrow";
            this.btnUpArrow.Size = new System.Drawing.Size(34, 34);
            this.btnUpArrow.TabIndex = 9;
            this.btnUpArrow.UseVisualStyleBackColor = false;
            this.btnUpArrow.Click += new System.EventHandler(this.btnUpArrow_Click);
            // 
            // btnClose1
            // 
            this.btnClose1.Location = new System.Drawing.Point(389, 392);
            this.btnClose1.Name = "btnClose1";
            this.btnClose1.Size = new System.Drawing.Size(75, 25);
            this.btnClose1.TabIndex = 16;
            this.btnClose1.Text = "Close";
            this.btnClose1.UseVisualStyleBackColor = true;
            this.btnClose1.Click += new System.EventHandler(this.btnClose1_Click);
            // 
            // dgvConfigAuditTrail
            // 
            this.dgvConfigAuditTrail.AllowUserToAddRows = false;
            this.dgvConfigAuditTrail.AllowUserToDeleteRows = false;
            this.dgvConfigAuditTrail.BackgroundColor = System.Drawing.SystemColors.ScrollBar;
            this.dgvConfigAuditTrail.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvConfigAuditTrail.Location = new System.Drawing.Point(17, 33);
            this.dgvConfigAuditTrail.Name = "dgvConfigAuditTrail";
            this.dgvConfigAuditTrail.RowHeadersVisible = false;
            this.dgvConfigAuditTrail.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.dgvConfigAuditTrail.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvConfigAuditTrail.RowTemplate.Height = 25;
            this.dgvConfigAuditTrail.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvConfigAuditTrail.Size = new System.Drawing.Size(480, 244);
            this.dgvConfigAuditTrail.TabIndex = 2;
            this.dgvConfigAuditTrail.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvConfigAuditTrail_CellContentClick);
            // 
            // lblSelect
            // 
            this.lblSelect.AutoSize = true;
            this.lblSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.lblSelect.Location = new System.Drawing.Point(17, 14);
            this.lblSelect.Name = "lblSelect";
            this.lblSelect.Size = new System.Drawing.Size(173, 13);
            this.lblSelect.TabIndex = 8;
            this.lblSelect.Text = "Select Objects To Be Audit Trailed.";
            // 
            // tabAuditConfig
            // 
            this.tabAuditConfig.Controls.Add(this.tabPageAuditConfig);
            this.tabAuditConfig.Controls.Add(this.tabPageReasonMaster);
            this.tabAuditConfig.Location = new System.Drawing.Point(9, 12);
            this.tabAuditConfig.Name = "tabAuditConfig";
            this.tabAuditConfig.Padding = new System.Drawing.Point(6, 6);
            this.tabAuditConfig.SelectedIndex = 0;
            this.tabAuditConfig.Size = new System.Drawing.Size(525, 459);
            this.tabAuditConfig.TabIndex = 7;
            this.tabAuditConfig.SelectedIndexChanged += new System.EventHandler(this.tabAuditConfig_SelectedIndexChanged);
            this.tabAuditConfig.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabAuditConfig_Selecting);
            this.tabAuditConfig.Click += new System.EventHandler(this.tabAuditConfig_Click);
            // 
            // tabPageAuditConfig
            // 
            this.tabPageAuditConfig.Controls.Add(this.groupBox1);
            this.tabPageAuditConfig.Controls.Add(this.dgvConfigAuditTrail);
            this.tabPageAuditConfig.Controls.Add(this.btnClose);
            this.tabPageAuditConfig.Controls.Add(this.btnApply);
            this.tabPageAuditConfig.Controls.Add(this.lblSelect);
            this.tabPageAuditConfig.Location = new System.Drawing.Point(4, 28);
            this.tabPageAuditConfig.Name = "tabPageAuditConfig";
            this.tabPageAuditConfig.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAuditConfig.Size = new System.Drawing.Size(517, 427);
            this.tabPageAuditConfig.TabIndex = 0;
            this.tabPageAuditConfig.Text = "Audit Config";
            this.tabPageAuditConfig.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkAllowLatestReasonAtTop);
            this.groupBox1.Controls.Add(this.chkPriviousReason);
            this.groupBox1.Controls.Add(this.chkSaveCustomReasons);
            this.groupBox1.Controls.Add(this.chkCustomReason);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.groupBox1.Location = new System.Drawing.Point(17, 283);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(480, 110);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Reasons Display Settings";
            // 
            // chkAllowLatestReasonAtTop
            // 
            this.chkAllowLatestReasonAtTop.AutoSize = true;
            this.chkAllowLatestReasonAtTop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkAllowLatestReasonAtTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.chkAllowLatestReasonAtTop.Location = new System.Drawing.Point(21, 89);
            this.chkAllowLatestReasonAtTop.Name = "chkAllowLatestReasonAtTop";
            this.chkAllowLatestReasonAtTop.Size = new System.Drawing.Size(117, 17);
            this.chkAllowLatestReasonAtTop.TabIndex = 6;
            this.chkAllowLatestReasonAtTop.Text = "Latest reason at top";
            this.chkAllowLatestReasonAtTop.UseVisualStyleBackColor = true;
            this.chkAllowLatestReasonAtTop.CheckedChanged += new System.EventHandler(this.chkAllowLatestReasonAtTop_CheckedChanged);
            // 
            // btnClose
            // 
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.btnClose.Location = new System.Drawing.Point(423, 398);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnApply
            // 
            this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.btnApply.Location = new System.Drawing.Point(345, 398);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 25);
            this.btnApply.TabIndex = 6;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // lWObjectsBindingSource
            // 
            this.lWObjectsBindingSource.DataMember = "LWObjects";
            // 
            // LWAuditConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(540, 478);
            this.Controls.Add(this.tabAuditConfig);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ( (System.Drawing.Icon)( resources.GetObject("$this.Icon") ) );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LWAuditConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PRILETOR-Audit Trail Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LWAuditConfig_FormClosing);
            this.Load += new System.EventHandler(this.LWAuditConfig_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LWAuditConfig_KeyDown);
            this.tabPageReasonMaster.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvReasonMaster)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfigAuditTrail)).EndInit();
            this.tabAuditConfig.ResumeLayout(false);
            this.tabPageAuditConfig.ResumeLayout(false);
            this.tabPageAuditConfig.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lWObjectsBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
