/*
 * Lets the user pick a folder and save it as the control file folder. The constructor fills the
 * text box with AppSpec.ControlFilePath and swaps the designer captions for localized ones. Browse
 * opens a folder browser at the typed path and copies the choice back only when the user confirms
 * it. OK trims the entry and closes with DialogResult.OK only when the entry is not blank and
 * AppSpec.WriteToAppSpec returns true. Cancel and Escape close the dialog with DialogResult.Cancel
 * through the button's DialogResult.
 */
using System;
using System.Windows.Forms;

namespace LWPlatform
{
    /// <summary>
    /// Shown by LogonForm when ApplicationSpec.xml gives no licence folder: the user picks the
    /// folder that holds the control file, and OK writes it to the app spec (AppSpec.WriteToAppSpec).
    /// </summary>
    public class frmSelectControlDialog : Form
    {
        public frmSelectControlDialog()
        {
            InitializeComponent();
            txtControlFilePath.Text = AppSpec.ControlFilePath;
            Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Select Control File Folder");
            lblControlFilePath.Text = Localize.GetLocalText(0, "Control file folder");
            btnOK.Text = Localize.GetLocalText(3, "OK");
            btnCancel.Text = Localize.GetLocalText(2, "Cancel");
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.SelectedPath = txtControlFilePath.Text;
                if (folderDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // A cancelled browse leaves the typed path as it was.
                    txtControlFilePath.Text = folderDialog.SelectedPath;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The dialog stays open while the path cannot be written, so the user can correct it
            // or cancel.
            if (txtControlFilePath.Text.Trim().Length > 0 && AppSpec.WriteToAppSpec(txtControlFilePath.Text.Trim()))
            {
                // Setting DialogResult on a modal form closes it, and because btnOK is the
                // AcceptButton, pressing Enter takes this same path.
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(this, Localize.GetLocalText(0, "Unable to save the control file folder to ApplicationSpec.xml"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        #region Windows Form Designer generated code

        private Label lblControlFilePath;
        private TextBox txtControlFilePath;
        private Button btnBrowse;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblControlFilePath = new System.Windows.Forms.Label();
            this.txtControlFilePath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblControlFilePath
            // 
            this.lblControlFilePath.AutoSize = true;
            this.lblControlFilePath.Location = new System.Drawing.Point(12, 15);
            this.lblControlFilePath.Name = "lblControlFilePath";
            this.lblControlFilePath.Size = new System.Drawing.Size(98, 13);
            this.lblControlFilePath.TabIndex = 0;
            this.lblControlFilePath.Text = "Control file folder";
            // 
            // txtControlFilePath
            // 
            this.txtControlFilePath.Location = new System.Drawing.Point(15, 34);
            this.txtControlFilePath.Name = "txtControlFilePath";
            this.txtControlFilePath.Size = new System.Drawing.Size(300, 20);
            this.txtControlFilePath.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(321, 32);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(30, 23);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(195, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(276, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSelectControlDialog
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(366, 107);
            this.Controls.Add(this.lblControlFilePath);
            this.Controls.Add(this.txtControlFilePath);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSelectControlDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PRILETOR - Select Control File Folder";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
