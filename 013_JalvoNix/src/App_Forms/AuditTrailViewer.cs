/*
 * Searches the audit trail by two filter texts and shows the result in a read-only grid. Search
 * trims both boxes, passes them to LWAuditFactory.getAuditInfo and binds the DataTable it returns.
 * Any exception is logged to file and shown in a message box, and the grid keeps what it showed
 * before. Pressing Enter runs Search because btnSearch is the AcceptButton.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LWPlatform;

namespace JalvoNix
{
    /// <summary>
    /// Audit trail viewer (system menu Audit_Trail): the AUDITTRAIL rows whose object type and
    /// object id start with the texts entered, as LWAuditFactory.getAuditInfo gives them.
    /// </summary>
    public class AuditTrailViewer : Form
    {
        private string MSG_TITLE = "PRILETOR - Audit Trail Viewer";
        private FlowLayoutPanel pnlFilter;
        private Label lblObjectType;
        private Label lblObjectId;
        private TextBox txtObjectType;
        private TextBox txtObjectId;
        private Button btnSearch;
        private Button btnClose;
        private DataGridView dgvAuditTrail;

        public AuditTrailViewer()
        {
            InitializeComponent();
            // The localized title replaces the designer text and is kept as the caption for
            // message boxes.
            MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Audit Trail Viewer");
            this.Text = MSG_TITLE;
            lblObjectType.Text = Localize.GetLocalText(0, "Object Type");
            lblObjectId.Text = Localize.GetLocalText(0, "Object ID");
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            try
            {
                DataTable auditInfo = new LWAuditFactory().getAuditInfo(txtObjectType.Text.Trim(), txtObjectId.Text.Trim());
                dgvAuditTrail.DataSource = auditInfo;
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

        /// <summary>
        /// The grid is added before the filter panel, so the Top-docked panel is laid out first and
        /// the Fill grid takes the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlFilter = new FlowLayoutPanel();
            this.lblObjectType = new Label();
            this.lblObjectId = new Label();
            this.txtObjectType = new TextBox();
            this.txtObjectId = new TextBox();
            this.btnSearch = new Button();
            this.btnClose = new Button();
            this.dgvAuditTrail = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAuditTrail)).BeginInit();
            this.SuspendLayout();
            this.lblObjectType.AutoSize = true;
            this.lblObjectType.Margin = new Padding(3, 8, 3, 0);
            this.lblObjectType.Name = "lblObjectType";
            this.lblObjectType.Text = "Object Type";
            this.txtObjectType.Name = "txtObjectType";
            this.txtObjectType.Width = 150;
            this.lblObjectId.AutoSize = true;
            this.lblObjectId.Margin = new Padding(3, 8, 3, 0);
            this.lblObjectId.Name = "lblObjectId";
            this.lblObjectId.Text = "Object ID";
            this.txtObjectId.Name = "txtObjectId";
            this.txtObjectId.Width = 150;
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new Size(90, 25);
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 25);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.pnlFilter.AutoSize = true;
            this.pnlFilter.Dock = DockStyle.Top;
            this.pnlFilter.Name = "pnlFilter";
            this.pnlFilter.Controls.AddRange(new Control[] { this.lblObjectType, this.txtObjectType, this.lblObjectId, this.txtObjectId, this.btnSearch, this.btnClose });
            this.dgvAuditTrail.AllowUserToAddRows = false;
            this.dgvAuditTrail.AllowUserToDeleteRows = false;
            this.dgvAuditTrail.ReadOnly = true;
            this.dgvAuditTrail.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvAuditTrail.RowHeadersVisible = false;
            this.dgvAuditTrail.Dock = DockStyle.Fill;
            this.dgvAuditTrail.Name = "dgvAuditTrail";
            this.AcceptButton = this.btnSearch;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(900, 560);
            this.Controls.Add(this.dgvAuditTrail);
            this.Controls.Add(this.pnlFilter);
            this.Font = new Font("Tahoma", 8.25F);
            this.MinimizeBox = false;
            this.Name = "AuditTrailViewer";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "PRILETOR - Audit Trail Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.dgvAuditTrail)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
