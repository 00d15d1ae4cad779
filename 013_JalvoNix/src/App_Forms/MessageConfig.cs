/*
 * Edits the re-service interval held in one SYSMGR row. Load creates the Database kept in
 * theConnection and shows the stored SYSMGRLVAL clamped to the box range of 0 to 1,000,000,
 * leaving 0 when the row or the value is missing. Save inserts the row when none exists and
 * otherwise updates it through SysMgrSettings, both times with field type IL, and the form stays
 * open afterwards. Failures in either step are logged to file and shown in a message box.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    /// <summary>
    /// Message queue configuration (system menu Message_Queue_Config): the re-service interval
    /// that MessageQueue.ReServiceInterval reads (SYSMGR RESERVICEINTERVAL, a long value).
    /// </summary>
    public class MessageConfig : Form
    {
        /// <summary>
        /// This is the single option key used for reading, the existence check, the insert and the
        /// update.
        /// </summary>
        internal const string ReServiceIntervalOption = "RESERVICEINTERVAL";

        private string MSG_TITLE = "PRILETOR - Message Queue Configuration";
        /// <summary>
        /// It is set only in MessageConfig_Load and reused by btnSave_Click, so Save relies on Load
        /// having created it.
        /// </summary>
        private Database theConnection;
        private Label lblReServiceInterval;
        private NumericUpDown nudReServiceInterval;
        private Button btnSave;
        private Button btnClose;

        public MessageConfig()
        {
            InitializeComponent();
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Message Queue Configuration");
            this.Text = MSG_TITLE;
            lblReServiceInterval.Text = Localize.GetLocalText(0, "Re-service interval");
        }

        private void MessageConfig_Load(object sender, EventArgs e)
        {
            try
            {
                theConnection = LogonInfo.CreateDatabase();
                DataTable sysMgr = SysMgrSettings.GetSysMgrValueBySYSMGROPT(theConnection, ReServiceIntervalOption);
                if (sysMgr.Rows.Count > 0 && sysMgr.Rows[0]["SYSMGRLVAL"] != DBNull.Value)
                {
                    // A stored 2500000 shows as 1000000, and a stored -5 shows as 0.
                    nudReServiceInterval.Value = Math.Min(nudReServiceInterval.Maximum, Math.Max(0, Convert.ToDecimal(sysMgr.Rows[0]["SYSMGRLVAL"])));
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                MessageBox.Show(ex.Message, MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The value is cast to long and turned into text for the update path.
                string value = ((long)nudReServiceInterval.Value).ToString();
                // Existence is checked again at save time, so a row added since Load is updated
                // instead of inserted.
                if (SysMgrSettings.GetSysMgrValueBySYSMGROPT(theConnection, ReServiceIntervalOption).Rows.Count == 0)
                {
                    using (DbCommand command = theConnection.GetSqlStringCommand("INSERT INTO SYSMGR (SYSMGROPT, SYSMGRLVAL, SYSFIELDTYPE) VALUES (" +
                        theConnection.BuildParameterName("SYSMGROPT") + ", " + theConnection.BuildParameterName("SYSMGRLVAL") + ", 'IL')"))
                    {
                        theConnection.AddInParameter(command, "SYSMGROPT", DbType.String, ReServiceIntervalOption);
                        // The insert binds the value as Int32, which the box maximum of 1,000,000
                        // fits, while the update below passes it as text.
                        theConnection.AddInParameter(command, "SYSMGRLVAL", DbType.Int32, (int)nudReServiceInterval.Value);
                        theConnection.ExecuteNonQuery(command);
                    }
                }
                else
                {
                    SysMgrSettings.UpdateSysMgrValueBySYSMGROPT(theConnection, ReServiceIntervalOption, value, "IL");
                }
                MessageBox.Show(Localize.GetLocalText(0, "Message queue configuration saved"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                MessageBox.Show(ex.Message, MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblReServiceInterval = new Label();
            this.nudReServiceInterval = new NumericUpDown();
            this.btnSave = new Button();
            this.btnClose = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudReServiceInterval)).BeginInit();
            this.SuspendLayout();
            this.lblReServiceInterval.AutoSize = true;
            this.lblReServiceInterval.Location = new Point(12, 19);
            this.lblReServiceInterval.Name = "lblReServiceInterval";
            this.lblReServiceInterval.Text = "Re-service interval";
            this.nudReServiceInterval.Location = new Point(170, 15);
            this.nudReServiceInterval.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.nudReServiceInterval.Name = "nudReServiceInterval";
            this.nudReServiceInterval.Size = new Size(100, 21);
            this.btnSave.Location = new Point(84, 56);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(90, 25);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnClose.Location = new Point(180, 56);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 25);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(290, 95);
            this.Controls.Add(this.lblReServiceInterval);
            this.Controls.Add(this.nudReServiceInterval);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageConfig";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Message Queue Configuration";
            this.Load += new EventHandler(this.MessageConfig_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudReServiceInterval)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
