/*
 * Edits the stored SMTP settings through one EmailServer instance. The constructor loads them with
 * GetServerConfig and fills the fields, clamping the port to 1 to 65535 and leaving the password
 * box empty. Save needs a server and a sender that are not blank. It passes them trimmed, the
 * password as typed, the port as text and the SSL flag to SetServerConfig, then closes with
 * DialogResult.OK on true or stays open with a message on false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LWPlatform;

namespace JalvoNix
{
    /// <summary>
    /// SMTP server configuration (system menu Configure_EmailServer) through 022 EmailServer: shows
    /// the stored server, sender, port and SSL flag and saves them with the sender's password.
    /// EmailServer checks the SET_EMAIL_SERVER privilege before saving.
    /// </summary>
    public class frmEmailServerConfig : Form
    {
        private readonly EmailServer emailServer;
        private string MSG_TITLE = "PRILETOR - E-mail Server Configuration";
        private Label lblServer;
        private Label lblSender;
        private Label lblPassword;
        private Label lblPort;
        private TextBox txtServer;
        private TextBox txtSender;
        private TextBox txtPassword;
        private NumericUpDown nudPort;
        private CheckBox chkUseSSL;
        private Button btnSave;
        private Button btnCancel;

        public frmEmailServerConfig()
        {
            InitializeComponent();
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "E-mail Server Configuration");
            this.Text = MSG_TITLE;
            emailServer = new EmailServer();
            emailServer.GetServerConfig();
            txtServer.Text = emailServer.ServerName;
            txtSender.Text = emailServer.SenderAddress;
            // A stored port of 0 shows as 1, and a stored 70000 shows as 65535.
            nudPort.Value = Math.Min(nudPort.Maximum, Math.Max(nudPort.Minimum, emailServer.ServerPort));
            chkUseSSL.Checked = emailServer.IsUseSSL;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (txtServer.Text.Trim().Length == 0 || txtSender.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Server and sender address cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            // The password is neither trimmed nor required, so a blank box is passed as an empty
            // string, and a port of 587 is sent as "587".
            if (emailServer.SetServerConfig(txtServer.Text.Trim(), txtSender.Text.Trim(), txtPassword.Text, ((int)nudPort.Value).ToString(), chkUseSSL.Checked))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(Localize.GetLocalText(0, "The e-mail server configuration was not saved"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void InitializeComponent()
        {
            this.lblServer = new Label();
            this.lblSender = new Label();
            this.lblPassword = new Label();
            this.lblPort = new Label();
            this.txtServer = new TextBox();
            this.txtSender = new TextBox();
            this.txtPassword = new TextBox();
            this.nudPort = new NumericUpDown();
            this.chkUseSSL = new CheckBox();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).BeginInit();
            this.SuspendLayout();
            Label[] labels = { this.lblServer, this.lblSender, this.lblPassword, this.lblPort };
            string[] names = { "lblServer", "lblSender", "lblPassword", "lblPort" };
            string[] texts = { "SMTP Server", "Sender Address", "Sender Password", "Port" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 15 + i * 28);
                labels[i].Name = names[i];
                labels[i].Text = texts[i];
            }
            this.txtServer.Location = new Point(130, 12);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new Size(220, 21);
            this.txtSender.Location = new Point(130, 40);
            this.txtSender.Name = "txtSender";
            this.txtSender.Size = new Size(220, 21);
            this.txtPassword.Location = new Point(130, 68);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new Size(220, 21);
            this.txtPassword.UseSystemPasswordChar = true;
            this.nudPort.Location = new Point(130, 96);
            this.nudPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.nudPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudPort.Name = "nudPort";
            this.nudPort.Size = new Size(80, 21);
            this.nudPort.Value = new decimal(new int[] { 25, 0, 0, 0 });
            this.chkUseSSL.AutoSize = true;
            this.chkUseSSL.Location = new Point(230, 97);
            this.chkUseSSL.Name = "chkUseSSL";
            this.chkUseSSL.Text = "Use SSL";
            this.btnSave.Location = new Point(164, 135);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(90, 25);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(260, 135);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 25);
            this.btnCancel.Text = "Cancel";
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(365, 175);
            this.Controls.AddRange(new Control[] { this.lblServer, this.lblSender, this.lblPassword, this.lblPort, this.txtServer, this.txtSender,
                this.txtPassword, this.nudPort, this.chkUseSSL, this.btnSave, this.btnCancel });
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEmailServerConfig";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - E-mail Server Configuration";
            ((System.ComponentModel.ISupportInitialize)(this.nudPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
