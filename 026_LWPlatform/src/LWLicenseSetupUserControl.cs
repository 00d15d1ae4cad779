/*
 * Edits license allocation. A Sites tab spreads each session type's total count over the picklist
 * sites, and a Users tab gives each active user a site and a user class. When the control becomes
 * visible, it creates a connection if none was given and localizes its texts. PopulateData then
 * reads the site picklist and the site-configuration XML, builds the mode table and fills both
 * grids. Apply saves only the selected tab, either as rebuilt XML in DATASTORE or as one USERHEAD
 * update per grid row, and reports the outcome through OnLicenseSetupButtonClick, which Close also
 * raises.
 */
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace LWPlatform
{
    public partial class LWLicenseSetupUserControl : UserControl
    {
        /// <summary>
        /// Holds the value a Sites cell had before its edit. dgvSites_CellValidating captures it,
        /// and dgvSites_CellValueChanged writes it back when an edit would push a row's allocations
        /// above its Total; it is reset to 0 after each restore.
        /// </summary>
        Int32 selectedCellValue = 0;

        #region Events

        /// <summary>
        /// Signature for listeners of the button event below, which is declared with the generic
        /// EventHandler over the same argument type.
        /// </summary>
        public delegate void LicenseSetupButtonClick(object sender, LWLicenseSetupUserControlEventArgs e);

        /// <summary>
        /// Apply raises this with IsRecordSaved showing whether UpdateRecord succeeded, and Close
        /// raises it with IsCancelPressed true. Any closing or navigation is left to the
        /// subscriber, so with no subscriber Close has no visible effect.
        /// </summary>
        public event EventHandler<LWLicenseSetupUserControlEventArgs> OnLicenseSetupButtonClick;

        #endregion

        #region Public Members

        /// <summary>
        /// Database used by every query in this control. A host may set it before the control is
        /// shown; otherwise the VisibleChanged handler creates one from LogonInfo.
        /// </summary>
        public Database TheConnection
        {
            get { return theConnection; }
            set { theConnection = value; }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Backing field for TheConnection; it is null until set by the host or created on
        /// visibility.
        /// </summary>
        Database theConnection = null;

        DataTable dtSites;
        /// <summary>
        /// Active users from the last GetUserList call. It is null when that query failed or
        /// returned no table, and in that case PopulateUsers leaves the Users grid as it was.
        /// </summary>
        DataTable dtUsers;
        /// <summary>
        /// Holds one row per SESSIONTYPE node (Mode, DisplayModeText, OptionCode) in document
        /// order; this is also the Sites grid row order. A fresh instance is needed before each
        /// PopulateData, because that method adds the three columns, and adding them twice to one
        /// table throws.
        /// </summary>
        DataTable dtMode;
        /// <summary>
        /// Site configuration loaded by GetData. GenerateGrid reads USERSITE counts from it, and
        /// UpdateSessionSites copies its SESSIONTYPES element into the XML it saves.
        /// </summary>
        XmlDocument objXMLDocument;
        /// <summary>
        /// Site names from the USER_SITES picklist; each becomes a Sites grid column and a choice
        /// in the Users site combo after FLOATING.
        /// </summary>
        List<string> objSiteList;

        /// <summary>
        /// Shared by every query method, so after a failure it holds whichever statement was built
        /// last; UpdateRecord logs that text.
        /// </summary>
        StringBuilder cmdString;
        /// <summary>
        /// Only ever set to true, by IsUserSiteConfigExist, so once a configuration row has been
        /// found this control keeps treating a Sites save as an update.
        /// </summary>
        bool bConfigExist;

        #endregion

        #region Constructor

        public LWLicenseSetupUserControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Profile Data

        /// <summary>
        /// Gets rights list from PICKLISTS based on PLNAME as  USER_SITES
        /// </summary>
        /// <returns></returns>
        List<string> GetSiteList()
        {
            List<string> RightsListItems = new List<string>();
            cmdString = new StringBuilder();
            try
            {
                // Only items with PLITEMNO above 0 are taken, in whatever order the database
                // returns them, since the query has no ORDER BY.
                cmdString.Append("SELECT " +
                        "PLITEM " +
                        "FROM PICKLISTS " +
                        "WHERE PLNAME = 'USER_SITES' AND PLITEMNO >0");

                using (IDataReader drRightsList = theConnection.ExecuteReader(CommandType.Text, cmdString.ToString()))
                {
                    if (drRightsList != null)
                    {
                        while (drRightsList.Read())
                        {
                            RightsListItems.Add(Convert.ToString(drRightsList["PLITEM"]));
                        }

                        drRightsList.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                // On failure the items read so far are returned, possibly none, so later steps
                // build fewer or no site columns.
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }

            return RightsListItems;
        }

        /// <summary>
        /// Gets Users from USERHEAD based on CURRENT_STATE as ACTIVE
        /// </summary>
        /// <returns></returns>       
        DataTable GetUserList()
        {
            // This local table shadows the field. It stays null and is returned as null if the
            // query throws or yields no table.
            DataTable dtUsers = null;
            cmdString = new StringBuilder();
            try
            {
                // Both branches issue the same SELECT. Rows come back sorted by first name, which
                // sets the Users grid row order.
                if (LogonInfo.DatabaseType.Trim().ToUpperInvariant().Equals("ORACLE"))
                {
                    cmdString.Append("SELECT UNUMBER, TITLE,FIRSTNAME,LASTNAME,UGROUP,USER_SITE,USER_CLASS " +
                            "FROM USERHEAD " +
                            "WHERE CURRENT_STATE = 'ACTIVE' " +
                            "ORDER BY FIRSTNAME");
                }
                else
                {
                    cmdString.Append("SELECT UNUMBER, TITLE,FIRSTNAME,LASTNAME,UGROUP,USER_SITE,USER_CLASS " +
                            "FROM USERHEAD " +
                            "WHERE CURRENT_STATE = 'ACTIVE' " +
                            "ORDER BY FIRSTNAME");
                }

                using (DataSet dsUsers = theConnection.ExecuteDataSet(CommandType.Text, cmdString.ToString()))
                {
                    if (dsUsers.Tables.Count > 0)
                    {
                        dtUsers = dsUsers.Tables[0];
                    }
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
            return dtUsers;
        }

        /// <summary>
        /// Populate Sites and Users Data
        /// </summary>
        void PopulateData()
        {
            try
            {
                objSiteList = GetSiteList();
                objXMLDocument = GetData();

                // Each SESSIONTYPE under SITELICENSE/SESSIONTYPES becomes one mode row; an empty
                // document left by a failed load yields no rows.
                var sessionList = objXMLDocument.SelectNodes("SITELICENSE/SESSIONTYPES/SESSIONTYPE");

                DataColumn dtNameColumn = new DataColumn("Mode");
                dtMode.Columns.Add(dtNameColumn);
                dtNameColumn = new DataColumn("DisplayModeText");
                dtMode.Columns.Add(dtNameColumn);
                dtNameColumn = new DataColumn("OptionCode");
                dtMode.Columns.Add(dtNameColumn);

                foreach (XmlNode session in sessionList)
                {
                    DataRow dtModerow = dtMode.NewRow();

                    // A SESSIONTYPE lacking NAME, DISPLAYTEXT or OPTIONCODE makes GetNamedItem
                    // return null, so the Value access throws; the rethrow below passes that to
                    // the VisibleChanged handler, which logs it.
                    dtModerow["Mode"] = session.Attributes.GetNamedItem("NAME").Value;
                    dtModerow["DisplayModeText"] = session.Attributes.GetNamedItem("DISPLAYTEXT").Value;
                    dtModerow["OptionCode"] = session.Attributes.GetNamedItem("OPTIONCODE").Value;

                    dtMode.Rows.Add(dtModerow);
                }

                // Sites are filled first, then users; PopulateUsers reuses objSiteList for its
                // site choices and logs its own errors.
                PopulateSites();
                PopulateUsers();

            }
            catch
            {
                // Rethrown unchanged, so the VisibleChanged handler logs it.
                throw;
            }
        }
        #endregion Profile Data

        #region Sites
        /// <summary>
        /// Populate the site grid with Session and Generate Grid
        /// </summary>
        void PopulateSites()
        {
            int iNumofFloating = 0;
            string sOptionCode = string.Empty;
            bool bOptionCode = false;

            // The change handler is detached while the grid is rebuilt, so the programmatic writes
            // here and in SetGridData skip the user-edit check. The finally re-attaches it, and
            // detaching first keeps it from being attached twice.
            this.dgvSites.CellValueChanged -= new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSites_CellValueChanged);
        
            try
            {
                // Only rows are cleared; columns added by an earlier GenerateGrid stay in place.
                this.dgvSites.Rows.Clear();

                for (int i = 0; i < dtMode.Rows.Count; i++)
                {
                    int iIndex = this.dgvSites.Rows.Add();

                    // Cell 0 is the Sites column, which holds the session's display text as the
                    // row label.
                    this.dgvSites.Rows[iIndex].Cells[0].Value = Convert.ToString(dtMode.Rows[i]["DisplayModeText"]);

                    {
                        iNumofFloating = 0;
                        // The count returned for the mode's option code becomes both Total and the
                        // starting Floating; SetGridData later lowers Floating by what the site
                        // columns hold.
                        LWLicense.getOptCodeInforamtion(Convert.ToString(dtMode.Rows[i]["OptionCode"]), out sOptionCode, out bOptionCode, out iNumofFloating);
                        this.dgvSites.Rows[iIndex].Cells["Floating"].Value = iNumofFloating;
                        this.dgvSites.Rows[iIndex].Cells["Total"].Value = iNumofFloating;
                    }
                }

                GenerateGrid();
                SetGridData();
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
            finally
            {
                this.dgvSites.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSites_CellValueChanged);
            }
        }

        /// <summary>
        /// Adds a column per picklist site and fills it with that site's USERCLASS counts from the
        /// loaded XML.
        /// </summary>
        void GenerateGrid()
        {
            int cellCount = 0;
            DataGridViewTextBoxColumn dgvComboBoxColumn;
            try
            {
                foreach (var lstItem in objSiteList)
                {
                    dgvComboBoxColumn = new DataGridViewTextBoxColumn();

                    // The column's Name drops the spaces, while its HeaderText keeps the original
                    // site text.
                    dgvComboBoxColumn.Name = lstItem.ToString().Replace(" ", "");
                    dgvComboBoxColumn.HeaderText = lstItem.ToString();

                    if (!dgvSites.Columns.Contains(dgvComboBoxColumn))
                    {

                        #region Populate Column data

                        // cellCount stays 0, so each new column goes in at index 1, right after
                        // Sites, and earlier site columns shift right. On a first population,
                        // sites A then B give the order Sites, B, A, Floating, Total.
                        dgvSites.Columns.Insert(cellCount + 1, dgvComboBoxColumn);
                        for (int i = 0; i < dtMode.Rows.Count; i++)
                        {
                            {
                                // Every mode row starts at 0, so SetGridData can sum the column
                                // without meeting an empty cell when the XML has no counts for the
                                // site.
                                dgvSites.Rows[i].Cells[cellCount + 1].Value = 0;
                            }
                        }

                        #endregion

                    }

                    var usersite = objXMLDocument.OuterXml.ToString();

                    // Takes each USERSITE whose NAME equals the site text exactly, case included;
                    // a USERSITE without a NAME attribute throws when the query is enumerated.
                    var siteByUserType = XElement.Parse(usersite).Descendants("USERSITES").Descendants("USERSITE")
                        .Where(c => c.Attribute("NAME").Value.Equals(lstItem.ToString())).Select(c => c);

                    foreach (var site in siteByUserType)
                    {
                        var sitesNodeCount = site.Elements("USERCLASS").Select(x => x);

                        int dgvRow = 0;
                        // USERCLASS counts go to grid rows by position, the first to row 0, so
                        // their order must match the SESSIONTYPE order; more USERCLASS elements
                        // than grid rows throws.
                        foreach (var node in sitesNodeCount)
                        {
                            // The cell is looked up by the unmodified site text as the column
                            // name.
                            dgvSites.Rows[dgvRow].Cells[lstItem.ToString()].Value = node.Attribute("COUNT").Value;
                            dgvRow++;
                        }
                    }                   
                }
            }
            catch (Exception exp)
            {
                // Rethrown to PopulateSites, which logs it; the finally there still re-attaches
                // the change handler.
                throw exp;
            }
        }

        /// <summary>
        /// Recomputes each row's Floating as Total minus the sum of its site cells. When the site
        /// cells exceed Total, it trims them from the first site column onward.
        /// </summary>
        private void SetGridData()
        {
            try
            {
                int iFloatingLic = 0;
                int iTotal = 0;
                int iTotalCurrent = 0;

                for (int j = 0; j < dgvSites.Rows.Count; j++)
                {
                    {
                        // Total is the option-code count set by PopulateSites; site cells are
                        // non-null because GenerateGrid filled them.
                        iTotal = Convert.ToInt32(dgvSites.Rows[j].Cells["Total"].Value.ToString());
                        iFloatingLic = Convert.ToInt32(dgvSites.Rows[j].Cells["Floating"].Value.ToString());

                        // Skips the Sites, Total and Floating columns, so only site columns are
                        // summed.
                        for (int i = 1; i < dgvSites.Columns.Count; i++)
                        {
                            if (!dgvSites.Columns[i].Name.Equals("Sites") && !dgvSites.Columns[i].Name.Equals("Total") && !dgvSites.Columns[i].Name.Equals("Floating"))
                            {
                                iTotalCurrent += Convert.ToInt32(dgvSites.Rows[j].Cells[i].Value.ToString());
                            }
                        }

                        // Example with Total 10: site cells summing to 0 give Floating 10, summing
                        // to 7 give 3, and summing to exactly 10 give 0.
                        if (iTotalCurrent == 0)
                        {
                            iFloatingLic = iTotal;
                        }
                        else if (iTotalCurrent == iTotal)
                        {
                            iFloatingLic = 0;
                        }
                        else if (iTotalCurrent < iTotal)
                        {
                            iFloatingLic = (iTotal - iTotalCurrent);
                        }
                        else if (iTotalCurrent > iTotal)
                        {
                            int iTmp = 0;
                            // Over-allocation is trimmed greedily: column 1 keeps its value up to
                            // Total, and the remainder is handed to later site columns in order.
                            // Example: Total 5, column 1 = 3, column 2 = 4 leaves a remainder of
                            // 2, so column 2 is cut to 2 and Floating becomes 0.
                            iTmp = iTotal - Convert.ToInt32(dgvSites.Rows[j].Cells[1].Value.ToString());

                            // If column 1 alone exceeds Total, it is cut to Total and every later
                            // site column is set to 0; Total 5 with column 1 = 7 gives 5 followed
                            // by zeros.
                            if (iTmp < 0)
                            {
                                dgvSites.Rows[j].Cells[1].Value = iTotal;
                                iTmp = 0;
                            }
                            for (int i = 2; i < dgvSites.Columns.Count; i++)
                            {
                                if (!dgvSites.Columns[i].Name.Equals("Sites") && !dgvSites.Columns[i].Name.Equals("Total") && !dgvSites.Columns[i].Name.Equals("Floating"))
                                {
                                    if (iTmp == 0)
                                    {
                                        dgvSites.Rows[j].Cells[i].Value = 0;
                                        iTmp = 0;
                                        iFloatingLic = 0;
                                    }
                                    else if (iTmp > Convert.ToInt32(dgvSites.Rows[j].Cells[i].Value.ToString()))
                                    {
                                        iTmp = iTmp - Convert.ToInt32(dgvSites.Rows[j].Cells[i].Value.ToString());
                                        iFloatingLic = iTmp;
                                    }
                                    else if (iTmp < Convert.ToInt32(dgvSites.Rows[j].Cells[i].Value.ToString()))
                                    {
                                        dgvSites.Rows[j].Cells[i].Value = Math.Abs(iTmp);
                                        iTmp = 0;
                                        iFloatingLic = 0;
                                    }
                                }
                            }
                        }

                        // Floating is written back for the row, and the counters are then reset so
                        // the next row starts from zero.
                        dgvSites.Rows[j].Cells["Floating"].Value = iFloatingLic;

                        iFloatingLic = 0;
                        iTotal = 0;
                        iTotalCurrent = 0;
                    }                
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion Sites

        #region Users

        void PopulateUsers()
        {
            try
            {
                int iRowCount;

                List<string> sUserSiteList = new List<string>();
                List<string> sUserClass = new List<string>();

                dtUsers = GetUserList();

                // When the user query failed, the method returns without clearing, so the grid
                // keeps its previous rows.
                if (dtUsers != null)
                {
                    // Add Items to ComboBox for site
                    sUserSiteList.Add("FLOATING");

                    foreach (var lstItem in objSiteList)
                    {
                        sUserSiteList.Add(lstItem.ToString());
                    }

                    // User class choices are the DisplayText of each LWLicense.SessionList entry;
                    // the fixed texts set below must appear among them for the combo to show them.
                    foreach (var item in LWLicense.SessionList)
                    {
                        sUserClass.Add(item.DisplayText.ToString());
                    }

                    dgvUsers.Rows.Clear();

                    foreach (DataRow dr in dtUsers.Rows)
                    {
                        iRowCount = dgvUsers.Rows.Add();

                        // Cell indexes follow the designer column order: hidden UNUMBER, Title,
                        // first name, last name and group, then the Site and User Class combos at
                        // 5 and 6.
                        dgvUsers.Rows[iRowCount].Cells[0].Value = dr["UNUMBER"];
                        dgvUsers.Rows[iRowCount].Cells[1].Value = dr["TITLE"];
                        dgvUsers.Rows[iRowCount].Cells[2].Value = dr["FIRSTNAME"];
                        dgvUsers.Rows[iRowCount].Cells[3].Value = dr["LASTNAME"];
                        dgvUsers.Rows[iRowCount].Cells[4].Value = dr["UGROUP"];

                        (dgvUsers.Rows[iRowCount].Cells[5] as DataGridViewComboBoxCell).DataSource = sUserSiteList;
                        (dgvUsers.Rows[iRowCount].Cells[5] as DataGridViewComboBoxCell).Value = dr["USER_SITE"];

                        (dgvUsers.Rows[iRowCount].Cells[6] as DataGridViewComboBoxCell).DataSource = sUserClass;
                        // Stored class codes map to display texts: 2 is Read Only, 4 is Login, 8
                        // is Full and 16 is Automation. Any other code leaves the combo empty, and
                        // a null or non-numeric code throws; that is logged and stops filling the
                        // remaining rows.
                        switch (Convert.ToInt32(dr["USER_CLASS"]))
                        {
                            case 2:
                                (dgvUsers.Rows[iRowCount].Cells[6] as DataGridViewComboBoxCell).Value = "Read Only";
                                break;
                            case 4:
                                (dgvUsers.Rows[iRowCount].Cells[6] as DataGridViewComboBoxCell).Value = "Login";
                                break;
                            case 8:
                                (dgvUsers.Rows[iRowCount].Cells[6] as DataGridViewComboBoxCell).Value = "Full";
                                break;
                            case 16:
                                (dgvUsers.Rows[iRowCount].Cells[6] as DataGridViewComboBoxCell).Value = "Automation";
                                break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        #endregion Users

        #region DB Operations

        /// <summary>
        /// Retrives XMLDocument from Datastore
        /// </summary>
        /// <returns></returns>      
        XmlDocument GetData()
        {
            XmlDocument objResultXMLDocument = new XmlDocument();

            string XMLData = string.Empty;

            cmdString = new StringBuilder();

            try
            {
                // ExecuteScalar returns the first column of the first row that matches KEY1 and
                // KEY2; KEY3 is not part of this filter.
                cmdString.Append("SELECT DATA FROM DATASTORE WHERE KEY1 = 'CNF' AND KEY2='SITECONFIG'");

                object objDataObject = theConnection.ExecuteScalar(CommandType.Text, cmdString.ToString().Trim());

                if (objDataObject != null && objDataObject != DBNull.Value)
                {
                    XMLData = objDataObject.ToString();
                }


                // A missing, null or empty DATA value falls back to the default configuration from
                // LWLicense.GenerateSiteConfig.
                if (!string.IsNullOrEmpty(XMLData))
                {
                    objResultXMLDocument.LoadXml(XMLData);
                }
                else  // Assigning default values to the XML document
                {                  
                    objResultXMLDocument.LoadXml(LWLicense.GenerateSiteConfig());
                }
            }
            catch (Exception exp)
            {
                // On failure the error is logged and an empty document is returned, so
                // PopulateData finds no session types.
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }

            return objResultXMLDocument;
        }

        /// <summary>
        /// Saves the record by using the respective tabs
        /// </summary>
        /// <returns></returns>
        bool UpdateRecord()
        {
            bool bRetVal = false;

            try
            {
                // Only the tab that is showing is saved: index 0 for Sites, 1 for Users. Any other
                // index returns false without saving.
                switch (licenseSetupTab.SelectedIndex)
                {
                    case 0:
                        bRetVal = UpdateSessionSites();
                        break;
                    case 1:
                        bRetVal = UpdateUser();
                        break;
                }
            }
            catch (Exception exp)
            {
                bRetVal = false;
                // Failures from either save land here and make Apply report not saved; the last
                // statement built in cmdString is logged with the message.
                LWErrorHandler.LogErrorToDB(exp.Message.ToString(), Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString()
                , "", "", "", "", "UpdateXmlData", this.theConnection.ToString(), cmdString.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// Save the Sessiontypes and SiteDetails data to the Datastore
        /// </summary>
        /// <returns></returns>
        bool UpdateSessionSites()
        {
            bool bRetVal = false;

            try
            {

                // The saved XML keeps the loaded SESSIONTYPES element unchanged and rebuilds only
                // USERSITES from the grid; First throws if the loaded document has no
                // SESSIONTYPES.
                var doc = new XElement("SITELICENSE", XElement.Parse(objXMLDocument.OuterXml.ToString()).Descendants("SESSIONTYPES").First());

                var tempSiteList = new XElement("USERSITES");

                var sessionTypesList = LWLicense.SessionList;

                // Walks columns from 1, just after Sites, up to but not including the last column.
                // Each becomes a USERSITE whose NAME is the column Name in upper case.
                for (int instanceCount = 1; instanceCount < dgvSites.Columns.Count - 1; instanceCount++)
                {
                    // Exactly four USERCLASS entries are written, pairing SessionList entries 0 to
                    // 3 with grid rows 0 to 3 by position. Both therefore need at least four
                    // entries in the same order, and an empty cell is saved as 0.
                    var instanceElement = new XElement("USERSITE",
                        new XAttribute("NAME", dgvSites.Columns[instanceCount].Name.ToString().ToUpper()),
                        new XElement("USERCLASS", new XAttribute("NAME", sessionTypesList[0].Name.ToString().ToUpper()), new XAttribute("COUNT", dgvSites.Rows[0].Cells[instanceCount].Value == null ? "0" : dgvSites.Rows[0].Cells[instanceCount].Value.ToString())),
                        new XElement("USERCLASS", new XAttribute("NAME", sessionTypesList[1].Name.ToString().ToUpper()), new XAttribute("COUNT", dgvSites.Rows[1].Cells[instanceCount].Value == null ? "0" : dgvSites.Rows[1].Cells[instanceCount].Value.ToString())),
                        new XElement("USERCLASS", new XAttribute("NAME", sessionTypesList[2].Name.ToString().ToUpper()), new XAttribute("COUNT", dgvSites.Rows[2].Cells[instanceCount].Value == null ? "0" : dgvSites.Rows[2].Cells[instanceCount].Value.ToString())),
                        new XElement("USERCLASS", new XAttribute("NAME", sessionTypesList[3].Name.ToString().ToUpper()), new XAttribute("COUNT", dgvSites.Rows[3].Cells[instanceCount].Value == null ? "0" : dgvSites.Rows[3].Cells[instanceCount].Value.ToString())));
                    
                    tempSiteList.Add(instanceElement);
                }
             
                doc.Add(tempSiteList);

                string sCreatedBy = null;

                // Uses UPDATE when a SITECONFIG row for KEY3 General exists; otherwise it uses
                // INSERT with version 1, the current time formatted for the database type, and the
                // user's initials.
                if (IsUserSiteConfigExist()) //Update                        
                {
                    cmdString = new StringBuilder();
                    cmdString.Append("UPDATE DATASTORE SET DATA = ?  WHERE KEY1 = 'CNF' AND KEY2='SITECONFIG' AND KEY3='General'");
                }
                else //Insert                                           
                {
                    cmdString = new StringBuilder();
                    cmdString.Append("INSERT INTO DATASTORE(Key1,Key2,Key3,Version,Data,DateTime_Created,Created_By,hSec) VALUES (");
                    cmdString.Append("'CNF','SITECONFIG','General',1,?,");
                    cmdString.Append(LogonInfo.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",");
                    cmdString.Append("?,");
                    cmdString.Append("0 )");
                    sCreatedBy = LogonInfo.UserInitials.ToUpper();
                }

                DbCommand dbmdUpdate = theConnection.DbProviderFactory.CreateCommand();

                dbmdUpdate = theConnection.GetSqlStringCommand(cmdString.ToString());
                dbmdUpdate.CommandType = CommandType.Text;
                dbmdUpdate.Connection = theConnection.CreateConnection();

                // Parameters are positional '?' markers with blank names, so they must be added in
                // statement order: the XML first, then the creator.
                DbParameter objDataParameterUpdate = dbmdUpdate.CreateParameter();

                objDataParameterUpdate.ParameterName = "";
                objDataParameterUpdate.Value = doc.ToString();

                dbmdUpdate.Parameters.Add(objDataParameterUpdate);

                // Only the insert sets sCreatedBy, so an update gets a single parameter.
                if (sCreatedBy != null)
                {
                    DbParameter objCreatedByParameter = dbmdUpdate.CreateParameter();
                    objCreatedByParameter.ParameterName = "";
                    objCreatedByParameter.Value = sCreatedBy;
                    dbmdUpdate.Parameters.Add(objCreatedByParameter);
                }

                theConnection.ExecuteNonQuery(dbmdUpdate);

                bRetVal = true;

            }
            catch (Exception exp)
            {
                throw exp;
            }

            return bRetVal;
        }

        /// <summary>
        /// Saves the User Data
        /// </summary>
        /// <returns></returns>
        bool UpdateUser()
        {
            bool bRetVal = false;
            try
            {
                // Sends one UPDATE per grid row, keyed on UNUMBER. With no rows bRetVal stays
                // false, so Apply reports the record as not saved.
                foreach (UserHeadClass item in GetUserHeadList())
                {
                    cmdString = new StringBuilder();
                    cmdString.Append(" UPDATE USERHEAD SET TITLE = ?, ");
                    cmdString.Append(" FIRSTNAME = ?, ");
                    cmdString.Append(" LASTNAME = ?, ");
                    cmdString.Append(" UGROUP = ?, ");
                    cmdString.Append(" USER_SITE = ?, ");
                    cmdString.Append(" USER_CLASS = ?");
                    cmdString.Append(" WHERE UNUMBER = ?");

                    DbCommand dbcmdUser = theConnection.GetSqlStringCommand(cmdString.ToString());

                    // Values follow the order of the '?' markers and end with UNUMBER for the
                    // WHERE clause; the class display text is turned back into its numeric code.
                    foreach (string sValue in new string[] { item.TITLE, item.FIRSTNAME, item.LASTNAME, item.UGROUP, item.USER_SITE, GetUserClass(item.USER_CLASS), item.UNUMBER })
                    {
                        DbParameter objUserParameter = dbcmdUser.CreateParameter();
                        objUserParameter.ParameterName = "";
                        objUserParameter.Value = sValue;
                        dbcmdUser.Parameters.Add(objUserParameter);
                    }

                    theConnection.ExecuteNonQuery(dbcmdUser);
                    bRetVal = true;
                }
            }
            catch (Exception exp)
            {
                bRetVal = false;

                // A failure stops the loop and rethrows to UpdateRecord, which logs it and returns
                // false.
                throw exp;
            }
            return bRetVal;
        }

        /// <summary>
        /// Constructs class list from datagrid
        /// </summary>
        /// <returns></returns>
        List<UserHeadClass> GetUserHeadList()
        {
            List<UserHeadClass> objUserHeadList = new List<UserHeadClass>();

            try
            {
                for (int index = 0; index < dgvUsers.Rows.Count; index++)
                {
                    // Cells 0 to 4 must be non-null because ToString is called on them; database
                    // nulls loaded as DBNull become empty strings. An empty site cell becomes
                    // FLOATING, and an empty class cell becomes 8, which GetUserClass passes
                    // through its default back to 8.
                    objUserHeadList.Add(new UserHeadClass
                    {
                        UNUMBER = dgvUsers.Rows[index].Cells[0].Value.ToString(),
                        TITLE = string.IsNullOrEmpty(dgvUsers.Rows[index].Cells[1].Value.ToString()) ? string.Empty : dgvUsers.Rows[index].Cells[1].Value.ToString(),
                        FIRSTNAME = string.IsNullOrEmpty(dgvUsers.Rows[index].Cells[2].Value.ToString()) ? string.Empty : dgvUsers.Rows[index].Cells[2].Value.ToString(),
                        LASTNAME = string.IsNullOrEmpty(dgvUsers.Rows[index].Cells[3].Value.ToString()) ? string.Empty : dgvUsers.Rows[index].Cells[3].Value.ToString(),
                        UGROUP = string.IsNullOrEmpty(dgvUsers.Rows[index].Cells[4].Value.ToString()) ? string.Empty : dgvUsers.Rows[index].Cells[4].Value.ToString(),
                        USER_SITE = dgvUsers.Rows[index].Cells[5].Value == null ? "FLOATING" : dgvUsers.Rows[index].Cells[5].Value.ToString(),
                        USER_CLASS = dgvUsers.Rows[index].Cells[6].Value == null ? "8" : dgvUsers.Rows[index].Cells[6].Value.ToString(),
                    });
                }
                return objUserHeadList;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets UserClass code from its display text
        /// </summary>
        /// <param name="UserClass"></param>
        /// <returns></returns>
        string GetUserClass(string UserClass)
        {
            string sRetVal = string.Empty;

            try
            {
                // Matching ignores case through ToUpper. Any text not listed, including a numeric
                // code such as 8, yields 8, and a null argument throws and is rethrown.
                switch (UserClass.ToUpper())
                {
                    case "READ ONLY":
                        sRetVal = "2";
                        break;
                    case "LOGIN":
                        sRetVal = "4";
                        break;
                    case "FULL":
                        sRetVal = "8";
                        break;
                    case "AUTOMATION":
                        sRetVal = "16";
                        break;
                    default:
                        sRetVal = "8";
                        break;
                }
            }
            catch (Exception exp)
            {
                throw exp;
            }

            return sRetVal;
        }

        #region Common
        //To check the Data exists in Datastore                 
        Boolean IsUserSiteConfigExist()
        {
            string sCmd = string.Empty;

            try
            {
                // KEY3 is compared in upper case here, so General in any letter case counts as a
                // match.
                sCmd = "SELECT COUNT(KEY1) FROM DATASTORE WHERE KEY1='CNF' AND KEY2='SITECONFIG' AND UPPER(KEY3)='GENERAL'";

                // Only the ExecuteScalar result is used; its single column is the matching row
                // count.
                theConnection.ExecuteNonQuery(CommandType.Text, sCmd.ToString());

                object objConfigDataCount = theConnection.ExecuteScalar(CommandType.Text, sCmd);

                if (objConfigDataCount != null && objConfigDataCount != DBNull.Value && Convert.ToInt32(objConfigDataCount) > 0)
                {
                    bConfigExist = true;
                }
            }
            catch (Exception exp)
            {
                // Errors go to the file log, and the method returns the field's current value:
                // false unless an earlier call found a row.
                LWErrorHandler.LogErrorToFile(exp, Error.SECURITY_LEVEL.Medium.ToString(), Error.LOG_TYPE.Internal.ToString());
            }

            return bConfigExist;
        }

        /// <summary>
        /// Loads I18N for grid column
        /// </summary>
        /// <param name="dgArgument"></param>
        void LoadI18NStringsForGrid(DataGridView dgArgument)
        {
            try
            {
                foreach (DataGridViewColumn var in dgArgument.Columns)
                {
                    // Only the column Name is replaced, not its HeaderText. PopulateSites,
                    // SetGridData and dgvSites_CellValueChanged find columns by the names Sites,
                    // Floating and Total, so those lookups hold only while the localized text
                    // equals those names.
                    string ColumnName = var.Name.Trim();
                    switch (ColumnName)
                    {
                        case "Sites":
                            var.Name = Localize.GetLocalText(0, "Site");
                            break;

                        case "Floating":
                            var.Name = Localize.GetLocalText(0, "Floating");
                            break;

                        case "Total":
                            var.Name = Localize.GetLocalText(0, "Total");
                            break;

                        case "Name":
                            var.Name = Localize.GetLocalText(0, "Name");
                            break;

                        case "Site":
                            var.Name = Localize.GetLocalText(0, "Site");
                            break;

                        case "User Role":
                            var.Name = Localize.GetLocalText(0, "User Class");
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        void LoadI18NStringsForGUI()
        {
            try
            {
                this.Text = Localize.GetLocalText(0, "License Setup");
                btnApply.Text = Localize.GetLocalText(686, "Apply");
                btnClose.Text = Localize.GetLocalText(346, "Close");
                // TabPages 0 and 1 are Sites and Users, the same indexes UpdateRecord switches on.
                licenseSetupTab.TabPages[0].Text= Localize.GetLocalText(0, "Sites");
                licenseSetupTab.TabPages[1].Text = Localize.GetLocalText(0, "Users");
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion Common

        #endregion DB Operations

        #region Events
        private void LWLicenseSetupUserControl_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Hooks a key filter onto the text box the grid shows while a Sites cell is being edited.
        /// </summary>
        private void dgvSites_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            TextBox txtChild = e.Control as TextBox;
            if (txtChild != null)
            {
                txtChild.KeyPress += txtChild_KeyPress;
            }
        }

        private void txtChild_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only numeric characters and Backspace get through; any other key is marked handled,
            // so the box never receives it.
            if (((char.IsNumber(e.KeyChar) == false))
                    && (e.KeyChar != Convert.ToChar(Keys.Back)))
            {
                e.Handled = true;
            }
        }


        private void btnApply_Click(object sender, EventArgs e)
        {
            try
            {
                // UpdateRecord catches save errors itself, so subscribers see both outcomes as
                // IsRecordSaved true or false.
                if (UpdateRecord())
                {
                    if (OnLicenseSetupButtonClick != null)
                    {
                        OnLicenseSetupButtonClick(sender, new LWLicenseSetupUserControlEventArgs()
                        {
                            IsCancelPressed = false,
                            IsRecordSaved = true
                        });
                    }
                }

                else
                {
                    if (OnLicenseSetupButtonClick != null)
                    {
                        OnLicenseSetupButtonClick(sender, new LWLicenseSetupUserControlEventArgs()
                        {
                            IsCancelPressed = false,
                            IsRecordSaved = false
                        });
                    }
                }                
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                // Close only reports IsCancelPressed; nothing is saved or reloaded here.
                if (OnLicenseSetupButtonClick != null)
                {
                    OnLicenseSetupButtonClick(sender, new LWLicenseSetupUserControlEventArgs()
                    {
                        IsCancelPressed = true,
                        IsRecordSaved = false
                    });
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        private void dgvSites_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                // Column 0 holds the session label and is ignored. CellValidating fires before the
                // edited value is committed, so Value still holds the old number; unparsable text
                // gives 0.
                if (e.RowIndex >= 0 && e.ColumnIndex > 0)
                {
                    int iCellValue;
                    Int32.TryParse((Convert.ToString(this.dgvSites.Rows[e.RowIndex].Cells[e.ColumnIndex].Value)), out iCellValue);
                    selectedCellValue = iCellValue;
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        private void dgvSites_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Skips the check when no cell is selected.
                if ((sender as DataGridView).SelectedCells.Count > 0)
                {
                    // Detached while it writes Floating or restores a cell, so its own writes do
                    // not re-enter it. An exception before the re-attach below, such as from
                    // non-numeric text, leaves it detached until PopulateSites runs again.
                    this.dgvSites.CellValueChanged -= new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSites_CellValueChanged);
                    int iTotal = 0;
                    int iTotalCurrent = 0;

                    if (e.RowIndex >= 0 && e.ColumnIndex > 0)
                    {
                        for (int i = 1; i < dgvSites.Columns.Count; i++)
                        {
                            // Sums the edited, not yet committed text of every site cell in the
                            // row and skips empty cells.
                            if (!dgvSites.Columns[i].Name.Equals("Sites") && !dgvSites.Columns[i].Name.Equals("Total") && !dgvSites.Columns[i].Name.Equals("Floating") && !string.IsNullOrEmpty(this.dgvSites.Rows[e.RowIndex].Cells[i].EditedFormattedValue.ToString()))
                            {
                                iTotalCurrent += Convert.ToInt32(this.dgvSites.Rows[e.RowIndex].Cells[i].EditedFormattedValue);
                            }
                        }

                        if (this.dgvSites.Rows[e.RowIndex].Cells["Total"].Value != null)
                        {
                            iTotal = Convert.ToInt32(this.dgvSites.Rows[e.RowIndex].Cells["Total"].Value);
                        }
                        if (this.dgvSites.Rows[e.RowIndex].Cells["Floating"].Value != null)
                        {
                            Convert.ToInt32(this.dgvSites.Rows[e.RowIndex].Cells["Floating"].Value);
                        }
                        // Example: Total 10 with site cells 4 and 5 leaves Floating 1. Raising 5
                        // to 7 makes 11, so the edited cell goes back to selectedCellValue and a
                        // message is shown.
                        if ((iTotal - iTotalCurrent) >= 0)
                        {
                            this.dgvSites.Rows[e.RowIndex].Cells["Floating"].Value = iTotal - iTotalCurrent;
                        }
                        else
                        {                         
                            this.dgvSites.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = selectedCellValue;
                            selectedCellValue = 0;
                            System.Windows.Forms.MessageBox.Show("Allocated license should no exceed total license");
                        }
                    }

                    this.dgvSites.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSites_CellValueChanged);
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        /// <summary>
        /// Handling this event, even with an empty body, stops the grid from showing its default
        /// error dialog, such as when a stored site or class is not among the combo's choices.
        /// </summary>
        private void dgvUsers_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {

        }

        private void LWLicenseSetupUserControl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // A connection supplied through TheConnection is kept; only a null one is
                // replaced.
                if (theConnection == null)
                {
                    theConnection = LogonInfo.CreateDatabase();
                }

                // Setup runs each time the control becomes visible, so grids and tables are
                // rebuilt from the database and unsaved edits are lost. Fresh DataTables are
                // needed because PopulateData adds columns to dtMode.
                if (this.Visible == true && this.TheConnection != null)
                {
                    dtSites = new DataTable("Sites");
                    dtUsers = new DataTable("Users");
                    dtMode = new DataTable("Mode");

                    LoadI18NStringsForGUI();
                    LoadI18NStringsForGrid(this.dgvSites);
                    LoadI18NStringsForGrid(this.dgvUsers);

                    this.dgvSites.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.dgvSites_EditingControlShowing);

                    PopulateData();
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.TopLevel.ToString(), Error.LOG_TYPE.External.ToString());
            }
        }

        private void licenseSetupTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        #endregion Events        
    }
}
