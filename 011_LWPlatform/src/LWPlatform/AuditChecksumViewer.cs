/*
 * Finds audit-trail rows whose stored checksum no longer matches one recomputed from the row's own
 * values, and lets a user with the right privilege rewrite those checksums after an electronic
 * signature. A View click turns the date filter into SQL and runs the query on a thread-pool
 * thread through an asynchronous delegate. That call's callback posts back to the UI thread, which
 * starts a BackgroundWorker that recomputes each row's checksum and streams the mismatching rows
 * into dtInvalidChecksum, the table bound to the grid. A Validate click starts a second worker
 * that recomputes checksums for those rows; its progress handler writes each new value back to
 * AUDITTRAIL on the UI thread and colours the row. GenerateChecksum is shared by both workers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Oracle;

namespace LWPlatform
{
    /// <summary>
    /// Most state here is read and written on the UI thread. The fetch callback runs on a
    /// thread-pool thread and touches only isTaskRunning and theRecordAsyncContext, and it holds
    /// syncLock while it does.
    /// </summary>
    public class AuditChecksumViewer : Form
    {
        #region Variables

        /// <summary>
        /// Guards isTaskRunning and theRecordAsyncContext, which viewBtn_Click sets on the UI
        /// thread and the fetch callback clears on a pool thread.
        /// </summary>
        private readonly object syncLock = new object();
        StringBuilder cmdString;
        Database theConn;
        /// <summary>
        /// A new DataSet is created on each View click. The SQL Server path fills this DataSet,
        /// while the Oracle path replaces it with the DataSet its query returns; in both cases
        /// Tables[0] then holds the fetched rows.
        /// </summary>
        DataSet theAuditRecordsDS;
        RecordAsyncContext theRecordAsyncContext;
        /// <summary>
        /// True from a successful BeginInvoke until the fetch callback finishes. While it is set,
        /// further View clicks only show a busy message.
        /// </summary>
        bool isTaskRunning;
        StringBuilder criteriaString;
        private string FifthCriteria;
        private string SixthCriteria;
        /// <summary>
        /// Filled by BuildCriteria with the WHERE text for the next query.
        /// </summary>
        private string Criteria;
        /// <summary>
        /// The grid's data source. Its column order must match the SELECT in viewBtn_Click, because
        /// bg_DoWork copies fetched rows into it by position.
        /// </summary>
        private DataTable dtInvalidChecksum;
        private BackgroundWorker bg;
        private DataTable dtOriginal;
        private BackgroundWorker bgValidateChecksumWorker;
        /// <summary>
        /// Read once at load. It is the version number written with every repaired checksum.
        /// </summary>
        private int checksumVersionNumber;
        private string auditErrorsFixed;
        private string noErrorsFound;
        /// <summary>
        /// Set only by SetPrivilege. It decides whether Validate is enabled once invalid rows are
        /// found.
        /// </summary>
        private bool isFixInvalidRecordsPrivilege;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AuditChecksumViewer()
        {
            InitializeComponent();
            SetI18NStrings();
            cmdString = new StringBuilder();
            // One Database object serves the whole life of the form. The privilege queries, the
            // fetch and the checksum updates all go through it.
            theConn = LogonInfo.CreateDatabase();
            criteriaString = new StringBuilder();
            this.Load += new EventHandler(AuditChecksumViewer_Load);
        }
        #endregion

        #region Events

        private void AuditChecksumViewer_Load(object sender, EventArgs e)
        {
            try
            {
                progressBar1.Visible = false;
                auditRecordGridView.AutoGenerateColumns = true;
                SetPrivilege();
                // Validate stays off until a fetch finds mismatching rows and the user holds the
                // fix privilege.
                validateChecksumBtn.Enabled = false;
                dtpStartDate.Value = DateTime.Now;
                dtpEndDate.Value = DateTime.Now;
                // Caching the version here means a version change made while the form is open does
                // not affect the numbers written by the UPDATEs.
                checksumVersionNumber = LWChecksumGenerator.GetCurrentChecksumVersion();
                PrepareDataTableStructure();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the raw column names that AutoGenerateColumns put into the headers with spaced
        /// captions. It has to run after the DataSource is set, because the columns do not exist
        /// before that. Any column missing from this switch keeps its raw name.
        /// </summary>
        private void ChangeColumnHeaderCaptions()
        {
            foreach (DataGridViewColumn col in this.auditRecordGridView.Columns)
            {
                switch (Convert.ToString(col.HeaderText).Trim())
                {
                    case "KEYCOUNTER":
                        col.HeaderText = "Key Counter";
                        break;
                    case "OBJECTTYPE":
                        col.HeaderText = "Object Type";
                        break;
                    case "PROPERTYNAME":
                        col.HeaderText = "Property Name";
                        break;
                    case "OBJECTID":
                        col.HeaderText = "Object Id";
                        break;
                    case "USERID":
                        col.HeaderText = "User Id";
                        break;
                    case "CHANGEDATETIME":
                        col.HeaderText = "Change DateTime";
                        break;
                    case "PROPERTYDATATYPE":
                        col.HeaderText = "Property Datatype";
                        break;
                    case "OLDVALUETEXT":
                        col.HeaderText = "Old Value Text";
                        break;
                    case "NEWVALUETEXT":
                        col.HeaderText = "New Value Text";
                        break;
                    case "OLDVALUENUMBER":
                        col.HeaderText = "Old Value Number";
                        break;
                    case "NEWVALUENUMBER":
                        col.HeaderText = "New Value Number";
                        break;
                    case "OLDVALUEDATE":
                        col.HeaderText = "Old Value Date";
                        break;
                    case "NEWVALUEDATE":
                        col.HeaderText = "New Value Date";
                        break;
                    case "REASON":
                        col.HeaderText = "Reason";
                        break;
                    case "ADDITIONALINFORMATION":
                        col.HeaderText = "Additional Information";
                        break;
                    case "AUDITTYPE":
                        col.HeaderText = "Audit Type";
                        break;
                    case "OLDLONGTEXT":
                        col.HeaderText = "Old Long Text";
                        break;
                    case "NEWLONGTEXT":
                        col.HeaderText = "New Long Text";
                        break;
                    case "AUDITCHECKSUM":
                        col.HeaderText = "Audit Checksum";
                        break;
                    case "CHECKSUMVERSION":
                        col.HeaderText = "Checksum Version";
                        break;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Grants the fix privilege in two ways: the user's group-membership value is SUPER_OWNER
        /// (compared case-insensitively), or at least one PRIV row for AUDIT_FIXCHKSUM exists. The
        /// second query runs only when the first one returned a non-null value. Apostrophes in the
        /// user id are doubled so that the id stays inside the SQL literal.
        /// </summary>
        private void SetPrivilege()
        {
            if (theConn != null)
            {
                string userId = Convert.ToString(LogonInfo.UserID, CultureInfo.InvariantCulture).Replace("'", "''");
                string cmdString = string.Format(CultureInfo.InvariantCulture, "SELECT URVALUE FROM URESOURCE WHERE UNUMBER = '{0}' AND URTYPE='OGRPMEMB'", userId);
                object result = theConn.ExecuteScalar(System.Data.CommandType.Text, cmdString);
                if (result != null && result != DBNull.Value)
                {
                    if (Convert.ToString(result, CultureInfo.InvariantCulture).Equals("SUPER_OWNER", StringComparison.OrdinalIgnoreCase))
                    {
                        isFixInvalidRecordsPrivilege = true;
                        return;
                    }
                    cmdString = string.Format(CultureInfo.InvariantCulture, "SELECT COUNT(*) FROM URESOURCE WHERE UNUMBER = '{0}' AND URVALUE='AUDIT_FIXCHKSUM' AND URTYPE='PRIV'", userId);
                    result = theConn.ExecuteScalar(System.Data.CommandType.Text, cmdString);
                    if (result != null && result != DBNull.Value && Convert.ToInt32(result,CultureInfo.InvariantCulture) > 0)
                    {
                        isFixInvalidRecordsPrivilege = true;
                    }
                }
            }
        }

        /// <summary>
        /// Columns are added untyped and in the same order as the fetch SELECT. Rows.Add(object[])
        /// in bg_ProgressChanged depends on that positional match.
        /// </summary>
        private void PrepareDataTableStructure()
        {
            dtInvalidChecksum = new DataTable();
            dtInvalidChecksum.Columns.Add("KEYCOUNTER");
            dtInvalidChecksum.Columns.Add("OBJECTTYPE");
            dtInvalidChecksum.Columns.Add("OBJECTID");
            dtInvalidChecksum.Columns.Add("PROPERTYNAME");
            dtInvalidChecksum.Columns.Add("USERID");
            dtInvalidChecksum.Columns.Add("CHANGEDATETIME");
            dtInvalidChecksum.Columns.Add("PROPERTYDATATYPE");
            dtInvalidChecksum.Columns.Add("OLDVALUETEXT");
            dtInvalidChecksum.Columns.Add("NEWVALUETEXT");
            dtInvalidChecksum.Columns.Add("OLDVALUENUMBER");
            dtInvalidChecksum.Columns.Add("NEWVALUENUMBER");
            dtInvalidChecksum.Columns.Add("OLDVALUEDATE");
            dtInvalidChecksum.Columns.Add("NEWVALUEDATE");
            dtInvalidChecksum.Columns.Add("REASON");
            dtInvalidChecksum.Columns.Add("ADDITIONALINFORMATION");
            dtInvalidChecksum.Columns.Add("AUDITTYPE");
            dtInvalidChecksum.Columns.Add("OLDLONGTEXT");
            dtInvalidChecksum.Columns.Add("NEWLONGTEXT");
            dtInvalidChecksum.Columns.Add("AUDITCHECKSUM");
            dtInvalidChecksum.Columns.Add("CHECKSUMVERSION");
        }

        private void SetI18NStrings()
        {
            this.Text = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "Audit Trail Checksum Viewer");
            lblStartDateTime.Text = Localize.GetLocalText(0, "Start Date");
            lblEndDateTime.Text = Localize.GetLocalText(0, "End Date");
            validateChecksumBtn.Text = Localize.GetLocalText(0, "Validate");
            closeBtn.Text = Localize.GetLocalText(346, "Close");
            viewBtn.Text = Localize.GetLocalText(0, "View");
            // The completion and no-error messages are looked up once here so the worker
            // completion handlers can reuse them.
            auditErrorsFixed = Localize.GetLocalText(0, "Audit errors fixed");
            noErrorsFound = Localize.GetLocalText(0, "No errors found");
        }

        /// <summary>
        /// Nothing happens unless the signature dialog returns OK. A fresh worker is built on every
        /// run. The button is disabled before the worker starts, and nothing in this form
        /// re-enables it until a new fetch completes, so only one repair runs at a time. The table
        /// passed in is the same one bound to the grid.
        /// </summary>
        private void validateChecksumBtn_Click(object sender, EventArgs e)
        {
            ESignDialog eSignDialog = new ESignDialog();
            if (eSignDialog.ShowDialog() == DialogResult.OK)
            {
                bgValidateChecksumWorker = new BackgroundWorker();
                bgValidateChecksumWorker.WorkerReportsProgress = true;
                bgValidateChecksumWorker.DoWork += bgValidateChecksumWorker_DoWork;
                bgValidateChecksumWorker.ProgressChanged += bgValidateChecksumWorker_ProgressChanged;
                bgValidateChecksumWorker.RunWorkerCompleted += bgValidateChecksumWorker_RunWorkerCompleted;
                lblProgressMessage.Text = Localize.GetLocalText(0, "Fixing checksum errors...");
                this.progressBar1.Visible = true;
                this.Update();
                validateChecksumBtn.Enabled = false;
                var eSignComment = eSignDialog.ESignComments;
                bgValidateChecksumWorker.RunWorkerAsync(new ValidateWorkerArgument(eSignComment, this.dtInvalidChecksum));
            }
        }

        private void bgValidateChecksumWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result throws when the worker ended with an error, so the success
                // message appears only after a run that finished cleanly.
                var result = e.Result;
                progressBar1.Value = 0;
                progressBar1.Visible = false;
                lblProgressMessage.Text = string.Empty;
                this.Update();
                MessageBox.Show(this, auditErrorsFixed, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on the UI thread. For each ChecksumRecord it writes the new checksum and the cached
        /// version to the row identified by KEYCOUNTER, then turns the visible cell green. This
        /// lookup assumes grid row RowIndex still shows dtInvalidChecksum row RowIndex. A null
        /// UserState only moves the bar forward.
        /// </summary>
        private void bgValidateChecksumWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                var checksumRecord = e.UserState as ChecksumRecord;
                if (checksumRecord != null)
                {
                    string updateQuery = string.Format(CultureInfo.InvariantCulture, "UPDATE AUDITTRAIL SET AUDITCHECKSUM = '{0}', CHECKSUMVERSION ='{1}' WHERE KEYCOUNTER ='{2}'",
                        checksumRecord.ChecksumValue, checksumVersionNumber, checksumRecord.KeyCounter);
                    theConn.ExecuteNonQuery(System.Data.CommandType.Text, updateQuery);
                    this.auditRecordGridView.SuspendLayout();
                    this.auditRecordGridView.Rows[checksumRecord.RowIndex].Cells[1].Style.BackColor = Color.Green;
                    this.auditRecordGridView.ResumeLayout();
                    this.auditRecordGridView.Invalidate();
                }
                progressBar1.Value = e.ProgressPercentage;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on the worker thread and only computes checksums; all database writes happen in the
        /// progress handler. Passing false makes GenerateChecksum use version 0 instead of the
        /// row's CHECKSUMVERSION. Column 0 is KEYCOUNTER. The percentage is taken before the row
        /// counts as done. With 3 rows the reports are 0, 33 and 66, so the bar never reports 100.
        /// </summary>
        private void bgValidateChecksumWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var argument = e.Argument as ValidateWorkerArgument;
                if (argument != null)
                {
                    DataTable dt = argument.TheDataTable;
                    int currentChecksumVersion = 0;
                    if (dt != null)
                    {
                        int rowCount = dt.Rows.Count;
                        for (int i = 0; i < rowCount; i++)
                        {
                            string checksum = GenerateChecksum(dt, i, currentChecksumVersion, false);
                            int percentageComplete = (i * 100) / rowCount;
                            this.bgValidateChecksumWorker.ReportProgress(percentageComplete, new ChecksumRecord(i, Convert.ToInt32(dt.Rows[i][0]), checksum));
                        }
                        e.Result = argument.ESignComment;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through BeginInvoke, so every control update is marshalled
        /// with Invoke. The marquee bar covers the query, which reports no progress. The cancel
        /// flag is checked only after the query has returned. When the flag is set, the method
        /// returns isCancelled as true and leaves the marquee showing.
        /// </summary>
        private void RunAuditTrailRecordFetcherAsync(string sqlCommand, RecordAsyncContext recordAsyncContext, out bool isCancelled)
        {
            isCancelled = false;
            try
            {
                this.Invoke(new Action(() =>
                {
                    this.progressBar1.Visible = true;
                    this.progressBar1.Style = ProgressBarStyle.Marquee;
                    lblProgressMessage.Text = Localize.GetLocalText(0, "Executing query...");
                }));
                if (LogonInfo.DatabaseType.ToUpper().Equals("SQLSERVER"))
                {
                    DbCommand dbCommandWrapper = theConn.GetSqlStringCommand(sqlCommand);
                    // 3600 seconds gives long date ranges up to an hour to finish before the
                    // command times out.
                    dbCommandWrapper.CommandTimeout = 3600;
                    dbCommandWrapper.CommandType = CommandType.Text;
                    dbCommandWrapper.Connection = theConn.CreateConnection();
                    DbDataAdapter dbDataAdapter = theConn.GetDataAdapter();
                    dbDataAdapter.SelectCommand = dbCommandWrapper;
                    dbDataAdapter.Fill(theAuditRecordsDS);
                }
                else
                {
                    // OracleDatabase is built from the configured connection string with every
                    // segment that mentions PROVIDER removed, and empty segments dropped. For
                    // example, "Provider=X;Data Source=db;" becomes "Data Source=db;".
                    char[] separators = { ';' };
                    string[] parameters = theConn.ConnectionString.Split(separators);
                    string _connectionString = string.Empty;
                    foreach (string connectionParameter in parameters)
                    {
                        if (!connectionParameter.ToUpper().Contains("PROVIDER") && !string.IsNullOrEmpty(connectionParameter))
                        {
                            _connectionString += connectionParameter + ";";
                        }
                    }
                    OracleDatabase ObjDatabase = new OracleDatabase(_connectionString);
                    theAuditRecordsDS = ObjDatabase.ExecuteDataSet(System.Data.CommandType.Text, sqlCommand);
                }
                if (recordAsyncContext.IsCancelling)
                {
                    isCancelled = true;
                    return;
                }
                this.Invoke(new Action(() =>
                {
                    this.progressBar1.Visible = false;
                    this.progressBar1.Style = ProgressBarStyle.Blocks;
                    lblProgressMessage.Text = string.Empty;
                }));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the fetch ends. EndInvoke must be called to collect
        /// the out value and any exception the query threw. The busy flag is cleared before
        /// anything is posted, so the user can start another fetch as soon as this callback is
        /// done. The AsyncOperation was created on the UI thread, so PostOperationCompleted runs
        /// its lambda there.
        /// </summary>
        private void RunAuditTrailRecordFetcherAsyncCallback(IAsyncResult ar)
        {
            // The asynchronous call's result object is cast to the remoting AsyncResult because
            // that is how the delegate that was invoked is recovered for EndInvoke.
            var del = (AuditTrailRecordFetcher)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
            var asyncOp = (AsyncOperation)ar.AsyncState;
            bool isCancelled;
            Exception fetchError = null;
            try
            {
                del.EndInvoke(out isCancelled, ar);
            }
            catch (Exception ex)
            {
                fetchError = ex;
            }
            lock (syncLock)
            {
                isTaskRunning = false;
                theRecordAsyncContext = null;
            }
            if (fetchError != null)
            {
                asyncOp.PostOperationCompleted((e) =>
                {
                    progressBar1.Visible = false;
                    progressBar1.Style = ProgressBarStyle.Blocks;
                    lblProgressMessage.Text = string.Empty;
                    MessageBox.Show(this, fetchError.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }, null);
                return;
            }
            asyncOp.PostOperationCompleted((e) => RunAuditTrailRecordFetcherCompleted(), null);
        }

        private void RunAuditTrailRecordFetcherCompleted()
        {
            bg = new BackgroundWorker();
            bg.WorkerReportsProgress = true;
            bg.RunWorkerCompleted += bg_RunWorkerCompleted;
            bg.ProgressChanged += bg_ProgressChanged;
            bg.DoWork += bg_DoWork;
            if (theAuditRecordsDS != null && theAuditRecordsDS.Tables[0].Rows.Count > 0)
            {
                lblProgressMessage.Text = Localize.GetLocalText(0, "Loading data...");
                this.progressBar1.Visible = true;
                this.Update();
                this.dtInvalidChecksum.Rows.Clear();
                auditRecordGridView.DataSource = dtInvalidChecksum;
                auditRecordGridView.Columns["KEYCOUNTER"].Visible = false;
                auditRecordGridView.Columns["AUDITCHECKSUM"].Visible = false;
                auditRecordGridView.Columns["CHECKSUMVERSION"].Visible = false;
                bg.RunWorkerAsync(theAuditRecordsDS.Tables[0]);
                ChangeColumnHeaderCaptions();
                auditRecordGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            }
        }

        /// <summary>
        /// Every row in the grid is a mismatch, so every row is marked red. Validate is enabled
        /// only when at least one row exists and the user holds the fix privilege.
        /// </summary>
        private void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar1.Value = 0;
            progressBar1.Visible = false;
            lblProgressMessage.Text = string.Empty;
            this.Update();
            if (e.Error != null)
            {
                MessageBox.Show(this, e.Error.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int i = 0; i < auditRecordGridView.Rows.Count; i++)
            {
                auditRecordGridView.Rows[i].Cells[1].Style.BackColor = Color.Red;
            }
            if (auditRecordGridView.Rows.Count == 0)
            {
                MessageBox.Show(this, noErrorsFound, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            else
            {
                validateChecksumBtn.Enabled = isFixInvalidRecordsPrivilege ? true : false;
            }
        }

        /// <summary>
        /// Rows are created and added here on the UI thread because dtInvalidChecksum is bound to
        /// the grid. A null UserState is only a progress tick.
        /// </summary>
        private void bg_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
            var row = e.UserState as object[];
            if (row != null)
            {
                auditRecordGridView.SuspendLayout();
                this.dtInvalidChecksum.Rows.Add(row);
                auditRecordGridView.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Compares each row's stored AUDITCHECKSUM, ignoring case, with one recomputed using that
        /// row's own CHECKSUMVERSION. A row is copied field by field only on a mismatch. A matching
        /// row still reports progress, with a null state. The copy is positional, so fetched column
        /// j goes into dtInvalidChecksum column j.
        /// </summary>
        private void bg_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            DataTable dtOriginal = e.Argument as DataTable;
            int rowCount = dtOriginal.Rows.Count;
            var currentChecksumVersion = 0;
            for (int i = 0; i < rowCount; i++)
            {
                string checksum = Convert.ToString(dtOriginal.Rows[i]["AUDITCHECKSUM"]);
                string generatedChecksum = GenerateChecksum(dtOriginal, i, currentChecksumVersion, true);
                object[] invalidRow = null;
                if (!checksum.Equals(generatedChecksum, StringComparison.OrdinalIgnoreCase))
                {
                    invalidRow = new object[dtOriginal.Columns.Count];
                    for (int j = 0; j < dtOriginal.Columns.Count; j++)
                    {
                        invalidRow[j] = dtOriginal.Rows[i][j];
                    }
                }
                int percentageComplete = (i * 100) / rowCount;
                worker.ReportProgress(percentageComplete, invalidRow);
            }
        }

        /// <summary>
        /// The incoming currentChecksumVersion value is always overwritten: it becomes the row's
        /// CHECKSUMVERSION when useExistingChecksumVersion is true, and 0 otherwise. Text fields
        /// have apostrophes doubled before hashing. A DBNull text value becomes an empty string
        /// through ToString. A data type not listed in the switches leaves all value slots null.
        /// </summary>
        private string GenerateChecksum(DataTable dt, int i, int currentChecksumVersion, bool useExistingChecksumVersion)
        {
            object oldValue = null;
            object newValue = null;
            string dataType = string.Empty;
            string propertyName = Convert.ToString(dt.Rows[i]["PROPERTYNAME"]);
            propertyName = propertyName.Replace("'", "''");
            string reason = Convert.ToString(dt.Rows[i]["REASON"]);
            reason = reason.Replace("'", "''");
            dataType = Convert.ToString(dt.Rows[i]["PROPERTYDATATYPE"]);
            currentChecksumVersion = useExistingChecksumVersion ? Convert.ToInt32(dt.Rows[i]["CHECKSUMVERSION"]) : 0;
            switch (dataType)
            {
                case "CHAR":
                case "STRING":
                    oldValue = dt.Rows[i]["OLDVALUETEXT"];
                    oldValue = oldValue.ToString().Replace("'", "''");
                    newValue = dt.Rows[i]["NEWVALUETEXT"];
                    newValue = newValue.ToString().Replace("'", "''");
                    break;
                case "FLOAT":
                case "DECIMAL":
                case "INT":
                case "INT16":
                case "INT32":
                case "INT64":
                    oldValue = dt.Rows[i]["OLDVALUENUMBER"];
                    newValue = dt.Rows[i]["NEWVALUENUMBER"];
                    break;
                case "DATE":
                case "DATETIME":
                    oldValue = dt.Rows[i]["OLDVALUEDATE"];
                    newValue = dt.Rows[i]["NEWVALUEDATE"];
                    break;
                case "TEXT":
                    oldValue = dt.Rows[i]["OLDLONGTEXT"];
                    oldValue = oldValue.ToString().Replace("'", "''");
                    newValue = dt.Rows[i]["NEWLONGTEXT"];
                    newValue = newValue.ToString().Replace("'", "''");
                    break;
            }
            string auditType = Convert.ToString(dt.Rows[i]["AUDITTYPE"]);
            string additionalInformation;
            // Quote doubling happens before truncation, so a doubled apostrophe counts as two
            // characters toward the limit of 50.
            if (dt.Rows[i]["ADDITIONALINFORMATION"] != DBNull.Value)
            {
                additionalInformation = Convert.ToString(dt.Rows[i]["ADDITIONALINFORMATION"]);
                additionalInformation = additionalInformation.Replace("'", "''");
                // The length test uses the trimmed text but the cut uses the untrimmed text. A
                // 60-character value keeps its first 50 characters. A 52-character value whose
                // trimmed length is 49 is kept whole.
                if (additionalInformation.Trim().Length > 50)
                {
                    additionalInformation = additionalInformation.Substring(0, 50);
                }
            }
            else
            {
                additionalInformation = "";
            }
            // Only STRING values are truncated to 50 characters. CHAR and TEXT values are hashed
            // at full length.
            if (dataType == "STRING")
            {
                if (oldValue.ToString().Trim().Length > 50)
                {
                    oldValue = oldValue.ToString().Substring(0, 50);
                }
                if (newValue.ToString().Trim().Length > 50)
                {
                    newValue = newValue.ToString().Substring(0, 50);
                }
            }
            // Each row holds a column name, a type tag and a value. The four pairs of old and new
            // value slots start null, and the switch below fills only the pair that matches the
            // data type.
            object[,] cArrParam ={ 
                                                {"OBJECTTYPE","STRING",dt.Rows[i]["OBJECTTYPE"]},
                                                {"OBJECTID","STRING",dt.Rows[i]["OBJECTID"]},                                                                                                
                                                {"PROPERTYNAME","STRING",propertyName},                                                    
                                                { "PROPERTYDATATYPE","STRING",dataType},                                                                                                
                                                {"OLDVALUETEXT","STRING",null},
                                                {"NEWVALUETEXT","STRING",null},                                                                                                
                                                {"OLDVALUENUMBER","NUMBER",null}, 
                                                {"NEWVALUENUMBER","NUMBER",null}, 
                                                {"OLDVALUEDATE","DATETIME",null},
                                                {"NEWVALUEDATE","DATETIME",null},
                                                {"REASON","STRING", reason},                                                                                                
                                                {"ADDITIONALINFORMATION","STRING",additionalInformation},                                                                                                
                                                {"AUDITTYPE","STRING",auditType},                                                                                                
                                                {"OLDLONGTEXT","STRING",null},
                                                {"NEWLONGTEXT","STRING",null}                      
                                                };
            switch (dataType)
            {
                case "CHAR":
                case "STRING":
                    cArrParam[4, 2] = oldValue;
                    cArrParam[5, 2] = newValue;
                    break;
                case "FLOAT":
                case "DECIMAL":
                case "INT":
                case "INT16":
                case "INT32":
                case "INT64":
                    cArrParam[6, 2] = oldValue;
                    cArrParam[7, 2] = newValue;
                    break;
                case "DATE":
                case "DATETIME":
                    cArrParam[8, 2] = oldValue;
                    cArrParam[9, 2] = newValue;
                    break;
                case "TEXT":
                    cArrParam[13, 2] = oldValue;
                    cArrParam[14, 2] = newValue;
                    break;
            }
            return LWChecksumGenerator.GenerateChecksum(cArrParam, "AUDITTRAIL", currentChecksumVersion);
        }

        /// <summary>
        /// Both pickers are reduced to midnight by formatting as a short date and parsing back, so
        /// 15:30 on the 14th becomes 00:00 on the 14th. An AND choice needs at least one operator.
        /// With no AND, choosing both operators is rejected. The grid and table are cleared before
        /// the query starts, and rows reappear only when the scan worker reports them.
        /// </summary>
        private void viewBtn_Click(object sender, EventArgs e)
        {
            try
            {
                DateTime fromDate = Convert.ToDateTime(dtpStartDate.Value.ToShortDateString());
                DateTime toDate = Convert.ToDateTime(dtpEndDate.Value.ToShortDateString());

                if (fromDate > toDate)
                {
                    MessageBox.Show(this, Localize.GetLocalText(0, "Start Date should not be greater than End Date"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                if (!string.IsNullOrEmpty(this.cmb5thAndOr.Text))
                {
                    if (string.IsNullOrEmpty(this.cmb5thCriteria.Text) && string.IsNullOrEmpty(this.cmb6thCriteria.Text))
                    {
                        MessageBox.Show(this, Localize.GetLocalText(0, "Select appropriate criteria."), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(this.cmb5thCriteria.Text) && !string.IsNullOrEmpty(this.cmb6thCriteria.Text))
                    {
                        MessageBox.Show(this, Localize.GetLocalText(0, "Select appropriate criteria."), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
                
                theAuditRecordsDS = new DataSet();
                cmdString.Length = 0;
                criteriaString.Length = 0;
                auditRecordGridView.DataSource = null;
                auditRecordGridView.Rows.Clear();
                dtInvalidChecksum.Rows.Clear();
                
                cmdString.Append("SELECT KEYCOUNTER, OBJECTTYPE, OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,"
                              + " PROPERTYDATATYPE, OLDVALUETEXT, NEWVALUETEXT, OLDVALUENUMBER, NEWVALUENUMBER, OLDVALUEDATE, NEWVALUEDATE,"
                              + " REASON, ADDITIONALINFORMATION, AUDITTYPE, OLDLONGTEXT, NEWLONGTEXT, AUDITCHECKSUM, CHECKSUMVERSION "
                              + "FROM AUDITTRAIL ");
                
                BuildCriteria();
                criteriaString.Append(Criteria);
                if (!string.IsNullOrEmpty(Criteria))
                {
                    cmdString.Append(" WHERE " + Criteria);
                    cmdString.Append(" ORDER BY KEYCOUNTER ");
                }
                else
                {
                    cmdString.Append(" ORDER BY KEYCOUNTER ");
                }
                AsyncCallback callback = RunAuditTrailRecordFetcherAsyncCallback;
                var processFetchRecordDelegate = new AuditTrailRecordFetcher(RunAuditTrailRecordFetcherAsync);
                // Only one fetch may run at a time; a second click while busy shows a message. The
                // isCancelled passed to BeginInvoke is ignored; the callback reads the real value
                // through EndInvoke.
                lock (syncLock)
                {
                    if (isTaskRunning)
                    {
                        MessageBox.Show(this, Localize.GetLocalText(0, "process is busy"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // CreateOperation captures the UI thread's synchronization context, so the
                    // callback can post its completion back to this thread.
                    var asyncOp = AsyncOperationManager.CreateOperation(null);
                    var recordAsyncContext = new RecordAsyncContext();
                    bool isCancelled;
                    processFetchRecordDelegate.BeginInvoke(cmdString.ToString(), recordAsyncContext, out isCancelled, callback, asyncOp);
                    isTaskRunning = true;
                    theRecordAsyncContext = recordAsyncContext;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Three cases. When the start operator is set and AND is chosen with an end operator, the
        /// query uses a BETWEEN range. When only the start operator is set, rows from the start
        /// date onward are selected. With no start operator, rows up to the end of the end date are
        /// selected. SQL Server compares only the date part: style 101 turns the timestamp into
        /// mm/dd/yyyy text and back into a datetime. The current checksum version is always
        /// appended, so only rows at that version are scanned.
        /// </summary>
        private void BuildCriteria()
        {
            Criteria = string.Empty;
            string strCriteria = string.Empty;
            DateTime fromDate = Convert.ToDateTime(dtpStartDate.Value.ToShortDateString());
            DateTime toDate = Convert.ToDateTime(dtpEndDate.Value.ToShortDateString());
            if (!string.IsNullOrEmpty(cmb5thCriteria.Text))
            {
                if (!string.IsNullOrEmpty(cmb6thCriteria.Text))
                {
                    if (LogonInfo.DatabaseType.ToUpperInvariant() == "SQLSERVER")
                    {
                        if (!string.IsNullOrEmpty(cmb5thAndOr.Text))
                        {
                            // The SQL Server range compares date parts. For example, a start of
                            // the 13th and an end of the 14th selects rows dated the 13th or the
                            // 14th.
                            strCriteria = "(CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) BETWEEN " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + cmb5thAndOr.Text + LogonInfo.QueryDateTime(toDate, LogonInfo.DatabaseType) + ")";
                        }
                        else
                        {
                            strCriteria = "(CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) " + cmb5thCriteria.Text + " " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + ")";
                        }
                    }
                    else if (LogonInfo.DatabaseType.ToUpperInvariant() == "ORACLE")
                    {
                        if (!string.IsNullOrEmpty(cmb5thAndOr.Text))
                        {
                            // Oracle compares the full timestamp, so the upper bound is moved to
                            // midnight after the end date so that the whole end day is included.
                            strCriteria = "(CHANGEDATETIME BETWEEN " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + cmb5thAndOr.Text + LogonInfo.QueryDateTime(toDate.AddDays(1), LogonInfo.DatabaseType) + ")";
                        }
                        else
                        {
                            strCriteria = "(CHANGEDATETIME " + cmb5thCriteria.Text + " " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + ")";
                        }
                    }
                    
                }
                else
                {
                    if (LogonInfo.DatabaseType.ToUpperInvariant() == "SQLSERVER")
                    {
                        strCriteria = "(CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) " + cmb5thCriteria.Text + " " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + ")";
                    }
                    else if (LogonInfo.DatabaseType.ToUpperInvariant() == "ORACLE")
                    {
                        strCriteria = "(CHANGEDATETIME " + cmb5thCriteria.Text + " " + LogonInfo.QueryDateTime(fromDate, LogonInfo.DatabaseType) + ")";
                    }
                }
                Criteria += strCriteria;
                
            }
            else
            {
                if (LogonInfo.DatabaseType.ToUpperInvariant() == "SQLSERVER")
                {
                    // The end date is pushed one day later. For example, an end date of the 14th
                    // gives "< the 15th at midnight", which takes in the whole of the 14th.
                    strCriteria = "(CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) < " + LogonInfo.QueryDateTime(toDate.AddDays(1), LogonInfo.DatabaseType) + ")";
                }
                else if (LogonInfo.DatabaseType.ToUpperInvariant() == "ORACLE")
                {
                    // As with the SQL Server branch, the end date is moved forward one day so that
                    // the whole of the end date is included.
                    strCriteria = "(CHANGEDATETIME <= " + LogonInfo.QueryDateTime(toDate.AddDays(1), LogonInfo.DatabaseType) + ")"; 
                }
                Criteria += strCriteria;
            }
            Criteria = Criteria + " AND CHECKSUMVERSION = " + LWChecksumGenerator.GetCurrentChecksumVersion().ToString()+ " ";

        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AuditChecksumViewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Key value 27 is Escape.
            if(e.KeyValue == 27)
                this.Close();
        }

        /// <summary>
        /// Escape with no modifier key closes the form even when a child control has focus. Any
        /// other key goes through normal dialog processing.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (Control.ModifierKeys == Keys.None)
            {
                if (keyData == Keys.Escape)
                {
                    Close();
                    return true;
                }
            }

            return base.ProcessDialogKey(keyData);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer Code
        /// <summary>
        /// A cancel flag shared between the UI thread and the fetch thread, read and written under
        /// its own lock. The fetcher checks it once, after the query returns.
        /// </summary>
        private class RecordAsyncContext
        {
            private readonly object sync = new object();
            private bool isCancelling;

            public bool IsCancelling 
            {
                get
                {
                    lock (sync) 
                    {
                        return isCancelling;
                    }
                }
            }

            public void Cancel()
            {
                lock (sync) 
                {
                    isCancelling = true;
                }
            }
        }

        /// <summary>
        /// Carries one repaired row from the validate worker to its progress handler. RowIndex
        /// locates the grid row to colour, KeyCounter locates the AUDITTRAIL row to update, and
        /// ChecksumValue is the new checksum to write.
        /// </summary>
        private class ChecksumRecord
        {
            int _keyCounter;
            string _checksumValue;
            int _rowIndex;

            public int RowIndex
            {
                get
                {
                    return _rowIndex;
                }
            }

            
            public int KeyCounter
            {
                get
                {
                    return _keyCounter;
                }
            }

            public string ChecksumValue
            {
                get
                {
                    return _checksumValue;
                }
            }
            

            public ChecksumRecord(int rowIndex, int keyCounter, string checksumValue)
            {
                _rowIndex = rowIndex;
                _keyCounter = keyCounter;
                _checksumValue = checksumValue;
            }

        }

        /// <summary>
        /// Bundles the signature comment with the table to re-checksum. The worker hands the
        /// comment back as its Result.
        /// </summary>
        private class ValidateWorkerArgument
        {
            private readonly string _eSignComment;
            private readonly DataTable _theDataTable;

            public string ESignComment
            {
                get
                {
                    return _eSignComment;
                }
            }

            public DataTable TheDataTable
            {
                get
                {
                    return _theDataTable;
                }
            }

            public ValidateWorkerArgument(string eSignComment, DataTable theDataTable)
            {
                _eSignComment = eSignComment;
                _theDataTable = theDataTable;
            }
        }

        /// <summary>
        /// Matches RunAuditTrailRecordFetcherAsync so that BeginInvoke can run it on a pool thread.
        /// EndInvoke is how the out isCancelled value is read.
        /// </summary>
        delegate void AuditTrailRecordFetcher(string sqlCommand, RecordAsyncContext recordAsyncContext, out bool isCancelled);

        /// <summary>
        /// Lays out three rows: the date criteria, the grid, and the progress bar with buttons. The
        /// operator combos offer only a blank, "&gt;=", "AND" or "&lt;=", and BuildCriteria pastes
        /// the chosen text into SQL. The pickers' initial values are replaced with the current time
        /// in the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditChecksumViewer));
            this.auditRecordGridView = new System.Windows.Forms.DataGridView();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.closeBtn = new System.Windows.Forms.Button();
            this.validateChecksumBtn = new System.Windows.Forms.Button();
            this.lblProgressMessage = new System.Windows.Forms.Label();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.lblStartDateTime = new System.Windows.Forms.Label();
            this.cmb5thCriteria = new System.Windows.Forms.ComboBox();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.cmb5thAndOr = new System.Windows.Forms.ComboBox();
            this.lblEndDateTime = new System.Windows.Forms.Label();
            this.cmb6thCriteria = new System.Windows.Forms.ComboBox();
            this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
            this.viewBtn = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.auditRecordGridView)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // auditRecordGridView
            // 
            this.auditRecordGridView.AllowUserToAddRows = false;
            this.auditRecordGridView.AllowUserToDeleteRows = false;
            this.auditRecordGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.auditRecordGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.auditRecordGridView.Location = new System.Drawing.Point(8, 37);
            this.auditRecordGridView.Name = "auditRecordGridView";
            this.auditRecordGridView.ReadOnly = true;
            this.auditRecordGridView.Size = new System.Drawing.Size(770, 371);
            this.auditRecordGridView.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.auditRecordGridView, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(5);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(786, 448);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 318F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.progressBar1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.closeBtn, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.validateChecksumBtn, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblProgressMessage, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel2.Location = new System.Drawing.Point(5, 411);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(776, 32);
            this.tableLayoutPanel2.TabIndex = 2;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(3, 3);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(307, 25);
            this.progressBar1.TabIndex = 0;
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(698, 3);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(75, 25);
            this.closeBtn.TabIndex = 2;
            this.closeBtn.Text = "Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // validateChecksumBtn
            // 
            this.validateChecksumBtn.Location = new System.Drawing.Point(617, 3);
            this.validateChecksumBtn.Name = "validateChecksumBtn";
            this.validateChecksumBtn.Size = new System.Drawing.Size(75, 25);
            this.validateChecksumBtn.TabIndex = 1;
            this.validateChecksumBtn.Text = "Validate";
            this.validateChecksumBtn.UseVisualStyleBackColor = true;
            this.validateChecksumBtn.Click += new System.EventHandler(this.validateChecksumBtn_Click);
            // 
            // lblProgressMessage
            // 
            this.lblProgressMessage.AutoSize = true;
            this.lblProgressMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblProgressMessage.Location = new System.Drawing.Point(321, 6);
            this.lblProgressMessage.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblProgressMessage.Name = "lblProgressMessage";
            this.lblProgressMessage.Size = new System.Drawing.Size(290, 26);
            this.lblProgressMessage.TabIndex = 3;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 10;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.lblStartDateTime, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.cmb5thCriteria, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.dtpStartDate, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.cmb5thAndOr, 4, 0);
            this.tableLayoutPanel3.Controls.Add(this.lblEndDateTime, 6, 0);
            this.tableLayoutPanel3.Controls.Add(this.cmb6thCriteria, 7, 0);
            this.tableLayoutPanel3.Controls.Add(this.dtpEndDate, 8, 0);
            this.tableLayoutPanel3.Controls.Add(this.viewBtn, 9, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel3.Location = new System.Drawing.Point(5, 5);
            this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(776, 29);
            this.tableLayoutPanel3.TabIndex = 3;
            // 
            // lblStartDateTime
            // 
            this.lblStartDateTime.AutoSize = true;
            this.lblStartDateTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartDateTime.Location = new System.Drawing.Point(3, 6);
            this.lblStartDateTime.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblStartDateTime.Name = "lblStartDateTime";
            this.lblStartDateTime.Size = new System.Drawing.Size(55, 13);
            this.lblStartDateTime.TabIndex = 11;
            this.lblStartDateTime.Text = "Start Date";
            // 
            // cmb5thCriteria
            // 
            this.cmb5thCriteria.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cmb5thCriteria.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb5thCriteria.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmb5thCriteria.FormattingEnabled = true;
            this.cmb5thCriteria.Items.AddRange(new object[] {
            "",
            ">="});
            this.cmb5thCriteria.Location = new System.Drawing.Point(64, 3);
            this.cmb5thCriteria.Name = "cmb5thCriteria";
            this.cmb5thCriteria.Size = new System.Drawing.Size(44, 21);
            this.cmb5thCriteria.TabIndex = 13;
            // 
            // dtpStartDate
            // 
            this.dtpStartDate.CustomFormat = "";
            this.dtpStartDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpStartDate.Location = new System.Drawing.Point(114, 3);
            this.dtpStartDate.Name = "dtpStartDate";
            this.dtpStartDate.Size = new System.Drawing.Size(178, 20);
            this.dtpStartDate.TabIndex = 14;
            this.dtpStartDate.Value = new System.DateTime(2007, 2, 13, 0, 0, 0, 0);
            // 
            // cmb5thAndOr
            // 
            this.cmb5thAndOr.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cmb5thAndOr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb5thAndOr.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmb5thAndOr.FormattingEnabled = true;
            this.cmb5thAndOr.Items.AddRange(new object[] {
            "",
            "AND"});
            this.cmb5thAndOr.Location = new System.Drawing.Point(303, 3);
            this.cmb5thAndOr.Name = "cmb5thAndOr";
            this.cmb5thAndOr.Size = new System.Drawing.Size(55, 21);
            this.cmb5thAndOr.TabIndex = 15;
            // 
            // lblEndDateTime
            // 
            this.lblEndDateTime.AutoSize = true;
            this.lblEndDateTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEndDateTime.Location = new System.Drawing.Point(369, 6);
            this.lblEndDateTime.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.lblEndDateTime.Name = "lblEndDateTime";
            this.lblEndDateTime.Size = new System.Drawing.Size(52, 13);
            this.lblEndDateTime.TabIndex = 16;
            this.lblEndDateTime.Text = "End Date";
            // 
            // cmb6thCriteria
            // 
            this.cmb6thCriteria.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cmb6thCriteria.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb6thCriteria.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmb6thCriteria.FormattingEnabled = true;
            this.cmb6thCriteria.Items.AddRange(new object[] {
            "",
            "<="});
            this.cmb6thCriteria.Location = new System.Drawing.Point(427, 3);
            this.cmb6thCriteria.Name = "cmb6thCriteria";
            this.cmb6thCriteria.Size = new System.Drawing.Size(44, 21);
            this.cmb6thCriteria.TabIndex = 17;
            // 
            // dtpEndDate
            // 
            this.dtpEndDate.CustomFormat = "";
            this.dtpEndDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpEndDate.Location = new System.Drawing.Point(477, 3);
            this.dtpEndDate.Name = "dtpEndDate";
            this.dtpEndDate.Size = new System.Drawing.Size(165, 20);
            this.dtpEndDate.TabIndex = 18;
            this.dtpEndDate.Value = new System.DateTime(2007, 2, 14, 0, 0, 0, 0);
            // 
            // viewBtn
            // 
            this.viewBtn.Dock = System.Windows.Forms.DockStyle.Right;
            this.viewBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.viewBtn.Location = new System.Drawing.Point(698, 3);
            this.viewBtn.Name = "viewBtn";
            this.viewBtn.Size = new System.Drawing.Size(75, 23);
            this.viewBtn.TabIndex = 3;
            this.viewBtn.Text = "View";
            this.viewBtn.UseVisualStyleBackColor = true;
            this.viewBtn.Click += new System.EventHandler(this.viewBtn_Click);
            // 
            // AuditChecksumViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(786, 448);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(802, 487);
            this.Name = "AuditChecksumViewer";
            this.Text = "PRILETOR - AuditTrail Checksum Viewer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AuditChecksumViewer_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.auditRecordGridView)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);

        }

        private DataGridView auditRecordGridView;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private ProgressBar progressBar1;
        private Button closeBtn;
        private Button validateChecksumBtn;
        private TableLayoutPanel tableLayoutPanel3;
        private Label lblStartDateTime;
        /// <summary>
        /// Its text is either blank or "&gt;=". A blank value means BuildCriteria filters by the
        /// end date only.
        /// </summary>
        private ComboBox cmb5thCriteria;
        private DateTimePicker dtpStartDate;
        private ComboBox cmb5thAndOr;
        private Label lblEndDateTime;
        private ComboBox cmb6thCriteria;
        private DateTimePicker dtpEndDate;
        private Label lblProgressMessage;
        /// <summary>
        /// Disposed in Dispose when the form is disposed.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Button viewBtn;
        #endregion
    }
}
