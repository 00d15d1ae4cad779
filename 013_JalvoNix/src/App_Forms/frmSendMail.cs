/*
 * Collects recipients, subject, body and attachment paths, then hands them to EmailServer in one
 * SendEMail call when Send is pressed. The constructor runs InitializeComponent first, because
 * that method sets its own fixed caption, and then replaces the title with localized text. Browse
 * fills the read-only attachment box, Send checks the To box and reports the two service results
 * it knows. Any other result closes the dialog with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LWPlatform;

namespace JalvoNix
{
    /// <summary>
    /// Sends an e-mail (system menu Send_Email) through 022 EmailServer and the platform's e-mail
    /// service. Addresses are separated as EmailServer expects; attachments are file paths.
    /// </summary>
    public class frmSendMail : Form
    {
        private string MSG_TITLE = "PRILETOR - Send E-mail";
        private Label lblTo;
        private Label lblCC;
        private Label lblBCC;
        private Label lblSubject;
        private Label lblAttachments;
        private TextBox txtTo;
        private TextBox txtCC;
        private TextBox txtBCC;
        private TextBox txtSubject;
        private TextBox txtAttachments;
        private TextBox txtBody;
        private Button btnBrowse;
        private Button btnSend;
        private Button btnCancel;

        public frmSendMail()
        {
            InitializeComponent();
            // MSG_TITLE also serves as the caption of every message box below, so it must be set
            // before any button can be clicked.
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Send E-mail");
            this.Text = MSG_TITLE;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Multiselect = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The box is read-only, so this is the only way to fill it. A new selection
                    // replaces the earlier paths rather than adding to them.
                    txtAttachments.Text = string.Join(";", dialog.FileNames);
                }
            }
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Trimming makes a To box holding only blanks count as empty. CC, BCC, subject and
            // body may all be empty.
            if (txtTo.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Enter at least one recipient"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            EmailServer emailServer = new EmailServer();
            // The server configuration must be loaded before SendEMail runs on the same instance.
            emailServer.GetServerConfig();
            int result = emailServer.SendEMail(txtTo.Text.Trim(), txtCC.Text.Trim(), txtBCC.Text.Trim(), string.Empty, txtSubject.Text,
                txtBody.Text, txtAttachments.Text.Trim());
            // EmailServer returns 6 when the e-mail service cannot be reached and 7 without the
            // SEND_EMAIL privilege; other results are the service's own and it reports its
            // failures to the message queue.
            if (result == 6)
            {
                MessageBox.Show(Localize.GetLocalText(0, "Unable to connect to the email service"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (result == 7)
            {
                MessageBox.Show(Localize.GetLocalText(0, "No privilege for sending e-mail"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                // When the form is shown modally, setting DialogResult closes it. After result 6
                // or 7 it stays open, so the user can retry without retyping.
                this.DialogResult = DialogResult.OK;
            }
        }

        private void InitializeComponent()
        {
            this.lblTo = new Label();
            this.lblCC = new Label();
            this.lblBCC = new Label();
            this.lblSubject = new Label();
            this.lblAttachments = new Label();
            this.txtTo = new TextBox();
            this.txtCC = new TextBox();
            this.txtBCC = new TextBox();
            this.txtSubject = new TextBox();
            this.txtAttachments = new TextBox();
            this.txtBody = new TextBox();
            this.btnBrowse = new Button();
            this.btnSend = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            Label[] labels = { this.lblTo, this.lblCC, this.lblBCC, this.lblSubject, this.lblAttachments };
            TextBox[] boxes = { this.txtTo, this.txtCC, this.txtBCC, this.txtSubject, this.txtAttachments };
            string[] names = { "To", "CC", "BCC", "Subject", "Attachments" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 15 + i * 28);
                labels[i].Name = "lbl" + names[i];
                labels[i].Text = names[i];
                boxes[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                boxes[i].Location = new Point(100, 12 + i * 28);
                boxes[i].Name = "txt" + names[i];
                boxes[i].Size = new Size(i == 4 ? 380 : 470, 21);
            }
            this.txtAttachments.ReadOnly = true;
            this.btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowse.Location = new Point(485, 123);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new Size(85, 23);
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.txtBody.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtBody.Location = new Point(12, 155);
            this.txtBody.Multiline = true;
            this.txtBody.Name = "txtBody";
            this.txtBody.ScrollBars = ScrollBars.Vertical;
            this.txtBody.Size = new Size(558, 230);
            this.btnSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnSend.Location = new Point(384, 395);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size(90, 25);
            this.btnSend.Text = "Send";
            this.btnSend.Click += new EventHandler(this.btnSend_Click);
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(480, 395);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 25);
            this.btnCancel.Text = "Cancel";
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(582, 430);
            this.Controls.AddRange(labels);
            this.Controls.AddRange(boxes);
            this.Controls.AddRange(new Control[] { this.btnBrowse, this.txtBody, this.btnSend, this.btnCancel });
            this.Font = new Font("Tahoma", 8.25F);
            this.MinimizeBox = false;
            this.Name = "frmSendMail";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Send E-mail";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
