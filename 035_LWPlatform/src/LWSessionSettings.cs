/*
 * Shows a small dialog for two session values in minutes, a timeout and a shutdown time, which are
 * kept as rows of the SYSMGR table. On load it localizes the captions and then reads both values
 * into text boxes. Apply asks for confirmation, checks that the timeout is below the shutdown
 * time, copies both values into the public properties and writes them back. Key filters keep each
 * box to digits and Backspace, and the Validating handlers warn when the pair is out of order or a
 * box is empty. Errors in loading, refreshing and applying are logged to the database through
 * LWErrorHandler instead of being shown.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.OleDb;
using System.Data;

namespace LWPlatform
{
    public class LWSessionSettings : System.Windows.Forms.Form
    {
        public LWSessionSettings()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The title used by every message box is replaced here with its localized form, so the
            // literal on the field is only the lookup key and the fallback.
            strMsgTitle = Localize.GetLocalText(0, "Session Management");
        }

        /// <summary>
        /// A new Database is created by LogonInfo on each load and each apply and kept here, and no
        /// other member reads it.
        /// </summary>
        private Database db = null;
        /// <summary>
        /// Backing field for LockIntervalTime, which holds the timeout in minutes. It is set only
        /// after a successful check in btnApply_Click.
        /// </summary>
        private ulong LocktimeInterval;
        /// <summary>
        /// Gets or Sets the Locktime Interval
        /// </summary>
        public ulong LockIntervalTime
        {
            get
            {
                return LocktimeInterval;
            }
            set
            {
                LocktimeInterval = value;
            }
        }
        /// <summary>
        /// Backing field for ShutDownIntervalTime, which holds the shutdown time in minutes and is
        /// set next to the timeout in btnApply_Click.
        /// </summary>
        private ulong shutDownInterval;
        private string strMsgTitle = "Session Management";
        /// <summary>
        /// Gets or Sets the Shutdown Interval
        /// </summary>
        public ulong ShutDownIntervalTime
        {
            get
            {
                return shutDownInterval;
            }
            set
            {
                shutDownInterval = value;
            }
        }

        private void LwSessionSettings_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Captions are set before the database is queried, so the form is still labelled
                // if the queries below fail.
                RefreshGUI();

                string strSQL = "";

                db = LogonInfo.CreateDatabase();

                //Gets the Shutdown Intervaltime from Database 
                strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMSHUTDOWN'";
                // The scalar goes through ToString and int.Parse, so a value that is not an
                // integer lands in the catch block and the box keeps its empty text.
                int shutDownTime = int.Parse(db.ExecuteScalar(CommandType.Text, strSQL).ToString());
                txtShutDownIntervalTime.Text = shutDownTime.ToString();

                //Gets the Timeout from Database 
                strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT='SYSTEMTIMEOUT'";
                int timeOut = int.Parse(db.ExecuteScalar(CommandType.Text, strSQL).ToString());
                txtLockIntervalTime.Text = timeOut.ToString();

            }
            catch (Exception ex)
            {
                // Load errors are only logged, so the form still opens, with whatever the boxes
                // already hold.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        ///  Refreshes the GUI
        /// </summary>
        private void RefreshGUI()
        {
            try
            {
                // Each caption is looked up by numeric id and default text. Most use id 0, while
                // Apply and Close use their own ids.
                this.Text = Localize.GetLocalText(0, "Configure Session Settings");
                groupBox1.Text = Localize.GetLocalText(0, "Configure Time");
                lblTimeout.Text = Localize.GetLocalText(0, "Timeout");
                lblShutdown.Text = Localize.GetLocalText(0, "Shutdown");
                lblMin1.Text = Localize.GetLocalText(0, "In Minutes");
                lblMin2.Text = Localize.GetLocalText(0, "In Minutes");
                btnApply.Text = Localize.GetLocalText(686, "Apply");
                btnClose.Text = Localize.GetLocalText(346, "Close");
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// Occurs on click of Apply Button
        /// Stores the values of ShutDown and Timeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Nothing is checked or saved unless the user answers Yes, and No leaves both
                // boxes unchanged.
                if (MessageBox.Show(Localize.GetLocalText(0, "Do you want to save ?"), strMsgTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    {
                        if ((txtLockIntervalTime.Text != null) && txtShutDownIntervalTime.Text != null)
                        {
                            // The save needs the timeout to be strictly below the shutdown time.
                            // For example, timeout 10 and shutdown 30 saves, while 30 and 30 gives
                            // the "Could not save" message.
                            if (Convert.ToInt32(txtLockIntervalTime.Text) < Convert.ToInt32(txtShutDownIntervalTime.Text))
                            {
                                string strSQL = "";
                                // Both texts are parsed again as ulong to fill the properties,
                                // which callers can read after the dialog closes.
                                LockIntervalTime = ulong.Parse(txtLockIntervalTime.Text);
                                ShutDownIntervalTime = ulong.Parse(txtShutDownIntervalTime.Text);
                                LockIntervalTime = LockIntervalTime;
                                ShutDownIntervalTime = ShutDownIntervalTime;
                                // The shutdown row is written first, then the timeout row.
                                // ExecuteScalar is used only to run each UPDATE, and its result is
                                // ignored.
                                db = LogonInfo.CreateDatabase();
                                strSQL = "UPDATE SYSMGR Set SYSMGRLVAL =" + ShutDownIntervalTime.ToString() + " WHERE  SYSMGROPT='SYSTEMSHUTDOWN'";
                                db.ExecuteScalar(CommandType.Text, strSQL);
                                strSQL = "UPDATE SYSMGR Set SYSMGRLVAL =" + LockIntervalTime.ToString() + " WHERE  SYSMGROPT='SYSTEMTIMEOUT'";
                                db.ExecuteScalar(CommandType.Text, strSQL);
                            }
                            else
                            {
                                MessageBox.Show(Localize.GetLocalText(0, "Could not save. Please check values"), strMsgTitle);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText(0, "Please enter values"), strMsgTitle);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.MEDIUM.ToString(), Error.LOG_TYPE.ERROR.ToString());
            }
        }

        /// <summary>
        /// Occurs on click of Close Button 
        /// Closes the LwSessionSettings window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Rejecting a key by setting Handled stops that character from reaching the box. With
        /// MaxLength 3, typed input stays within 0 to 999.
        /// </summary>
        private void txtLockIntervalTime_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Validate(e))
                e.Handled = true;
        }

        /// <summary>
        /// Returns true for any character that char.IsNumber accepts and for Backspace, and false
        /// for every other key, including the minus sign and the decimal point.
        /// </summary>
        private static bool Validate(KeyPressEventArgs e)
        {
            if (char.IsNumber(e.KeyChar) || (e.KeyChar == Convert.ToChar(Keys.Back)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same filter as the timeout box, so the two boxes accept the same keys.
        /// </summary>
        private void txtShutDownIntervalTime_KeyPress(object sender, KeyPressEventArgs e)
        {

            if (!Validate(e))
                e.Handled = true;
        }

        /// <summary>
        /// Runs when focus leaves the timeout box. The warning only advises: e.Cancel is left
        /// unset, so focus still moves on, and Apply repeats the check.
        /// </summary>
        private void txtLockIntervalTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((txtLockIntervalTime.Text != "") && (txtShutDownIntervalTime.Text != ""))
            {
                // Equal values also warn here. For example, timeout 20 and shutdown 20 shows the
                // message because 20 >= 20.
                if (Convert.ToInt32(txtLockIntervalTime.Text) >= Convert.ToInt32(txtShutDownIntervalTime.Text))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Shutdown time should be greater than Timeout time"), strMsgTitle);
                }
            }
            else
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please Enter Values"), strMsgTitle);
                // An empty box is set to "0" after the prompt. For example, timeout "" with
                // shutdown "15" becomes timeout "0", which then passes the check in Apply.
                if (txtLockIntervalTime.Text == "")
                {
                    txtLockIntervalTime.Text = "0";
                }
                if (txtShutDownIntervalTime.Text == "")
                {
                    txtShutDownIntervalTime.Text = "0";
                }
            }
        }

        /// <summary>
        /// Mirrors the timeout box's Validating handler line for line, so leaving either box
        /// applies the same ordering and empty-value rules.
        /// </summary>
        private void txtShutDownIntervalTime_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((txtLockIntervalTime.Text != "") && (txtShutDownIntervalTime.Text != ""))
            {
                if (Convert.ToInt32(txtLockIntervalTime.Text) >= Convert.ToInt32(txtShutDownIntervalTime.Text))
                {
                    MessageBox.Show(Localize.GetLocalText(0, "Shutdown time should be greater than Timeout time"), strMsgTitle);
                }
            }
            else
            {
                MessageBox.Show(Localize.GetLocalText(0, "Please Enter Values"), strMsgTitle);
                if (txtLockIntervalTime.Text == "")
                {
                    txtLockIntervalTime.Text = "0";
                }
                if (txtShutDownIntervalTime.Text == "")
                {
                    txtShutDownIntervalTime.Text = "0";
                }
            }
        }

        /// <summary>
        /// The container holds designer components for Dispose, and the designer code below never
        /// fills it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtShutDownIntervalTime;
        private System.Windows.Forms.TextBox txtLockIntervalTime;
        private System.Windows.Forms.Label lblMin2;
        private System.Windows.Forms.Label lblShutdown;
        private System.Windows.Forms.Label lblMin1;
        private System.Windows.Forms.Label lblTimeout;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.Button btnClose;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called from Dispose rather than
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Besides layout, this wires the Load, KeyPress, Validating and Click handlers above. The
        /// form stays TopMost and is centred on its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.txtShutDownIntervalTime = new System.Windows.Forms.TextBox();
            this.txtLockIntervalTime = new System.Windows.Forms.TextBox();
            this.lblMin2 = new System.Windows.Forms.Label();
            this.lblShutdown = new System.Windows.Forms.Label();
            this.lblMin1 = new System.Windows.Forms.Label();
            this.lblTimeout = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnClose);
            this.groupBox1.Controls.Add(this.txtShutDownIntervalTime);
            this.groupBox1.Controls.Add(this.txtLockIntervalTime);
            this.groupBox1.Controls.Add(this.lblMin2);
            this.groupBox1.Controls.Add(this.lblShutdown);
            this.groupBox1.Controls.Add(this.lblMin1);
            this.groupBox1.Controls.Add(this.lblTimeout);
            this.groupBox1.Controls.Add(this.btnApply);
            this.groupBox1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 18);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(307, 192);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configure Time";
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(156, 147);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // txtShutDownIntervalTime
            // 
            this.txtShutDownIntervalTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtShutDownIntervalTime.Location = new System.Drawing.Point(127, 63);
            this.txtShutDownIntervalTime.MaxLength = 3;
            this.txtShutDownIntervalTime.Name = "txtShutDownIntervalTime";
            this.txtShutDownIntervalTime.Size = new System.Drawing.Size(100, 21);
            this.txtShutDownIntervalTime.TabIndex = 8;
            this.txtShutDownIntervalTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtShutDownIntervalTime_KeyPress);
            this.txtShutDownIntervalTime.Validating += new System.ComponentModel.CancelEventHandler(this.txtShutDownIntervalTime_Validating);
            // 
            // txtLockIntervalTime
            // 
            this.txtLockIntervalTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLockIntervalTime.Location = new System.Drawing.Point(127, 24);
            this.txtLockIntervalTime.MaxLength = 3;
            this.txtLockIntervalTime.Name = "txtLockIntervalTime";
            this.txtLockIntervalTime.Size = new System.Drawing.Size(100, 21);
            this.txtLockIntervalTime.TabIndex = 7;
            this.txtLockIntervalTime.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtLockIntervalTime_KeyPress);
            this.txtLockIntervalTime.Validating += new System.ComponentModel.CancelEventHandler(this.txtLockIntervalTime_Validating);
            // 
            // lblMin2
            // 
            this.lblMin2.AutoSize = true;
            this.lblMin2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMin2.Location = new System.Drawing.Point(233, 66);
            this.lblMin2.Name = "lblMin2";
            this.lblMin2.Size = new System.Drawing.Size(57, 13);
            this.lblMin2.TabIndex = 6;
            this.lblMin2.Text = "In Minutes";
            // 
            // lblShutdown
            // 
            this.lblShutdown.AutoSize = true;
            this.lblShutdown.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShutdown.Location = new System.Drawing.Point(29, 66);
            this.lblShutdown.Name = "lblShutdown";
            this.lblShutdown.Size = new System.Drawing.Size(55, 13);
            this.lblShutdown.TabIndex = 5;
            this.lblShutdown.Text = "Shutdown";
            // 
            // lblMin1
            // 
            this.lblMin1.AutoSize = true;
            this.lblMin1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMin1.Location = new System.Drawing.Point(233, 27);
            this.lblMin1.Name = "lblMin1";
            this.lblMin1.Size = new System.Drawing.Size(57, 13);
            this.lblMin1.TabIndex = 4;
            this.lblMin1.Text = "In Minutes";
            // 
            // lblTimeout
            // 
            this.lblTimeout.AutoSize = true;
            this.lblTimeout.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimeout.Location = new System.Drawing.Point(29, 24);
            this.lblTimeout.Name = "lblTimeout";
            this.lblTimeout.Size = new System.Drawing.Size(45, 13);
            this.lblTimeout.TabIndex = 3;
            this.lblTimeout.Text = "Timeout";
            // 
            // btnApply
            // 
            this.btnApply.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnApply.Location = new System.Drawing.Point(75, 147);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 2;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // LWSessionSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(333, 232);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LWSessionSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure Session Settings";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.LwSessionSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
