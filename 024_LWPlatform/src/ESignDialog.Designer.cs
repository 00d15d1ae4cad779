namespace LWPlatform
{
    partial class ESignDialog
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Panel pnlbottomButtons;
        private System.Windows.Forms.Panel pnlTopReason;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.ComboBox cmbComments;
        private System.Windows.Forms.Label lblComments;
        private System.Windows.Forms.Panel pnlMidAuthentication;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.CheckBox chkApplyToAll;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ESignDialog));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.pnlbottomButtons = new System.Windows.Forms.Panel();
            this.chkApplyToAll = new System.Windows.Forms.CheckBox();
            this.pnlTopReason = new System.Windows.Forms.Panel();
            this.lblComment = new System.Windows.Forms.Label();
            this.cmbComments = new System.Windows.Forms.ComboBox();
            this.lblComments = new System.Windows.Forms.Label();
            this.pnlMidAuthentication = new System.Windows.Forms.Panel();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblUser = new System.Windows.Forms.Label();
            this.pnlbottomButtons.SuspendLayout();
            this.pnlTopReason.SuspendLayout();
            this.pnlMidAuthentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Location = new System.Drawing.Point(554, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOk.Location = new System.Drawing.Point(473, 6);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 25);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // pnlbottomButtons
            // 
            this.pnlbottomButtons.Controls.Add(this.chkApplyToAll);
            this.pnlbottomButtons.Controls.Add(this.btnCancel);
            this.pnlbottomButtons.Controls.Add(this.btnOk);
            this.pnlbottomButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlbottomButtons.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlbottomButtons.Location = new System.Drawing.Point(0, 113);
            this.pnlbottomButtons.Name = "pnlbottomButtons";
            this.pnlbottomButtons.Size = new System.Drawing.Size(634, 36);
            this.pnlbottomButtons.TabIndex = 4;
            this.pnlbottomButtons.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlbottomButtons_Paint);
            // 
            // chkApplyToAll
            // 
            this.chkApplyToAll.AutoSize = true;
            this.chkApplyToAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkApplyToAll.Location = new System.Drawing.Point(21, 12);
            this.chkApplyToAll.Name = "chkApplyToAll";
            this.chkApplyToAll.Size = new System.Drawing.Size(78, 17);
            this.chkApplyToAll.TabIndex = 3;
            this.chkApplyToAll.Text = "Apply to All";
            this.chkApplyToAll.UseVisualStyleBackColor = true;
            // 
            // pnlTopReason
            // 
            this.pnlTopReason.Controls.Add(this.lblComment);
            this.pnlTopReason.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopReason.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlTopReason.Location = new System.Drawing.Point(0, 0);
            this.pnlTopReason.Name = "pnlTopReason";
            this.pnlTopReason.Size = new System.Drawing.Size(634, 26);
            this.pnlTopReason.TabIndex = 15;
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComment.Location = new System.Drawing.Point(4, 4);
            this.lblComment.Margin = new System.Windows.Forms.Padding(3);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(115, 13);
            this.lblComment.TabIndex = 0;
            this.lblComment.Text = "ESignature required for";
            this.lblComment.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbComments
            // 
            this.cmbComments.DropDownHeight = 150;
            this.cmbComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbComments.FormattingEnabled = true;
            this.cmbComments.IntegralHeight = false;
            this.cmbComments.ItemHeight = 13;
            this.cmbComments.Location = new System.Drawing.Point(61, 92);
            this.cmbComments.MaxLength = 50;
            this.cmbComments.Name = "cmbComments";
            this.cmbComments.Size = new System.Drawing.Size(567, 21);
            this.cmbComments.TabIndex = 2;
            this.cmbComments.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbComments_KeyPress);
            this.cmbComments.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cmbComments_KeyUp);
            // 
            // lblComments
            // 
            this.lblComments.AutoSize = true;
            this.lblComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComments.Location = new System.Drawing.Point(4, 95);
            this.lblComments.Name = "lblComments";
            this.lblComments.Size = new System.Drawing.Size(51, 13);
            this.lblComments.TabIndex = 5;
            this.lblComments.Text = "Comment";
            // 
            // pnlMidAuthentication
            // 
            this.pnlMidAuthentication.Controls.Add(this.txtUser);
            this.pnlMidAuthentication.Controls.Add(this.txtPassword);
            this.pnlMidAuthentication.Controls.Add(this.lblPassword);
            this.pnlMidAuthentication.Controls.Add(this.lblUser);
            this.pnlMidAuthentication.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlMidAuthentication.Location = new System.Drawing.Point(0, 25);
            this.pnlMidAuthentication.Name = "pnlMidAuthentication";
            this.pnlMidAuthentication.Size = new System.Drawing.Size(469, 67);
            this.pnlMidAuthentication.TabIndex = 0;
            // 
            // txtUser
            // 
            this.txtUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUser.Location = new System.Drawing.Point(61, 10);
            this.txtUser.MaxLength = 100;
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(185, 20);
            this.txtUser.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.Location = new System.Drawing.Point(61, 39);
            this.txtPassword.MaxLength = 0;
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(185, 20);
            this.txtPassword.TabIndex = 2;
            this.txtPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtPassword_KeyPress);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.Location = new System.Drawing.Point(4, 42);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(53, 13);
            this.lblPassword.TabIndex = 3;
            this.lblPassword.Text = "Password";
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUser.Location = new System.Drawing.Point(4, 13);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(32, 13);
            this.lblUser.TabIndex = 1;
            this.lblUser.Text = "User ";
            // 
            // ESignDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(634, 149);
            this.Controls.Add(this.pnlMidAuthentication);
            this.Controls.Add(this.cmbComments);
            this.Controls.Add(this.lblComments);
            this.Controls.Add(this.pnlTopReason);
            this.Controls.Add(this.pnlbottomButtons);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ESignDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PRILETOR - ESignature Authentication";
            this.Load += new System.EventHandler(this.ESignatureAuthentication_Load);
            this.pnlbottomButtons.ResumeLayout(false);
            this.pnlbottomButtons.PerformLayout();
            this.pnlTopReason.ResumeLayout(false);
            this.pnlTopReason.PerformLayout();
            this.pnlMidAuthentication.ResumeLayout(false);
            this.pnlMidAuthentication.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
