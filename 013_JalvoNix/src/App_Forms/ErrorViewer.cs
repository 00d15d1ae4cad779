/*
 * Lists error log entries for a date range in a grid and shows the details of the selected entry
 * below it. The pickers start one week back. FillErrors runs on Load and on each Refresh: it
 * queries ERRORLOG with two date parameters, binds the first result table and then hides four
 * detail columns. Selecting a row joins its description, assembly, version and both details into
 * the read-only text box. Read failures are logged to file and reported in a message box.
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
    /// Error log viewer (system menu Error_Log): the ERRORLOG rows of a date range, newest first,
    /// with the full description and details of the selected row.
    /// </summary>
    public class ErrorViewer : Form
    {
        private string MSG_TITLE = "PRILETOR - Error Viewer";
        private FlowLayoutPanel pnlFilter;
        private Label lblFrom;
        private Label lblTo;
        private DateTimePicker dtpFrom;
        private DateTimePicker dtpTo;
        private Button btnRefresh;
        private Button btnClose;
        private DataGridView dgvErrors;
        private TextBox txtDetails;

        public ErrorViewer()
        {
            InitializeComponent();
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Error Viewer");
            this.Text = MSG_TITLE;
            dtpTo.Value = DateTime.Today;
            // On the 10th, From is the 3rd and To is the 10th, and FillErrors includes both whole
            // days, so the range covers eight days.
            dtpFrom.Value = DateTime.Today.AddDays(-7);
        }

        private void ErrorViewer_Load(object sender, EventArgs e)
        {
            FillErrors();
        }

        /// <summary>
        /// Reads the rows from the start of the From day up to the end of the To day.
        /// </summary>
        private void FillErrors()
        {
            try
            {
                Database db = LogonInfo.CreateDatabase();
                // The parameter placeholders come from BuildParameterName, so their prefix matches
                // the database provider.
                string sql = "SELECT ERRORDATETIME, ERRORAPPLICATION, USERINITIALS, WORKSTATIONID, SECURITYLEVEL, LOGTYPE, ERRORDESCRIPTION, " +
                    "ERRORCLASS, ERRORMETHOD, ERRORASSEMBLY, ASSEMBLYVERSION, DETAIL1, DETAIL2 FROM ERRORLOG " +
                    "WHERE ERRORDATETIME >= " + db.BuildParameterName("FromDate") + " AND ERRORDATETIME < " + db.BuildParameterName("ToDate") +
                    " ORDER BY ERRORDATETIME DESC";
                using (DbCommand command = db.GetSqlStringCommand(sql))
                {
                    db.AddInParameter(command, "FromDate", DbType.DateTime, dtpFrom.Value.Date);
                    // The upper bound is the next midnight and is exclusive: a To date of the 10th
                    // gives ERRORDATETIME < the 11th at 00:00, so entries late on the 10th are
                    // kept, and .Date drops any time of day set in the pickers.
                    db.AddInParameter(command, "ToDate", DbType.DateTime, dtpTo.Value.Date.AddDays(1));
                    using (DataSet ds = db.ExecuteDataSet(command))
                    {
                        dgvErrors.DataSource = ds.Tables[0];
                    }
                }
                // The columns exist only after binding, and hidden columns still hold their cells,
                // so dgvErrors_SelectionChanged can still read them.
                foreach (string column in new string[] { "DETAIL1", "DETAIL2", "ERRORASSEMBLY", "ASSEMBLYVERSION" })
                {
                    dgvErrors.Columns[column].Visible = false;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToFile(ex, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
                MessageBox.Show(Localize.GetLocalText(0, "Unable to read the error log") + ": " + ex.Message, MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void dgvErrors_SelectionChanged(object sender, EventArgs e)
        {
            txtDetails.Text = string.Empty;
            if (dgvErrors.SelectedRows.Count > 0)
            {
                // MultiSelect is off and FullRowSelect is on, so this is the only selected row,
                // and Convert.ToString turns DBNull cells into empty text.
                DataGridViewRow row = dgvErrors.SelectedRows[0];
                txtDetails.Text = Convert.ToString(row.Cells["ERRORDESCRIPTION"].Value) + Environment.NewLine +
                    Convert.ToString(row.Cells["ERRORASSEMBLY"].Value) + " " + Convert.ToString(row.Cells["ASSEMBLYVERSION"].Value) + Environment.NewLine +
                    Convert.ToString(row.Cells["DETAIL1"].Value) + Environment.NewLine + Convert.ToString(row.Cells["DETAIL2"].Value);
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            FillErrors();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.pnlFilter = new FlowLayoutPanel();
            this.lblFrom = new Label();
            this.lblTo = new Label();
            this.dtpFrom = new DateTimePicker();
            this.dtpTo = new DateTimePicker();
            this.btnRefresh = new Button();
            this.btnClose = new Button();
            this.dgvErrors = new DataGridView();
            this.txtDetails = new TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvErrors)).BeginInit();
            this.SuspendLayout();
            this.lblFrom.AutoSize = true;
            this.lblFrom.Margin = new Padding(3, 8, 3, 0);
            this.lblFrom.Name = "lblFrom";
            this.lblFrom.Text = "From";
            this.dtpFrom.Format = DateTimePickerFormat.Short;
            this.dtpFrom.Name = "dtpFrom";
            this.dtpFrom.Width = 110;
            this.lblTo.AutoSize = true;
            this.lblTo.Margin = new Padding(3, 8, 3, 0);
            this.lblTo.Name = "lblTo";
            this.lblTo.Text = "To";
            this.dtpTo.Format = DateTimePickerFormat.Short;
            this.dtpTo.Name = "dtpTo";
            this.dtpTo.Width = 110;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(90, 25);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 25);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.pnlFilter.AutoSize = true;
            this.pnlFilter.Dock = DockStyle.Top;
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Controls.AddRange(new Control[] { this.lblFrom, this.dtpFrom, this.lblTo, this.dtpTo, this.btnRefresh, this.btnClose });
            this.dgvErrors.AllowUserToAddRows = false;
            this.dgvErrors.AllowUserToDeleteRows = false;
            this.dgvErrors.ReadOnly = true;
            this.dgvErrors.MultiSelect = false;
            this.dgvErrors.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvErrors.RowHeadersVisible = false;
            this.dgvErrors.Dock = DockStyle.Fill;
            this.dgvErrors.Name = "dgvErrors";
            this.dgvErrors.SelectionChanged += new EventHandler(this.dgvErrors_SelectionChanged);
            this.txtDetails.Dock = DockStyle.Bottom;
            this.txtDetails.Height = 120;
            this.txtDetails.Multiline = true;
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = ScrollBars.Both;
            this.txtDetails.Name = "txtDetails";
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(900, 560);
            this.Controls.Add(this.dgvErrors);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.pnlFilter);
            this.Font = new Font("Tahoma", 8.25F);
            this.MinimizeBox = false;
            this.Name = "ErrorViewer";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Error Viewer";
            this.Load += new EventHandler(this.ErrorViewer_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvErrors)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
