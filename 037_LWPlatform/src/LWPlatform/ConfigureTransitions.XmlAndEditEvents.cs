/*
 * Exports one object's state definitions and transitions from the StateMaster and StateTransitions
 * tables to an XML file, and imports such a file back into the database inside a single
 * transaction. It also handles the add, save, cancel, close and tab-change events of the
 * ConfigureTransitions form. Export uses the object chosen in cmbObject, while import takes the
 * object name from the file's ObjectType attribute. Import deletes that object's existing rows,
 * re-inserts the file's states and transitions, and checks each transition's states against the
 * states it has just inserted. The SAMPLE object carries two extra state columns and may use
 * ANY_STATE as a start state. Import shares the db, dbCon, theTransaction and strAssemblyVersion
 * fields, and transition saves pass their values to CommonDataAccessClass through
 * CommanPropertyClass.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Globalization;

namespace LWPlatform
{
    public partial class ConfigureTransitions : Form
    {
        /// <summary>
        /// This method exports the state information to an xml file.
        /// </summary>
        /// <param name="strFileName">file to which the function should export information</param>
        /// <returns>returns true if success, otherwise false</returns>
        private bool ExportStateInformationToXml(string strFileName)
        {
            XmlNode objectNode;
            XmlNode configStatesNode;
            XmlNode transitionStatesNode;
            string strSQL = string.Empty;
            // A null selection becomes an empty string, which is then queried as an empty
            // ObjectType rather than throwing.
            string strObjectName = cmbObject.SelectedValue?.ToString() ?? string.Empty;
            // The comparison ignores case, so "Sample" and "SAMPLE" both make the SSTATUS and
            // PSSTATUS columns part of the export; import applies the same rule to the name it
            // reads from the file.
            bool bIsSample = string.Equals(strObjectName, "SAMPLE", StringComparison.OrdinalIgnoreCase);
            try
            {
                // Every column is selected, but only the columns named in the loop below are
                // written to the file.
                strSQL = "SELECT * FROM StateMaster WHERE ObjectTYpe=@ObjectType";
                DbCommand cmdSelectStates = db.GetSqlStringCommand(strSQL);
                db.AddInParameter(cmdSelectStates, "ObjectType", DbType.String, strObjectName);
                using (DataTable dt = db.ExecuteDataSet(cmdSelectStates).Tables[0])
                {
                    // When there are no states, no file is written, and the caller gets the same
                    // false it would get after an exception.
                    if (dt.Rows.Count == 0)
                    {
                        return false;
                    }
                    else
                    {
                        // The layout built here is Objects > Object(ObjectType) > Config_States >
                        // State, and beside it Transitions_States > Transition(StartState,
                        // EndState). Import reads the first child of the root as the Object
                        // element, so the order of nesting matters.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.AppendChild(xmlDoc.CreateElement("Objects"));
                        objectNode = xmlDoc.CreateElement("Object");
                        XmlAttribute attrToSpecifyAssembly = xmlDoc.CreateAttribute("ObjectType");
                        // The name is written exactly as selected; import trims and uppercases it
                        // before using it.
                        attrToSpecifyAssembly.Value = strObjectName;
                        objectNode.Attributes.Append(attrToSpecifyAssembly);
                        configStatesNode = xmlDoc.CreateElement("Config_States");
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            XmlNode stateNode = xmlDoc.CreateElement("State");
                            XmlNode stateName = xmlDoc.CreateElement("StateName");
                            // DBNull.ToString() returns an empty string, so a database null
                            // becomes an empty element. Import treats an empty Active as 0 and an
                            // empty Color or SortOrder as a database null.
                            stateName.InnerText = dt.Rows[i]["StateName"].ToString();
                            stateNode.AppendChild(stateName);
                            XmlNode stateType = xmlDoc.CreateElement("StateType");
                            stateType.InnerText = dt.Rows[i]["StateType"].ToString();
                            stateNode.AppendChild(stateType);
                            XmlNode description = xmlDoc.CreateElement("StateDescr");
                            description.InnerText = dt.Rows[i]["StateDescr"].ToString();
                            stateNode.AppendChild(description);
                            XmlNode active = xmlDoc.CreateElement("Active");
                            active.InnerText = dt.Rows[i]["Active"].ToString();
                            stateNode.AppendChild(active);
                            XmlNode color = xmlDoc.CreateElement("Color");
                            color.InnerText = dt.Rows[i]["Color"].ToString();
                            stateNode.AppendChild(color);
                            XmlNode sortorder = xmlDoc.CreateElement("SortOrder");
                            sortorder.InnerText = dt.Rows[i]["SortOrder"].ToString();
                            stateNode.AppendChild(sortorder);
                            // Only SAMPLE states get these two elements, which matches the extra
                            // columns import adds for SAMPLE.
                            if (bIsSample)
                            {
                                XmlNode sstatus = xmlDoc.CreateElement("SSTATUS");
                                sstatus.InnerText = dt.Rows[i]["SSTATUS"].ToString();
                                stateNode.AppendChild(sstatus);
                                XmlNode pssatus = xmlDoc.CreateElement("PSSTATUS");
                                pssatus.InnerText = dt.Rows[i]["PSSTATUS"].ToString();
                                stateNode.AppendChild(pssatus);
                            }
                            configStatesNode.AppendChild(stateNode);
                        }

                        // Transitions are queried separately. An object with states but no
                        // transitions still exports, with an empty Transitions_States element.
                        transitionStatesNode = xmlDoc.CreateElement("Transitions_States");
                        strSQL = "SELECT * FROM StateTransitions WHERE ObjectTYpe=@ObjectType";
                        DbCommand cmdSelectTransitions = db.GetSqlStringCommand(strSQL);
                        db.AddInParameter(cmdSelectTransitions, "ObjectType", DbType.String, strObjectName);
                        using (DataTable dtStateTrans = db.ExecuteDataSet(cmdSelectTransitions).Tables[0])
                        {
                            for (int i = 0; i < dtStateTrans.Rows.Count; i++)
                            {
                                XmlNode transitionNode = xmlDoc.CreateElement("Transition");
                                XmlAttribute attrStartState = xmlDoc.CreateAttribute("StartState");
                                // Start and end states are stored as attributes and everything
                                // else as child elements; import reads them back in the same
                                // split.
                                attrStartState.Value = dtStateTrans.Rows[i]["StartState"].ToString();
                                transitionNode.Attributes.Append(attrStartState);
                                XmlAttribute attrEndState = xmlDoc.CreateAttribute("EndState");
                                attrEndState.Value = dtStateTrans.Rows[i]["EndState"].ToString();
                                transitionNode.Attributes.Append(attrEndState);
                                XmlNode transMode = xmlDoc.CreateElement("TransMode");
                                transMode.InnerText = dtStateTrans.Rows[i]["TransMode"].ToString();
                                transitionNode.AppendChild(transMode);
                                XmlNode autoPriority = xmlDoc.CreateElement("AutoPriority");
                                // A null AutoPriority is written as an empty element. On import,
                                // int.Parse fails on that empty text, the exception is caught, and
                                // the whole import is rolled back with 0.
                                autoPriority.InnerText = dtStateTrans.Rows[i]["AutoPriority"].ToString();
                                transitionNode.AppendChild(autoPriority);
                                XmlNode autoRules = xmlDoc.CreateElement("AutoRules");
                                autoRules.InnerText = dtStateTrans.Rows[i]["AutoRules"].ToString();
                                transitionNode.AppendChild(autoRules);
                                XmlNode manualPrivs = xmlDoc.CreateElement("ManualPrivs");
                                manualPrivs.InnerText = dtStateTrans.Rows[i]["ManualPrivs"].ToString();
                                transitionNode.AppendChild(manualPrivs);
                                XmlNode manulESignDialog = xmlDoc.CreateElement("ManualESignDialog");
                                manulESignDialog.InnerText = dtStateTrans.Rows[i]["ManualESignDialog"].ToString();
                                transitionNode.AppendChild(manulESignDialog);
                                XmlNode notifyType = xmlDoc.CreateElement("NotifyType");
                                notifyType.InnerText = dtStateTrans.Rows[i]["NotifyType"].ToString();
                                transitionNode.AppendChild(notifyType);
                                XmlNode notifyTarget = xmlDoc.CreateElement("NotifyTarget");
                                notifyTarget.InnerText = dtStateTrans.Rows[i]["NotifyTarget"].ToString();
                                transitionNode.AppendChild(notifyTarget);
                                XmlNode comments = xmlDoc.CreateElement("Comments");
                                comments.InnerText = dtStateTrans.Rows[i]["Comments"].ToString();
                                transitionNode.AppendChild(comments);
                                XmlNode actionCode = xmlDoc.CreateElement("ActionCode");
                                actionCode.InnerText = dtStateTrans.Rows[i]["ActionCode"].ToString();
                                transitionNode.AppendChild(actionCode);
                                XmlNode tempRowOrder = xmlDoc.CreateElement("TempRowOrder");
                                // An empty TempRowOrder is accepted on import and becomes 0.
                                tempRowOrder.InnerText = dtStateTrans.Rows[i]["TempRowOrder"].ToString();
                                transitionNode.AppendChild(tempRowOrder);
                                transitionStatesNode.AppendChild(transitionNode);
                            }
                        }
                        // The two sections are attached only after both loops have finished.
                        // XmlDocument.Save then creates or overwrites the file at strFileName.
                        objectNode.AppendChild(configStatesNode);
                        objectNode.AppendChild(transitionStatesNode);
                        xmlDoc.DocumentElement.AppendChild(objectNode);
                        xmlDoc.Save(strFileName);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether in a query, in building the XML or in writing the file, is
                // logged to the database and reported as false.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(),
    Error.LOG_TYPE.ERR.ToString());
                return false;
            }
        }

        /// <summary>
        /// This method imports state information from the selected xml file to the object named in the file
        /// </summary>
        /// <param name="strFileName">file from which the statements should import information</param>
        /// <returns>-1 if success, 1 if the user cancelled the overwrite, otherwise 0</returns>
        private int ImportStateInformationToXml(string strFileName)
        {
            // These locals are reset at the start of each State or Transition node, so a field
            // missing from one node never takes its value from the previous node.
            string strStateName = string.Empty;
            string strStateType = string.Empty;
            string strStateDesc = string.Empty;
            int iActive = 0;
            string strColor = string.Empty;
            string strSortOrder = string.Empty;
            string strSSTATUS = string.Empty;
            string strPSSTATUS = string.Empty;
            string strStartState = string.Empty;
            string strEndState = string.Empty;
            string strTransactionMode = string.Empty;
            int iAutoPriority = 0;
            string strAutoRules = string.Empty;
            string strManualPrivs = string.Empty;
            string strManualESignDialog = string.Empty;
            string strNotifyType = string.Empty;
            string strNotifyTarget = string.Empty;
            string strComments = string.Empty;
            string strActionCode = string.Empty;
            int iTempRowOrder = 0;
            string strSQL = string.Empty;
            string strKeys = string.Empty;
            string strValues = string.Empty;
            DataTable dtStateMaster = null;
            try
            {
                // This call must come first, because it fills strAssemblyVersion, which every
                // detailed LogErrorToDB call below passes.
                AssemblyInfoForErrorLog();
                // Clearing the field before the connection opens means that, if CreateConnection
                // or Open throws, the catch and finally blocks see null instead of a transaction
                // left over from an earlier call.
                theTransaction = null;
                dbCon = db.CreateConnection();
                dbCon.Open();
                // Only the DELETE and INSERT commands run on this transaction. The SELECT and
                // scalar lookups below go through db without it, so they read committed data.
                theTransaction = dbCon.BeginTransaction();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(strFileName);
                // XmlNodeList's indexer returns null when the index is out of range, so a root
                // element with no children leads to the "Object name does not exist" branch.
                XmlNode objectNode = xmlDoc.DocumentElement.ChildNodes[0];

                if (objectNode != null)
                {
                    // If the ObjectType attribute is missing, this throws NullReferenceException,
                    // which the catch turns into 0. The uppercase conversion makes "sample" in a
                    // file count as SAMPLE.
                    string strObjName = objectNode.Attributes["ObjectType"].Value.Trim().ToUpper();
                    if (strObjName == null || strObjName.Length == 0)
                    {
                        return 0;
                    }
                    strSQL = "SELECT * FROM StateMaster WHERE ObjectType=@ObjectType";
                    DbCommand cmdSelectStates = db.GetSqlStringCommand(strSQL);
                    db.AddInParameter(cmdSelectStates, "ObjectType", DbType.String, strObjName);
                    // The existing rows are loaded mainly to give an in-memory table with the
                    // StateMaster columns. It is cleared after the delete and refilled with the
                    // imported states for transition checks.
                    dtStateMaster = db.ExecuteDataSet(cmdSelectStates).Tables[0];
                    strSQL = "SELECT Object_Name FROM LWObjects WHERE Object_Name=@ObjectName";
                    DbCommand cmdSelectObject = db.GetSqlStringCommand(strSQL);
                    db.AddInParameter(cmdSelectObject, "ObjectName", DbType.String, strObjName);
                    // ExecuteScalar returns null when no row matches, so an object unknown to
                    // LWObjects stops the import before anything is deleted.
                    if (db.ExecuteScalar(cmdSelectObject) == null)
                    {
                        LWErrorHandler.LogErrorToDB("Invalid object name", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                            Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                        return 0;
                    }
                    // The leading "//" searches the whole document, not just objectNode. State
                    // elements under any Config_States in the file are therefore collected.
                    XmlNodeList stateNodes = objectNode.SelectNodes("//Config_States//State");
                    // A file with no State elements is rejected before the user is asked anything,
                    // so existing data stays untouched.
                    if (stateNodes.Count == 0)
                    {
                        LWErrorHandler.LogErrorToDB("Invalid xml, State does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                            Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                        return 0;
                    }
                    // Every check that needs no database write happens before this prompt.
                    // Answering No returns 1, and the transaction, which has no writes, is only
                    // disposed in finally.
                    if (MessageBox.Show("Do you really want to overwrite the existing state information?", MSG_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The SAMPLE flag comes from the file's object name, not from the combo
                        // box, so a file can be imported whichever object is selected.
                        bool bIsSample = string.Equals(strObjName, "SAMPLE", StringComparison.OrdinalIgnoreCase);
                        strSQL = "DELETE FROM StateMaster WHERE ObjectType=@ObjectType";
                        DbCommand cmdDeleteStates = db.GetSqlStringCommand(strSQL);
                        db.AddInParameter(cmdDeleteStates, "ObjectType", DbType.String, strObjName);
                        // The delete runs inside the transaction, so any failure later in the
                        // import restores the old states when it rolls back.
                        db.ExecuteNonQuery(cmdDeleteStates, theTransaction);
                        // After Clear, the transition checks below match only states from this
                        // file, not the rows that were just deleted.
                        dtStateMaster.Clear();
                        foreach (XmlNode node in stateNodes)
                        {
                            strStateName = string.Empty;
                            strStateType = string.Empty;
                            strStateDesc = string.Empty;
                            iActive = 0;
                            strColor = string.Empty;
                            strSortOrder = string.Empty;
                            strSSTATUS = string.Empty;
                            strPSSTATUS = string.Empty;
                            // Child elements are matched by name. Unknown elements are ignored,
                            // missing ones keep the defaults set above, and when an element
                            // appears twice the last one wins.
                            for (int i = 0; i < node.ChildNodes.Count; i++)
                            {
                                switch (node.ChildNodes[i].Name)
                                {
                                    case "StateName":
                                        // Only the state name is uppercased as well as trimmed;
                                        // the other text fields are only trimmed.
                                        strStateName = node.ChildNodes[i].InnerText.ToUpper().Trim();
                                        break;
                                    case "StateType":
                                        strStateType = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                    case "StateDescr":
                                        strStateDesc = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                    case "Active":
                                        if (node.ChildNodes[i].InnerText.Length == 0) //sometimes user may copy it from an old xml (V1) so need a valid node from old version xml
                                            break;
                                        else
                                            iActive = int.Parse(node.ChildNodes[i].InnerText, CultureInfo.InvariantCulture);
                                        break;
                                    case "Color":
                                        strColor = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                    case "SortOrder":
                                        strSortOrder = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                    case "SSTATUS":
                                        strSSTATUS = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                    case "PSSTATUS":
                                        strPSSTATUS = node.ChildNodes[i].InnerText.Trim();
                                        break;
                                }
                            }
                            // A State without a name rolls back everything done so far, including
                            // the delete, and the import returns 0.
                            if (strStateName.Length != 0)
                            {
                                // The column list and the placeholder list grow in step. For a
                                // non-SAMPLE state with an empty type but a description, the
                                // statement becomes INSERT INTO StateMaster
                                // (StateName,StateDescr,ObjectType,Active,Color,SortOrder) VALUES
                                // (@StateName,@StateDescr,@ObjectType,@Active,@Color,@SortOrder).
                                strKeys = "StateName,";
                                strValues = "@StateName,";
                                // An empty type or description leaves that column out of the
                                // statement entirely, instead of storing an empty string.
                                if (strStateType.Length != 0)
                                {
                                    strKeys += "StateType,";
                                    strValues += "@StateType,";
                                }
                                if (strStateDesc.Length != 0)
                                {
                                    strKeys += "StateDescr,";
                                    strValues += "@StateDescr,";
                                }
                                strKeys += "ObjectType,Active,Color,SortOrder";
                                strValues += "@ObjectType,@Active,@Color,@SortOrder";
                                if (bIsSample)
                                {
                                    // SAMPLE states always insert both status columns, even when
                                    // the file left them empty.
                                    strKeys += ",SSTATUS,PSSTATUS";
                                    strValues += ",@SSTATUS,@PSSTATUS";
                                }
                                strSQL = "INSERT INTO StateMaster (" + strKeys + ") VALUES (" + strValues + ")";
                                DbCommand cmdInsertState = db.GetSqlStringCommand(strSQL);
                                db.AddInParameter(cmdInsertState, "StateName", DbType.String, strStateName);
                                db.AddInParameter(cmdInsertState, "StateType", DbType.String, strStateType);
                                db.AddInParameter(cmdInsertState, "StateDescr", DbType.String, strStateDesc);
                                db.AddInParameter(cmdInsertState, "ObjectType", DbType.String, strObjName);
                                db.AddInParameter(cmdInsertState, "Active", DbType.Int32, iActive);
                                // An empty Color or SortOrder is sent as a database null, which
                                // reverses the way export turns a null into an empty element.
                                db.AddInParameter(cmdInsertState, "Color", DbType.String, string.IsNullOrEmpty(strColor) ? (object)DBNull.Value : strColor);
                                db.AddInParameter(cmdInsertState, "SortOrder", DbType.String, string.IsNullOrEmpty(strSortOrder) ? (object)DBNull.Value : strSortOrder);
                                db.AddInParameter(cmdInsertState, "SSTATUS", DbType.String, strSSTATUS);
                                db.AddInParameter(cmdInsertState, "PSSTATUS", DbType.String, strPSSTATUS);
                                db.ExecuteNonQuery(cmdInsertState, theTransaction);
                                // The mirror row is what lets later transitions find this state.
                                // Only ObjectType and StateName are looked up, so Color and
                                // SortOrder are not copied.
                                DataRow dr = dtStateMaster.NewRow();
                                dr["StateName"] = strStateName;
                                if (strStateType.Length != 0)
                                {
                                    dr["StateType"] = strStateType;
                                }
                                if (strStateDesc.Length != 0)
                                {
                                    dr["StateDescr"] = strStateDesc;
                                }
                                dr["ObjectType"] = strObjName;
                                dr["Active"] = iActive;
                                dtStateMaster.Rows.Add(dr);
                            }
                            else
                            {
                                theTransaction.Rollback();
                                LWErrorHandler.LogErrorToDB("Invalid xml file, State name does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                                Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                                return 0;
                            }
                        }
                        // The same document-wide search is used as for states. A file with no
                        // Transition elements is valid: the delete below still runs and the import
                        // commits with no transitions.
                        XmlNodeList transitionNodes = objectNode.SelectNodes("//Transitions_States//Transition");
                        // The object's existing transitions are always replaced, even when the
                        // file contains none.
                        strSQL = "DELETE FROM StateTransitions WHERE ObjectType=@ObjectType";
                        DbCommand cmdDeleteTransitions = db.GetSqlStringCommand(strSQL);
                        db.AddInParameter(cmdDeleteTransitions, "ObjectType", DbType.String, strObjName);
                        db.ExecuteNonQuery(cmdDeleteTransitions, theTransaction);
                        foreach (XmlNode node in transitionNodes)
                        {
                            strStartState = string.Empty;
                            strEndState = string.Empty;
                            strTransactionMode = string.Empty;
                            iAutoPriority = 0;
                            strAutoRules = string.Empty;
                            strManualPrivs = string.Empty;
                            strManualESignDialog = string.Empty;
                            strNotifyType = string.Empty;
                            strNotifyTarget = string.Empty;
                            strComments = string.Empty;
                            strActionCode = string.Empty;
                            iTempRowOrder = 0;
                            // A missing StartState or EndState attribute becomes an empty string,
                            // which the required-field check below then rejects. These values are
                            // neither trimmed nor uppercased, unlike state names.
                            strStartState = node.Attributes["StartState"] != null ? node.Attributes["StartState"].Value : "";
                            strEndState = node.Attributes["EndState"] != null ? node.Attributes["EndState"].Value : "";
                            for (int i = 0; i < node.ChildNodes.Count; i++)
                            {
                                switch (node.ChildNodes[i].Name)
                                {
                                    case "TransMode":
                                        strTransactionMode = node.ChildNodes[i].InnerText;
                                        break;
                                    case "AutoPriority":
                                        // AutoPriority must be an integer whenever the element is
                                        // present. Empty or non-numeric text throws and ends in a
                                        // rollback with 0, while a missing element leaves it at 0.
                                        iAutoPriority = int.Parse(node.ChildNodes[i].InnerText, CultureInfo.InvariantCulture);
                                        break;
                                    case "AutoRules":
                                        strAutoRules = node.ChildNodes[i].InnerText;
                                        break;
                                    case "ManualPrivs":
                                        strManualPrivs = node.ChildNodes[i].InnerText;
                                        break;
                                    case "ManualESignDialog":
                                        strManualESignDialog = node.ChildNodes[i].InnerText;
                                        break;
                                    case "NotifyType":
                                        strNotifyType = node.ChildNodes[i].InnerText;
                                        break;
                                    case "NotifyTarget":
                                        strNotifyTarget = node.ChildNodes[i].InnerText;
                                        break;
                                    case "Comments":
                                        strComments = node.ChildNodes[i].InnerText;
                                        break;
                                    case "ActionCode":
                                        strActionCode = node.ChildNodes[i].InnerText;
                                        break;
                                    case "TempRowOrder":
                                        // The empty-text guard accepts the empty element that
                                        // export writes for a null TempRowOrder.
                                        if (node.ChildNodes[i].InnerText.Length != 0)
                                        {
                                            iTempRowOrder = int.Parse(node.ChildNodes[i].InnerText, CultureInfo.InvariantCulture);
                                        }
                                        break;
                                }
                            }
                            // Start state, end state and transition mode are all required. If any
                            // one is empty, the else branch rolls back the entire import.
                            if (strStartState.Length != 0 && strEndState.Length != 0 && strTransactionMode.Length != 0)
                            {
                                // For SAMPLE, a start state equal to ANY_STATE has no StateMaster row.
                                if (((!bIsSample || !string.Equals(strStartState, ANY_STATE, StringComparison.OrdinalIgnoreCase))
                                    && dtStateMaster.Select("ObjectType='" + strObjName + "' AND StateName='" + strStartState.Replace("'", "''") + "'").Length == 0)
                                    || dtStateMaster.Select("ObjectType='" + strObjName + "' AND StateName='" + strEndState.Replace("'", "''") + "'").Length == 0)
                                {
                                    LWErrorHandler.LogErrorToDB("Invalid Start state " + strStartState + " or End state " + strEndState, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                                        Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                                    // Rolling back undoes every delete and insert this import has
                                    // made, including the states.
                                    theTransaction.Rollback();
                                    return 0;
                                }
                                // strBuilder collects the optional placeholders plus the final
                                // one, while strValues holds the five fixed leading placeholders.
                                // The three pieces are joined when the SQL text is built.
                                StringBuilder strBuilder = new StringBuilder();
                                strKeys = "ObjectType,StartState,EndState,TransMode,AutoPriority,";
                                strValues = " VALUES(@ObjectType,@StartState,@EndState,@TransMode,@AutoPriority,";
                                // An optional text column is included only when its value is not
                                // blank after trimming, but the value itself is inserted
                                // untrimmed. A value made only of spaces is left out.
                                if (strAutoRules.Trim().Length != 0)
                                {
                                    strKeys += "AutoRules,";
                                    strBuilder.Append("@AutoRules,");
                                }
                                if (strManualPrivs.Trim().Length != 0)
                                {
                                    strKeys += "ManualPrivs,";
                                    strBuilder.Append("@ManualPrivs,");
                                }
                                if (strManualESignDialog.Trim().Length != 0)
                                {
                                    strKeys += "ManualESignDialog,";
                                    strBuilder.Append("@ManualESignDialog,");
                                }
                                if (strNotifyType.Trim().Length != 0)
                                {
                                    strKeys += "NotifyType,";
                                    strBuilder.Append("@NotifyType,");
                                }
                                if (strNotifyTarget.Trim().Length != 0)
                                {
                                    strKeys += "NotifyTarget,";
                                    strBuilder.Append("@NotifyTarget,");
                                }
                                if (strComments.Trim().Length != 0)
                                {
                                    strKeys += "Comments,";
                                    strBuilder.Append("@Comments,");
                                }
                                if (strActionCode.Trim().Length != 0)
                                {
                                    strKeys += "ActionCode,";
                                    strBuilder.Append("@ActionCode,");
                                }
                                strKeys += "TempRowOrder";
                                strBuilder.Append("@TempRowOrder)");
                                // With only AutoRules and Comments filled, this gives INSERT INTO
                                // StateTransitions
                                // (ObjectType,StartState,EndState,TransMode,AutoPriority,AutoRules,Comments,TempRowOrder)
                                // VALUES(@ObjectType,@StartState,@EndState,@TransMode,@AutoPriority,@AutoRules,@Comments,@TempRowOrder).
                                strSQL = "INSERT INTO StateTransitions (" + strKeys + ") " + strValues + strBuilder.ToString();
                                DbCommand cmdInsertTransition = db.GetSqlStringCommand(strSQL);
                                // Parameters are added for every field whether or not its column
                                // was named, so the parameter list does not depend on which
                                // optional columns were chosen.
                                db.AddInParameter(cmdInsertTransition, "ObjectType", DbType.String, strObjName);
                                db.AddInParameter(cmdInsertTransition, "StartState", DbType.String, strStartState);
                                db.AddInParameter(cmdInsertTransition, "EndState", DbType.String, strEndState);
                                db.AddInParameter(cmdInsertTransition, "TransMode", DbType.String, strTransactionMode);
                                db.AddInParameter(cmdInsertTransition, "AutoPriority", DbType.Int32, iAutoPriority);
                                db.AddInParameter(cmdInsertTransition, "AutoRules", DbType.String, strAutoRules);
                                db.AddInParameter(cmdInsertTransition, "ManualPrivs", DbType.String, strManualPrivs);
                                db.AddInParameter(cmdInsertTransition, "ManualESignDialog", DbType.String, strManualESignDialog);
                                db.AddInParameter(cmdInsertTransition, "NotifyType", DbType.String, strNotifyType);
                                db.AddInParameter(cmdInsertTransition, "NotifyTarget", DbType.String, strNotifyTarget);
                                db.AddInParameter(cmdInsertTransition, "Comments", DbType.String, strComments);
                                db.AddInParameter(cmdInsertTransition, "ActionCode", DbType.String, strActionCode);
                                db.AddInParameter(cmdInsertTransition, "TempRowOrder", DbType.Int32, iTempRowOrder);
                                db.ExecuteNonQuery(cmdInsertTransition, theTransaction);
                            }
                            else
                            {
                                // The rollback comes first. After it, one log entry is written for
                                // each missing field, so a node missing both states logs two
                                // errors.
                                theTransaction.Rollback();
                                if (strStartState.Length == 0)
                                {
                                    LWErrorHandler.LogErrorToDB("Invalid xml file, Start state does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                                        Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                                }
                                if (strEndState.Length == 0)
                                {
                                    LWErrorHandler.LogErrorToDB("Invalid xml file, End state does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                                        Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                                }
                                if (strTransactionMode.Length == 0)
                                {
                                    LWErrorHandler.LogErrorToDB("Invalid xml file, Trans mode does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
    Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                                }
                                return 0;
                            }
                        }
                        // The commit is reached only after every state and transition has been
                        // inserted, and -1 signals success to the caller.
                        theTransaction.Commit();
                        return -1;
                    }
                    else
                    {
                        // The user declined to overwrite, so nothing was written.
                        return 1;
                    }
                }
                else
                {
                    // This branch is reached when the root element has no first child.
                    LWErrorHandler.LogErrorToDB("Object name does not exist", Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.ERR.ToString(),
                        Application.ProductName, Assembly.GetExecutingAssembly().FullName, strAssemblyVersion, this.ToString(), "ImportStateInformationToXml");
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // This branch catches XML load failures, missing attributes, integer parse
                // failures and database errors. Each one is logged with the exception's own
                // details.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(),
    Error.LOG_TYPE.ERR.ToString());
                try
                {
                    theTransaction?.Rollback();
                }
                catch (Exception)
                {
                    // The transaction may already have ended; the original error is logged above.
                }
                return 0;
            }
            finally
            {
                // The transaction is disposed before its connection. The fields are not cleared
                // here; the next call resets theTransaction before opening.
                theTransaction?.Dispose();
                dbCon?.Dispose();
            }
        }

        /// <summary>
        /// This method gets the assembly version used to log errors
        /// </summary>
        private void AssemblyInfoForErrorLog()
        {
            int iIndexOfVersion = 0;
            int iIndexOfComma = 0;
            // Given a full name of the form "Name, Version=V, Culture=neutral,
            // PublicKeyToken=null", the steps below leave only V in strAssemblyVersion.
            strAssemblyVersion = Assembly.GetExecutingAssembly().FullName;
            iIndexOfVersion = strAssemblyVersion.IndexOf("Version");
            // The start index skips the eight characters of "Version=", and the length runs to the
            // end of the string, giving "V, Culture=neutral, PublicKeyToken=null".
            strAssemblyVersion = strAssemblyVersion.Substring(iIndexOfVersion + ("Version=".Length), (strAssemblyVersion.Length - iIndexOfVersion - ("Version=".Length)));
            iIndexOfComma = strAssemblyVersion.IndexOf(",");
            // Cutting at the first comma leaves just the version text. This assumes a comma
            // follows the version, as it does in the usual four-part full name.
            strAssemblyVersion = strAssemblyVersion.Substring(0, iIndexOfComma);
        }

        #region Event Handlers

        /// <summary>
        /// Changing the selected transition row reloads the detail controls. Errors are shown as a
        /// plain message box instead of being logged.
        /// </summary>
        private void dgvStateTransitions_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                DisplayStateTransitionsDetails();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dgvStateMaster_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Any change of selection puts the state tab back into edit mode before the
                // selected row's details are shown.
                SetStateMasterControls(STATEMASTERMODE.EDIT.ToString());
                DisplayStateMasterDetails();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The selection is cleared first, so anything SelectionChanged puts into the detail
            // controls is then wiped by ResetStateTransitionControls.
            dgvStateTransitions.ClearSelection();
            TransitionMode = TRANSITIONMODE.ADD.ToString();
            btnAdd.Enabled = false;
            btnDeleteStateTransitions.Enabled = false;
            // Disabling the grid, Add and Delete stops the user from switching rows in the middle
            // of an add; btnCancel_Click turns them back on.
            dgvStateTransitions.Enabled = false;
            ResetStateTransitionControls();
            btnSave.Enabled = true;
            // New transitions start with priority 0, the same value import uses when AutoPriority
            // is absent.
            txtPriority.Text = "0";
        }

        private void btnAddState_Click(object sender, EventArgs e)
        {
            dgvStateMaster.ClearSelection();
            // This enters add mode for states, and btnSaveState_Click checks the mode to decide
            // whether a selected row is needed.
            StateMode = STATEMASTERMODE.ADD.ToString();
            btnAddState.Enabled = false;
            btnDeleteState.Enabled = false;
            dgvStateMaster.Enabled = false;
            txtState.Text = "";
            cmbStateType.SelectedIndex = -1;
            txtStateDescription.Text = "";
            txtState.Enabled = true;
            // New states default to active, and the name box is enabled and focused for typing.
            chkActive.Checked = true;
            txtState.Focus();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string strObjectName = cmbObject.SelectedValue?.ToString() ?? string.Empty;
            bool isSample = string.Equals(strObjectName, "SAMPLE", StringComparison.OrdinalIgnoreCase);
            // Identical start and end states are blocked only for SAMPLE, and only after a message
            // box, before anything is staged.
            if (isSample && StartEndStatesAreSame(cmbStartState.Text, cmbEndState.Text))
                return;
            try
            {
                string strObjectType = "";
                string strStartState = "";
                string strEndState = "";
                // CommonDataAccessClass methods below take no field values as arguments, so every
                // value has to be staged on CommanPropertyClass before those calls.
                CommanPropertyClass.AutoRule = txtAutoRules.Text;
                CommanPropertyClass.EndState = cmbEndState.Text;
                CommanPropertyClass.Manual_eSign = cmbManualEsign.Text;
                CommanPropertyClass.NotifyTarget = txtNotificationTarget.Text;
                CommanPropertyClass.NotifyType = cmbNotificationType.Text;
                // The object name and the privilege are uppercased; the state names are passed
                // exactly as typed.
                CommanPropertyClass.ObjectName = (cmbObject.SelectedValue?.ToString() ?? string.Empty).ToUpper();
                CommanPropertyClass.Priority = txtPriority.Text;
                CommanPropertyClass.Privilege = cmbPrivileges.Text.ToUpper();
                CommanPropertyClass.StartState = cmbStartState.Text;
                CommanPropertyClass.TransitionType = cmbTransitionMode.Text;
                CommanPropertyClass.ActionCode = cmbActionCode.Text;
                // A new data-access instance is created for each save.
                objCommonDataAccess = new CommonDataAccessClass();
                if (TransitionMode == TRANSITIONMODE.ADD.ToString())
                {
                    // SAMPLE skips the general action-code check, and a false result from it ends
                    // the save.
                    if (!isSample && !objCommonDataAccess.CheckActionCode())
                    {
                        return;
                    }
                    // A true result means the action code clashes for this start state, so the
                    // unique action code message is shown and nothing is saved.
                    if (!objCommonDataAccess.CheckActionCodeForManualTrans("ADD"))
                    {
                        if (objCommonDataAccess.SaveStateTransitions())
                        {
                            // The grid is rebound from the shared static dtStateTransition table
                            // that the save just updated.
                            BindStateTransitionsGrid(CommonDataAccessClass.dtStateTransition);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "There should be unique action code for transition with start state " + cmbStartState.Text), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }
                else
                {
                    // Edit mode needs a selected row to know which transition to update.
                    if (dgvStateTransitions.SelectedRows.Count > 0)
                    {
                        if (!isSample && !objCommonDataAccess.CheckActionCode())
                        {
                            return;
                        }
                        if (!objCommonDataAccess.CheckActionCodeForManualTrans("EDIT"))
                        {
                            // The key of the row being edited comes from the grid, while the new
                            // values come from CommanPropertyClass. This lets the update find the
                            // stored row even when the start or end state has changed.
                            strObjectType = dgvStateTransitions.SelectedRows[0].Cells["ObjectType"].Value.ToString();
                            strStartState = dgvStateTransitions.SelectedRows[0].Cells["StartState"].Value.ToString();
                            strEndState = dgvStateTransitions.SelectedRows[0].Cells["EndState"].Value.ToString();
                            if (objCommonDataAccess.UpdateStateTransitions(strObjectType, strStartState, strEndState))
                            {
                                BindStateTransitionsGrid(CommonDataAccessClass.dtStateTransition);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "There should be unique action code for transition with start state " + cmbStartState.Text), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                            return;
                        }
                    }
                    else
                    {
                        // After this message no return follows, so the steps below still run.
                        MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "No row selected"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    }
                }
                objCommonDataAccess.saveStateTransitions();

                // The row is looked up by its new key with quotes doubled. For example, object
                // SAMPLE with states A and B gives the filter ObjectType = 'SAMPLE' AND StartState
                // = 'A' AND EndState = 'B'.
                drSelectedTransRow = CommonDataAccessClass.dtStateTransition.Select("ObjectType = '" + CommanPropertyClass.ObjectName.Replace("'", "''") + "' AND StartState = '" + CommanPropertyClass.StartState.Replace("'", "''") + "' AND EndState = '" + CommanPropertyClass.EndState.Replace("'", "''") + "'");
                if (drSelectedTransRow != null && drSelectedTransRow.Length != 0)
                {
                    for (int i = 0; i < dgvStateTransitions.Rows.Count; i++)
                    {
                        // DataRow does not override Equals, so this is an identity check. It
                        // matches only when the grid is bound to rows of that same
                        // dtStateTransition table.
                        if ((dgvStateTransitions.Rows[i].DataBoundItem as DataRowView).Row.Equals(drSelectedTransRow[0]))
                        {
                            dgvStateTransitions.Rows[i].Selected = true;
                            break;
                        }
                    }
                }
                SetStateTransitionControls(TRANSITIONMODE.EDIT.ToString());
            }
            catch (Exception ex)
            {
                // Save errors are logged to the database and not shown, so the user sees no
                // message when one occurs.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(),
    Error.LOG_TYPE.ERR.ToString());
            }
        }

        private bool StartEndStatesAreSame(string startState, string endState)
        {
            // The comparison ignores case, so "Open" and "OPEN" count as the same state, the
            // message is shown and the method returns true.
            var areSame = string.Equals(startState, endState, StringComparison.OrdinalIgnoreCase);
            if (areSame)
            {
                MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "Start State and End State can not have the same values."),
                    MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            return areSame;
        }

        private void btnSaveState_Click(object sender, EventArgs e)
        {
            // The checks run in order: a selected row in edit mode, then a non-blank name, then a
            // state type. The first one that fails shows its message and stops the save.
            if (StateMode == STATEMASTERMODE.EDIT.ToString() && dgvStateMaster.SelectedRows.Count == 0)
            {
                MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "No row selected"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                return;
            }
            if (txtState.Text.Trim().Length == 0)
            {
                MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "State cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                txtState.Focus();
                return;
            }
            if (string.IsNullOrEmpty(cmbStateType.Text))
            {
                MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "Select State Type"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                cmbStateType.Focus();
                return;
            }

            // For SAMPLE, both status combos must have a value, PSStatus being checked before
            // SStatus.
            bool isSample = string.Equals(cmbObject.SelectedValue?.ToString() ?? string.Empty, "SAMPLE", StringComparison.OrdinalIgnoreCase);
            if (isSample)
            {
                if (string.IsNullOrEmpty(cmbPsstatus.Text))
                {
                    MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "PSStatus cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    cmbPsstatus.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(cmbSstatus.Text))
                {
                    MessageBox.Show(Localize.GetLocalText((int)Error.LANG.MESSAGE, "SStatus cannot be blank"), MSG_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    cmbSstatus.Focus();
                    return;
                }
            }

            // The grid is refilled only when SaveState reports success.
            if (SaveState())
            {
                FillStatesMasterGrid();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel returns the transition tab to edit mode and re-enables the controls that
            // btnAdd_Click disabled.
            TransitionMode = TRANSITIONMODE.EDIT.ToString();
            btnAdd.Enabled = true;
            dgvStateTransitions.Enabled = true;
            // The first row is reselected only when one exists; with an empty grid, Delete stays
            // disabled.
            if (dgvStateTransitions.RowCount > 0)
            {
                dgvStateTransitions.Rows[0].Selected = true;
                btnDeleteStateTransitions.Enabled = true;
            }
            // The details are shown again after the reselect, and Save is disabled until Add is
            // pressed again.
            DisplayStateTransitionsDetails();
            btnSave.Enabled = false;
        }

        private void btnCancelState_Click(object sender, EventArgs e)
        {
            // Cancel undoes btnAddState_Click in the same way, but leaves the save button's state
            // unchanged.
            StateMode = STATEMASTERMODE.EDIT.ToString();
            btnAddState.Enabled = true;
            dgvStateMaster.Enabled = true;
            if (dgvStateMaster.RowCount > 0)
            {
                dgvStateMaster.Rows[0].Selected = true;
                btnDeleteState.Enabled = true;
            }
            DisplayStateMasterDetails();
        }

        /// <summary>
        /// Each of the three close buttons closes the whole form, not just its own tab.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnPrivilegesClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnStateMasterClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The transitions tab is matched by its caption, and its combos and grid are refilled
            // on every visit, so states added on the state tab appear there.
            if (tabControl1.SelectedTab.Text == tpStateTransitions.Text)
            {
                FillControls();
                FillStateTransitionsGrid();
            }
            // The state tab is matched by reference, and its grid is refilled on every visit.
            if (tabControl1.SelectedTab == tpStateMaster)
            {
                FillStatesMasterGrid();
            }
        }
        #endregion
    }
}
