namespace LWPlatform
{
    partial class LWLicenseSetupUserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.Title = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvUsers = new System.Windows.Forms.DataGridView();
            this.UNumberCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UserName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.GroupCol = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Site = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.UserRole = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.btnClose = new System.Windows.Forms.Button();
            this.licenseSetupTab = new System.Windows.Forms.TabControl();
            this.sitesTabPage = new System.Windows.Forms.TabPage();
            this.dgvSites = new System.Windows.Forms.DataGridView();
            this.Sites = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Floating = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Total = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.usersTabPage = new System.Windows.Forms.TabPage();
            this.btnApply = new System.Windows.Forms.Button();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUsers)).BeginInit();
            this.licenseSetupTab.SuspendLayout();
            this.sitesTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSites)).BeginInit();
            this.usersTabPage.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Title
            // 
            this.Title.HeaderText = "Title";
            this.Title.Name = "Title";
            this.Title.ReadOnly = true;
            // 
            // dgvUsers
            // 
            this.dgvUsers.AllowUserToAddRows = false;
            this.dgvUsers.AllowUserToDeleteRows = false;
            this.dgvUsers.AllowUserToResizeRows = false;
            this.dgvUsers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvUsers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvUsers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.UNumberCol,
            this.Title,
            this.UserName,
            this.LastName,
            this.GroupCol,
            this.Site,
            this.UserRole});
            this.dgvUsers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvUsers.Location = new System.Drawing.Point(0, 0);
            this.dgvUsers.Name = "dgvUsers";
            this.dgvUsers.RowHeadersVisible = false;
            this.dgvUsers.Size = new System.Drawing.Size(626, 426);
            this.dgvUsers.TabIndex = 1;
            this.dgvUsers.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvUsers_DataError);
            // 
            // UNumberCol
            // 
            this.UNumberCol.HeaderText = "UNUMBER";
            this.UNumberCol.Name = "UNumberCol";
            this.UNumberCol.ReadOnly = true;
            this.UNumberCol.Visible = false;
            // 
            // UserName
            // 
            this.UserName.HeaderText = "First Name";
            this.UserName.Name = "UserName";
            this.UserName.ReadOnly = true;
            // 
            // LastName
            // 
            this.LastName.HeaderText = "Last Name";
            this.LastName.Name = "LastName";
            this.LastName.ReadOnly = true;
            // 
            // GroupCol
            // 
            this.GroupCol.HeaderText = "Group";
            this.GroupCol.Name = "GroupCol";
            this.GroupCol.ReadOnly = true;
            // 
            // Site
            // 
            this.Site.HeaderText = "Site";
            this.Site.Name = "Site";
            this.Site.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // UserRole
            // 
            this.UserRole.HeaderText = "User Class";
            this.UserRole.Name = "UserRole";
            this.UserRole.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(555, 3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // licenseSetupTab
            // 
            this.licenseSetupTab.Controls.Add(this.sitesTabPage);
            this.licenseSetupTab.Controls.Add(this.usersTabPage);
            this.licenseSetupTab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.licenseSetupTab.Location = new System.Drawing.Point(5, 5);
            this.licenseSetupTab.Margin = new System.Windows.Forms.Padding(0);
            this.licenseSetupTab.Name = "licenseSetupTab";
            this.licenseSetupTab.SelectedIndex = 0;
            this.licenseSetupTab.Size = new System.Drawing.Size(634, 452);
            this.licenseSetupTab.TabIndex = 0;
            this.licenseSetupTab.SelectedIndexChanged += new System.EventHandler(this.licenseSetupTab_SelectedIndexChanged);
            // 
            // sitesTabPage
            // 
            this.sitesTabPage.Controls.Add(this.dgvSites);
            this.sitesTabPage.Location = new System.Drawing.Point(4, 22);
            this.sitesTabPage.Margin = new System.Windows.Forms.Padding(0);
            this.sitesTabPage.Name = "sitesTabPage";
            this.sitesTabPage.Size = new System.Drawing.Size(626, 426);
            this.sitesTabPage.TabIndex = 0;
            this.sitesTabPage.Text = "Sites";
            this.sitesTabPage.UseVisualStyleBackColor = true;
            // 
            // dgvSites
            // 
            this.dgvSites.AllowUserToAddRows = false;
            this.dgvSites.AllowUserToDeleteRows = false;
            this.dgvSites.AllowUserToResizeRows = false;
            this.dgvSites.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSites.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Sites,
            this.Floating,
            this.Total});
            this.dgvSites.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvSites.Location = new System.Drawing.Point(0, 0);
            this.dgvSites.Name = "dgvSites";
            this.dgvSites.RowHeadersVisible = false;
            this.dgvSites.Size = new System.Drawing.Size(626, 426);
            this.dgvSites.TabIndex = 0;
            // 
            // Sites
            // 
            this.Sites.HeaderText = "Sites";
            this.Sites.Name = "Sites";
            this.Sites.ReadOnly = true;
            this.Sites.Width = 200;
            // 
            // Floating
            // 
            this.Floating.HeaderText = "Floating";
            this.Floating.Name = "Floating";
            this.Floating.ReadOnly = true;
            // 
            // Total
            // 
            this.Total.HeaderText = "Total";
            this.Total.Name = "Total";
            this.Total.ReadOnly = true;
            // 
            // usersTabPage
            // 
            this.usersTabPage.Controls.Add(this.dgvUsers);
            this.usersTabPage.Location = new System.Drawing.Point(4, 22);
            this.usersTabPage.Margin = new System.Windows.Forms.Padding(0);
            this.usersTabPage.Name = "usersTabPage";
            this.usersTabPage.Size = new System.Drawing.Size(626, 426);
            this.usersTabPage.TabIndex = 1;
            this.usersTabPage.Text = "Users";
            this.usersTabPage.UseVisualStyleBackColor = true;
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(472, 3);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 25);
            this.btnApply.TabIndex = 1;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 81F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 82F));
            this.tableLayoutPanel2.Controls.Add(this.btnApply, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnClose, 3, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(5, 457);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(634, 35);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.Controls.Add(this.licenseSetupTab, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 2);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(644, 497);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // LWLicenseSetupUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "LWLicenseSetupUserControl";
            this.Size = new System.Drawing.Size(644, 497);
            this.Load += new System.EventHandler(this.LWLicenseSetupUserControl_Load);
            this.VisibleChanged += new System.EventHandler(this.LWLicenseSetupUserControl_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.dgvUsers)).EndInit();
            this.licenseSetupTab.ResumeLayout(false);
            this.sitesTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSites)).EndInit();
            this.usersTabPage.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridViewTextBoxColumn Title;
        private System.Windows.Forms.DataGridView dgvUsers;
        private System.Windows.Forms.DataGridViewTextBoxColumn UNumberCol;
        private System.Windows.Forms.DataGridViewTextBoxColumn UserName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastName;
        private System.Windows.Forms.DataGridViewTextBoxColumn GroupCol;
        private System.Windows.Forms.DataGridViewComboBoxColumn Site;
        private System.Windows.Forms.DataGridViewComboBoxColumn UserRole;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TabControl licenseSetupTab;
        private System.Windows.Forms.TabPage sitesTabPage;
        private System.Windows.Forms.DataGridView dgvSites;
        private System.Windows.Forms.DataGridViewTextBoxColumn Sites;
        private System.Windows.Forms.DataGridViewTextBoxColumn Floating;
        private System.Windows.Forms.DataGridViewTextBoxColumn Total;
        private System.Windows.Forms.TabPage usersTabPage;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
