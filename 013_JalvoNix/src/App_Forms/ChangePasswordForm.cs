/*
 * Changes the password of the user whose initials and database are given to the constructor.
 * ChangePassword runs its checks in a fixed order and returns the message of the first one that
 * fails, or null on success. btnOK_Click shows that message and keeps the dialog open, or confirms
 * the change and closes with DialogResult.OK. Every UserManagement call uses the same database
 * name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LWPlatform;

namespace JalvoNix
{
    /// <summary>
    /// Changes the password of a user (system menu Change_Password) through 012 UserManagement:
    /// the user needs the CHANGEPASSWORD privilege and the current password, and the new password
    /// must be typed twice alike.
    /// </summary>
    public class ChangePasswordForm : Form
    {
        private readonly string userInitials;
        private readonly string databaseName;
        /// <summary>
        /// One instance serves the user lookup, the privilege check, the password check and the
        /// change.
        /// </summary>
        private readonly UserManagement userManagement = new UserManagement();
        private string MSG_TITLE = "PRILETOR - Change Password";
        private Label lblUser;
        private Label lblUserName;
        private Label lblOldPassword;
        private Label lblNewPassword;
        private Label lblConfirmPassword;
        private TextBox txtOldPassword;
        private TextBox txtNewPassword;
        private TextBox txtConfirmPassword;
        private Button btnOK;
        private Button btnCancel;

        public ChangePasswordForm(string userInitials, string databaseName)
        {
            this.userInitials = userInitials;
            this.databaseName = databaseName;
            InitializeComponent();
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Change Password");
            this.Text = MSG_TITLE;
            lblUserName.Text = userInitials;
        }

        /// <summary>
        /// Checks the entries and changes the password; returns the message to show, or null when
        /// the password was changed.
        /// </summary>
        internal string ChangePassword(string oldPassword, string newPassword, string confirmPassword)
        {
            // Null initials are looked up as an empty string, and a user number of 0 means no such
            // user, which ends the checks before any privilege or password test.
            int userNumber = userManagement.GetUserNumber(userInitials ?? string.Empty, databaseName);
            if (userNumber == 0)
            {
                return Localize.GetLocalText(0, "Unknown user");
            }
            if (!userManagement.IsUserHasPrivileged(userNumber, databaseName))
            {
                return Localize.GetLocalText(0, "You do not have the privilege to change the password");
            }
            // The new entries are checked before the old password is verified, so IsValidPassword
            // and ChangePassword run only for a new password that is not blank and has been
            // confirmed.
            if (newPassword.Length == 0)
            {
                return Localize.GetLocalText(0, "New password cannot be blank");
            }
            // The comparison is ordinal and nothing is trimmed, so "abc " and "abc" do not match.
            if (newPassword != confirmPassword)
            {
                return Localize.GetLocalText(0, "New password and confirmation do not match");
            }
            if (!userManagement.IsValidPassword(userNumber, oldPassword, databaseName))
            {
                return Localize.GetLocalText(0, "Old password is not correct");
            }
            if (!userManagement.ChangePassword(userNumber, oldPassword, newPassword, databaseName))
            {
                return Localize.GetLocalText(0, "Error while changing the password");
            }
            // Null is the success signal that btnOK_Click tests.
            return null;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string message = ChangePassword(txtOldPassword.Text, txtNewPassword.Text, txtConfirmPassword.Text);
            if (message != null)
            {
                MessageBox.Show(message, MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The dialog stays open with the entries kept, so the user can correct them.
                return;
            }
            MessageBox.Show(Localize.GetLocalText(0, "Password changed"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lblUser = new Label();
            this.lblUserName = new Label();
            this.lblOldPassword = new Label();
            this.lblNewPassword = new Label();
            this.lblConfirmPassword = new Label();
            this.txtOldPassword = new TextBox();
            this.txtNewPassword = new TextBox();
            this.txtConfirmPassword = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            Label[] labels = { this.lblUser, this.lblOldPassword, this.lblNewPassword, this.lblConfirmPassword };
            string[] texts = { "User", "Old Password", "New Password", "Confirm Password" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 15 + i * 28);
                labels[i].Text = texts[i];
            }
            this.lblUser.Name = "lblUser";
            this.lblOldPassword.Name = "lblOldPassword";
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblConfirmPassword.Name = "lblConfirmPassword";
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new Point(130, 15);
            this.lblUserName.Name = "lblUserName";
            TextBox[] boxes = { this.txtOldPassword, this.txtNewPassword, this.txtConfirmPassword };
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Location = new Point(130, 40 + i * 28);
                boxes[i].Size = new Size(180, 21);
                boxes[i].UseSystemPasswordChar = true;
            }
            this.txtOldPassword.Name = "txtOldPassword";
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtConfirmPassword.Name = "txtConfirmPassword";
            this.btnOK.Location = new Point(124, 130);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(90, 25);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(220, 130);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 25);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(325, 170);
            this.Controls.AddRange(new Control[] { this.lblUser, this.lblUserName, this.lblOldPassword, this.lblNewPassword, this.lblConfirmPassword,
                this.txtOldPassword, this.txtNewPassword, this.txtConfirmPassword, this.btnOK, this.btnCancel });
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangePasswordForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Change Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
