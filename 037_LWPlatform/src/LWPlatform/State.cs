/*
 * Wraps one business object's workflow state. From the object's type, table and unique key values,
 * it reads the current state through a workflow wrapper and lists the manual action codes
 * available from that state, with a per-user privilege flag on each. It also performs automatic or
 * manual transitions. Manual transitions first refresh the state and, for file-backed objects,
 * require the backing file to exist under a data folder chosen by object type. A batch class runs
 * one transition across many state objects and shares e-signature details through static fields,
 * so a signature captured once can be reused for the rest of the batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;
using Label = System.Windows.Forms.Label;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LWStateManagement;

namespace LWPlatform
{
    /// <summary>
    /// Read-only to callers outside the assembly; LWState's action-code queries fill the internal
    /// fields.
    /// </summary>
    public class LWActionCode
    {
        internal string Action_Code = "";
        internal string Action_Label = "";
        internal bool Is_Priv_Available;
        public string ActionCode { get { return Action_Code; } }
        public string ActionLabel { get { return Action_Label; } }
        public bool IsPrivAvailable { get { return Is_Priv_Available; } }
    }
    public class LWState
    {
        /// <summary>
        /// Enterprise Library database created from logon info in the constructor; used by the
        /// privilege, file-object and action-code queries.
        /// </summary>
        Database db;
        /// <summary>
        /// Starts as the literal "NULL" and keeps that value when the object has no unique keys,
        /// because the constructor only asks the wrapper for the state when Keys is non-empty.
        /// </summary>
        private string CurrentState = NullStringValue;
        private string PersistedState = NullStringValue;
        private string LWOBJECT_TYPE = "";
        private string LWOBJECT_TABLE = "";
        /// <summary>
        /// Space-joined unique key values built by SetLwObject, e.g. values 5 and 2 give "5 2";
        /// used as the object id on audit entries.
        /// </summary>
        private string LWOBJECTID = "";
        private string ESignComments = "";
        public LWObjects LWObject;
        /// <summary>
        /// Maps key column name to value, copied from the object; GetFileObject turns each entry
        /// into one WHERE condition.
        /// </summary>
        Hashtable UniqueKeyValuePair = new Hashtable();
        public LWRules LWRules = new LWRules();
        internal bool FinalResult = false;
        private string m_strApplicationType = "WIN";
        /// <summary>
        /// Replaced in the constructor with localized text, unless an earlier step there throws.
        /// </summary>
        private string MSG_TITLE = "PRILETOR - State Management";
        private LWAuditFactory oAuditFactory = new LWAuditFactory();

        private string ObjectType
        {
            get { return LWObject == null ? string.Empty : LWObject.getType.ToString(); }
        }

        private string ObjectTable
        {
            get { return LWObject == null ? string.Empty : LWObject.getType; }
        }

        public string pCurrentState
        {
            get { return CurrentState; }
            set { CurrentState = value; }
        }

        public string pPersistedState
        {
            get { return PersistedState; }
            // Every assignment writes an audit entry holding the old and new value before the
            // field changes; the entry uses LWObject.getType and LWOBJECTID, so SetLwObject must
            // already have run.
            set 
            {
                Hashtable htb = new Hashtable();
                htb.Add("pPersistedState", value);
                List<AuditProperty> strInfoCol = new List<AuditProperty>();
                AuditProperty eAudit = new AuditProperty();
                eAudit.PropertyName = "pPersistedState";
                eAudit.DataType = LWAuditFactory.PropertyDataTypeEnum.STRING;
                eAudit.OriginalValue = pPersistedState.ToString();
                eAudit.NewValue = value.ToString();

                // A non-blank ESignComments stamps the object id and type on the entry and sends
                // the comment prefixed with "ESign:".
                if (ESignComments.Trim().Length != 0)
                {
                    eAudit.ObjectId= LWOBJECTID;
                    eAudit.ObjectType = LWObject.getType;
                }
                strInfoCol.Add(eAudit);
                if (ESignComments.Trim().Length != 0)
                {
                    oAuditFactory.Add(strInfoCol, false, LWObject.getType, false, "ESign:" + ESignComments, LWOBJECTID, LogonInfo.UserInitials);
                }
                else
                {
                    oAuditFactory.Add(strInfoCol, false, LWObject.getType, false, LWOBJECTID, LogonInfo.UserInitials);
                }
                PersistedState = value; }
        }

        public string ApplicationType
        {
            get { return m_strApplicationType; }
            set { m_strApplicationType = value; }
        }

        /// <summary>
        /// Order matters: SetLwObject must fill Keys before the state is read, and the wrapper must
        /// exist before GetCurrentState is called. Any failure is shown in a message box and
        /// logged, leaving the object partly initialised instead of throwing to the caller.
        /// </summary>
        public LWState(LWObjects LWObject)
        {
            try
            {
                db = LogonInfo.CreateDatabase();
                ApplicationType = "WIN";
                MSG_TITLE = Localize.GetLocalText(0, "PRILETOR") + " - " + Localize.GetLocalText(0, "State Management");
                SetLwObject(LWObject);
                // ObjectTable here is filled with LWObject.getType.
                workflowWrapper = new CalroTecWrapper(new CalroTecArgs { ObjectTable = LWObject.getType });
                workflowWrapper.TransitionNotifier = new StateTransitionNotifier();

                // With no keys there is no row to ask about, so the state stays "NULL".
                if (Keys.Any())
                    CurrentState = GetCurrentState();
                // Assigning the field rather than pPersistedState keeps construction from writing
                // an audit entry.
                PersistedState = CurrentState;
                pCurrentState = CurrentState;
            }
            catch (Exception exp)
            {

                MessageBox.Show(exp.ToString());
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
            }
        }


        /// <summary>
        /// Returns true when no privilege is required (empty string), or when UResource has a PRIV
        /// row for this user number with exactly that value. Any query error is logged and counts
        /// as not privileged. GetActionCodes calls this once per row.
        /// </summary>
        internal bool CheckManualPrivilege(string CurrentUser, string strManualPrivs)
        {
            DataSet ds = new DataSet();
            string strQryUser = "";

            try
            {
                if (strManualPrivs == "")
                {
                    return true;
                }

                strQryUser = "Select * From UResource Where UNUMBER = " + db.BuildParameterName("UNUMBER") + " AND URTYPE = 'PRIV' AND URVALUE = " + db.BuildParameterName("URVALUE");
                using (DbCommand cmd = db.GetSqlStringCommand(strQryUser))
                {
                    db.AddInParameter(cmd, "UNUMBER", DbType.String, CurrentUser);
                    db.AddInParameter(cmd, "URVALUE", DbType.String, strManualPrivs);
                    using (ds = db.ExecuteDataSet(cmd))
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return false;
            }
        }
        /// <summary>
        /// Copies what the wrapper captured during the last signed transition into the static
        /// LWStates cache, so later objects in the same batch can reuse it. Does nothing when the
        /// wrapper reports no sign fields.
        /// </summary>
        private void SetSignCacheFromWorkflowWrapper()
        {
            if (workflowWrapper.SignFields == null || workflowWrapper.SignFields.Count == 0)
                return ;
            // Apply-to-all holds when the wrapper is not set to show the sign dialog every time.
            LWStates.isESignApplyToAll = !workflowWrapper.ShowSignDialogEveryTime;
            LWStates.ESignComments = workflowWrapper.SignFields.ContainsKey(SignReasonField) ? workflowWrapper.SignFields[SignReasonField].ToString() : string.Empty;
            int eSignUserId;
            // The user id is stored only when the field is present and parses as an integer; 0 is
            // replaced by the logged-on user, and otherwise the previously cached id stays in
            // place.
            if (workflowWrapper.SignFields.ContainsKey("eSignUserId") && workflowWrapper.SignFields["eSignUserId"] != null
                && int.TryParse(workflowWrapper.SignFields["eSignUserId"].ToString(), out eSignUserId))
                LWStates.ESignUserId = eSignUserId == 0 ? LogonInfo.UserID : eSignUserId;
        }
        /// <summary>
        /// Seeds a silent signature only when apply-to-all is on and a reason was cached; otherwise
        /// the wrapper is left to its own signing behaviour.
        /// </summary>
        private void SetWorkflowWrapperSignParametersFromCache()
        {
            if (!LWStates.isESignApplyToAll || string.IsNullOrEmpty(LWStates.ESignComments))
                return;
            workflowWrapper.SetSilentSign(LWStates.ESignComments, LWStates.ESignUserId);
        }
        /// <summary>
        /// Can be called again to retarget the instance: Keys and LWOBJECTID are rebuilt from
        /// scratch, but CurrentState is not refreshed here, so the new object's state needs a
        /// GetCurrentState call.
        /// </summary>
        public void SetLwObject(LWObjects LWObject)
        {
            this.LWObject = LWObject;

            LWOBJECT_TYPE = LWObject.getType.ToString();
            LWOBJECT_TABLE = LWObject.getTableName;
            UniqueKeyValuePair = LWObject.getUniqueKeyValuePair;

            Keys.Clear();
            LWOBJECTID = "";
            IDictionaryEnumerator Enumerator = UniqueKeyValuePair.GetEnumerator();
            while (Enumerator.MoveNext())
            {
                // Hashtable enumeration order is unspecified, so with several keys the value order
                // in the id follows the table, e.g. " 5 2" before trimming.
                LWOBJECTID = LWOBJECTID + " " + Enumerator.Value.ToString();
                Keys.Add(Enumerator.Key.ToString(), Enumerator.Value);
            }

            LWOBJECTID = LWOBJECTID.Trim();
        }

        /// <summary>
        /// Reads the state from the wrapper without updating CurrentState; the Perform methods
        /// store the result themselves.
        /// </summary>
        public string GetCurrentState()
        {
            return workflowWrapper.GetCurrentState(Keys);
        }

        #region Perform Methods
        /// <summary>
        /// Runs whichever automatic transition applies, then refreshes CurrentState. It skips the
        /// file check and the signature cache, and it has no try/catch, so wrapper exceptions reach
        /// the caller.
        /// </summary>
        public bool PerformAutomaticTransition(List<ExpandoObject> data = null)
        {
            bool Result = workflowWrapper.PerformAutomaticTransition(Keys);
            CurrentState = GetCurrentState();
            return Result;
        }

        /// <summary>
        /// Sequence shared with the action-code variant: the file check (which also refreshes
        /// CurrentState), seeding a cached signature, the transition, re-reading the state, then
        /// saving any new signature for the next object in a batch. Errors are logged and reported
        /// as false.
        /// </summary>
        public bool PerformManualTransitionByEndState(string strEndState, List<ExpandoObject> data = null)
        {
            try
            {
                if (!CheckFileObjectFileExists())
                {
                    return false;
                }
                SetWorkflowWrapperSignParametersFromCache();
                bool Result = workflowWrapper.PerformManualTransition(Keys, strEndState);
                CurrentState = GetCurrentState();
                SetSignCacheFromWorkflowWrapper();
                return Result;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return false;
            }

        }
        /// <summary>
        /// Before calling the wrapper, this also rejects, with a logged message, an action code
        /// that is undefined or not linked to this object type.
        /// </summary>
        public bool PerformManualTransitionByActionCode(string ActionCode, List<ExpandoObject> data = null)
        {
            try
            {
                if (!CheckFileObjectFileExists())
                    return false;
                CommonDataAccessClass CommonDataAccess = new CommonDataAccessClass();
                if (!CommonDataAccess.IsActionCodeExist(ActionCode))
                {
                    LWErrorHandler.LogErrorToDB("The passed action code " + ActionCode + " is not defined", Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.General.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().GetName().Version.ToString(), ToString(), "PerformManualTransition");
                    return false;
                }

                if (!CommonDataAccess.IsActionCodeAssociatedWithObject(ActionCode, LWOBJECT_TYPE))
                {
                    LWErrorHandler.LogErrorToDB("The passed action code " + ActionCode + " is not associated with passed object " + LWOBJECT_TYPE, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.General.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().GetName().Version.ToString(), ToString(), "PerformManualTransition");
                    return false;
                }
                SetWorkflowWrapperSignParametersFromCache();
                bool Result = workflowWrapper.PerformManualTransitionByActionCode(Keys, ActionCode);
                CurrentState = GetCurrentState();
                SetSignCacheFromWorkflowWrapper();
                return Result;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return false;
            }

        }

        /// <summary>
        /// Marks ApplicationType as WEB for the rest of this instance's life and passes only the
        /// cached reason as a silent signature, with no apply-to-all check. The signature cache is
        /// not updated afterwards.
        /// </summary>
        public bool PerformManualTransitionByActionCodeForWeb(string ActionCode)
        {
            ApplicationType = "WEB";

            try
            {
                if (!CheckFileObjectFileExists()) { return false; }

                workflowWrapper.SetSilentSign(LWStates.ESignComments);

                bool Result = workflowWrapper.PerformManualTransitionByActionCode(Keys, ActionCode);
                CurrentState = GetCurrentState();
                return Result;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return false;
            }

        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns true for objects that are not file objects. Otherwise it looks up the object's
        /// row and requires its file to exist under a folder picked from ObjectType, showing a
        /// message box and returning false when it is missing. With no matching row, Rows[0]
        /// throws, and the calling Perform method logs that and returns false.
        /// </summary>
        private bool CheckFileObjectFileExists()
        {
            DataTable dtObjectFile = new DataTable();
            string strObjectType = "";
            string strObjectFileSpec = "";
            string strFilePath = "";
            string strFileObjectType = "";
            bool IsFileExists = false;

            // Refreshing here gives the Perform methods an up-to-date CurrentState even when the
            // check fails.
            CurrentState = GetCurrentState();
            if (LWObject.getIsFileObject == true)
            {
                dtObjectFile = GetFileObject();
                strObjectType = dtObjectFile.Rows[0]["ObjectType"].ToString();
                strObjectFileSpec = dtObjectFile.Rows[0]["ObjectFileSpec"].ToString();
                strFileObjectType = dtObjectFile.Rows[0]["FileObjectType"].ToString();

                // Example: ObjectType "label" with spec "a.lbl" becomes "LABEL" and checks
                // DataPath\labels\a.lbl. An unlisted type, or CRYSTAL with an unlisted
                // FileObjectType, leaves the folder empty, so the check looks for "\a.lbl".
                switch (strObjectType.ToUpper().Trim())
                {
                    case "CRYSTAL":

                        // FileObjectType is compared exactly, without the trimming and
                        // upper-casing applied to ObjectType.
                        if (strFileObjectType == "REPORTTEMPLATE")
                        {
                            strFilePath = LogonInfo.DataPath + "\\CRYSTAL";
                        }
                        else if (strFileObjectType == "WEBEXPREPORTTEMPLATE")
                        {
                            strFilePath = LogonInfo.DataPath + "\\CRYSTAL\\WEBEXP_REP";
                        }
                        else if (strFileObjectType == "WEBSAMPLERECEIPTTEMPLATE")
                        {
                            strFilePath = LogonInfo.DataPath + "\\CRYSTAL\\WEBSAMPLE_RECEIPT";
                        }
                        break;
                    case "CRYSTAL_RECEIPTS":
                        strFilePath = LogonInfo.DataPath + "\\CRYSTAL\\LOGIN\\SAMPLE_RECEIPTS";
                        break;
                    case "CRYSTAL_ROUTESHEETS":
                        strFilePath = LogonInfo.DataPath + "\\CRYSTAL\\LOGIN\\SAMPLE_ROUTESHEETS";
                        break;
                    case "CRYSTAL_WORKSHEETS":
                        strFilePath = LogonInfo.DataPath + "\\CRYSTAL\\LOGIN\\SAMPLE_WORKSHEETS";
                        break;
                    case "WORD":
                        strFilePath = LogonInfo.DataPath + "\\mswrport";
                        break;
                    case "ACCESS":
                        strFilePath = LogonInfo.DataPath + "\\AccRep\\AccCef";
                        break;
                    case "EXPORT":
                        strFilePath = LogonInfo.DataPath + "\\export";
                        break;
                    case "INTERFACE":
                        strFilePath = LogonInfo.DataPath + "\\NGIIInterface";
                        break;
                    case "LABEL":
                        strFilePath = LogonInfo.DataPath + "\\labels";
                        break;
                    case "CHEM_INVENTORY_LABEL":
                        strFilePath = LogonInfo.DataPath + "\\labels\\CHEM_INVENTORY";
                        break;
                }

                DateTime dtModDate = DateTime.Parse(dtObjectFile.Rows[0]["ModDate"].ToString());

                // NGIICONFIG and QAQC objects pass without any file check; every other type needs
                // DoesExist to find the file.
                if ((strObjectType.ToUpper().Trim() == "NGIICONFIG") || (strObjectType.ToUpper().Trim() == "QAQC") || (DoesExist(strObjectFileSpec, strFilePath) == true))
                {
                    IsFileExists = true;
                }
                else
                {
                    MessageBox.Show("Selected file does not exist!", MSG_TITLE);
                    IsFileExists = false;
                    return IsFileExists;
                }
            }
            return true;
        }

        private DataTable GetFileObject()
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            string strQryUser = "";

            try
            {
                strQryUser = "Select * from " + LWOBJECT_TABLE + " Where 1=1 ";
                IDictionaryEnumerator Enumerator = UniqueKeyValuePair.GetEnumerator();
                List<string> keyValues = new List<string>();

                while (Enumerator.MoveNext())
                {
                    // The count is read before the value is added, so each parameter name matches
                    // the value's list index used in the loop below.
                    strQryUser = strQryUser + " AND " + Enumerator.Key.ToString() + " = " + db.BuildParameterName("KEY" + keyValues.Count);
                    keyValues.Add(Enumerator.Value.ToString());
                }

                using (DbCommand cmd = db.GetSqlStringCommand(strQryUser))
                {
                    for (int i = 0; i < keyValues.Count; i++)
                    {
                        db.AddInParameter(cmd, "KEY" + i, DbType.String, keyValues[i]);
                    }
                    using (ds = db.ExecuteDataSet(cmd))
                    {
                        dt = ds.Tables[0];
                    }
                }
                return dt;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return dt;
            }
        }

        /// <summary>
        /// Lists manual transitions (TRANSMODE 'M') leaving CurrentState for this object type,
        /// ordered by action type descending, then by order and code. Each result is flagged with
        /// whether the logged-on user holds its manual privilege. Relies on CurrentState being
        /// current; on error, the codes gathered so far are returned.
        /// </summary>
        public List<LWActionCode> GetActionCodes()
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            LWActionCode ActionCode;
            List<LWActionCode> ActionCodes = new List<LWActionCode>();

            try
            {

                string strManualPrivs = "";
                string strCurrentUser = "";
                string strQry = "";

                strCurrentUser = LogonInfo.UserID.ToString();

                strQry = "SELECT S.ACTIONCODE, A.ACTIONLABEL, MANUALPRIVS FROM STATETRANSITIONS S, ACTIONCODES A "
                            + " WHERE S.OBJECTTYPE = A.OBJECTTYPE "
                            + " AND S.ACTIONCODE = A.ACTIONCODE "
                            + " AND TRANSMODE = 'M' "
                            + " AND S.OBJECTTYPE = " + db.BuildParameterName("OBJECTTYPE") + " "
                            + " AND STARTSTATE= " + db.BuildParameterName("STARTSTATE") + " "
                            + " ORDER BY A.ACTIONTYPE DESC, A.ACTIONCODEORDER, A.ACTIONCODE";

                using (DbCommand cmd = db.GetSqlStringCommand(strQry))
                {
                    db.AddInParameter(cmd, "OBJECTTYPE", DbType.String, LWOBJECT_TYPE);
                    db.AddInParameter(cmd, "STARTSTATE", DbType.String, CurrentState);
                    using (ds = db.ExecuteDataSet(cmd))
                    {
                        dt = ds.Tables[0];
                    }
                }


                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["ActionCode"].ToString() != "")
                    {
                        ActionCode = new LWActionCode();
                        ActionCode.Action_Code = dt.Rows[i]["ActionCode"].ToString();
                        ActionCode.Action_Label = dt.Rows[i]["ActionLabel"].ToString();
                        strManualPrivs = dt.Rows[i]["ManualPrivs"].ToString();
                        // One privilege query per row; an empty ManualPrivs marks the action
                        // available to everyone.
                        ActionCode.Is_Priv_Available = CheckManualPrivilege(strCurrentUser, strManualPrivs);
                        ActionCodes.Add(ActionCode);
                    }
                }
                return ActionCodes;

            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return ActionCodes;
            }
        }

        /// <summary>
        /// Returns every action code defined for this object type, regardless of current state or
        /// privilege, so IsPrivAvailable is left false on each result.
        /// </summary>
        public List<LWActionCode> GetAllActionCodes()
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            LWActionCode ActionCode;
            List<LWActionCode> ActionCodes = new List<LWActionCode>();
            string strQry = "";

            try
            {
                strQry = "SELECT ACTIONCODE, ACTIONLABEL FROM ACTIONCODES WHERE OBJECTTYPE = " + db.BuildParameterName("OBJECTTYPE") + " ORDER BY ACTIONTYPE DESC, ACTIONCODEORDER, ACTIONCODE";

                using (DbCommand cmd = db.GetSqlStringCommand(strQry))
                {
                    db.AddInParameter(cmd, "OBJECTTYPE", DbType.String, LWOBJECT_TYPE);
                    using (ds = db.ExecuteDataSet(cmd))
                    {
                        dt = ds.Tables[0];
                    }
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["ActionCode"].ToString() != "")
                    {
                        ActionCode = new LWActionCode();
                        ActionCode.Action_Code = dt.Rows[i]["ActionCode"].ToString();
                        ActionCode.Action_Label = dt.Rows[i]["ActionLabel"].ToString();
                        ActionCodes.Add(ActionCode);
                    }
                }
                return ActionCodes;

            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return ActionCodes;
            }
        }
        private const string OracleDbType = "ORACLE";
        /// <summary>
        /// Sentinel kept in CurrentState until a real state is read.
        /// </summary>
        private const string NullStringValue = "NULL";
        private const string EsignRequirementTemplate = "State transition of {0} '{1}' from {2} state to {3} state.";
        private const string EsignDefaultAuthentication = "DEFAULT WITH AUTHENTICATION";
        private const string EsignAuthentication = "AUTHENTICATION";
        /// <summary>
        /// Key in the wrapper's sign fields that holds the signing reason.
        /// </summary>
        private const string SignReasonField = "SIGNREASON";
        private readonly bool IsOracle;
        private readonly int UserId;
        private readonly int hSec;
        private readonly int CheckSumVersion;
        private readonly string ConnectionString = string.Empty;
        private readonly int TimeZoneInMinutes;
        /// <summary>
        /// Key column to value map passed to every wrapper call; the reference is readonly, but
        /// SetLwObject clears and refills its contents.
        /// </summary>
        private readonly Dictionary<string, object> Keys = new Dictionary<string, object>();
        private CalroTecWrapper workflowWrapper;
        /// <summary>
        /// Joins path and file name with a backslash, e.g. DataPath\labels and "a.lbl" give
        /// DataPath\labels\a.lbl; any exception counts as not found.
        /// </summary>
        public bool DoesExist(string strFileName, string strPath)
        {
            try
            {
                if (System.IO.File.Exists(strPath + ("\\" + strFileName)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
    /// <summary>
    /// Collection of state objects that runs one transition across all of them. Its static e-sign
    /// fields are shared by every LWState in the process: LWState reads them before a manual
    /// transition and writes them after, so a signature given once can be reused for the rest of a
    /// batch.
    /// </summary>
    public class LWStates
    {
        private List<LWState> theLWStates = null;
        internal static bool isESignApplyToAll = false;
        internal static int ESignUserId;
        internal static string ESignComments = string.Empty;
        

        public LWStates()
        {
            theLWStates = new List<LWState>();
        }

        public LWState GetItem(int index)
        {
            return theLWStates[index];
        }

        public int Count()
        {
            return theLWStates.Count;
        }

        public void Add(LWState theLWState)
        {
            theLWStates.Add(theLWState);
        }

        public bool Remove(LWState theLWState)
        {
            return theLWStates.Remove(theLWState);
        }

        public void RemoveAt(int index)
        {
            theLWStates.RemoveAt(index);
        }

        /// <summary>
        /// Transitions each item in insertion order, passing its entry from details when present,
        /// and returns true if at least one succeeded; later items still run after a failure.
        /// Resetting apply-to-all at the end stops the cached signature from being applied to the
        /// next batch.
        /// </summary>
        public bool PerformManualTransitionByActionCode(string actionCode, Dictionary<LWState, List<ExpandoObject>> details = null)
        {
            bool Result = false;
            
            try
            {

                foreach (LWState theLWState in theLWStates)
                {
                    List<ExpandoObject> data = null;
                    if (details != null && details.ContainsKey(theLWState))
                    {
                        data = details[theLWState];
                    }

                    bool bResult = theLWState.PerformManualTransitionByActionCode(actionCode, data);
                    // Logical OR: once Result is true it stays true, otherwise it takes this
                    // item's result.
                    Result = Result == false ? bResult : true;
                }
                isESignApplyToAll = false;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return Result;
            }
            return Result;
        }

        /// <summary>
        /// Same batch pattern as the action-code variant, targeting an end state instead.
        /// </summary>
        public bool PerformManualTransitionByEndState(string strEndState, Dictionary<LWState, List<ExpandoObject>> details = null)
        {
            bool Result = false;

            try
            {

                foreach (LWState theLWState in theLWStates)
                {
                    List<ExpandoObject> data = null;
                    if (details != null && details.ContainsKey(theLWState))
                    {
                        data = details[theLWState];
                    }

                    bool bResult = theLWState.PerformManualTransitionByEndState(strEndState, data);
                    Result = Result == false ? bResult : true;
                }
                isESignApplyToAll = false;
            }
            catch (Exception exp)
            {
                LWErrorHandler.LogErrorToDB(exp, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Page.ToString());
                return Result;
            }
            return Result;
        }

        /// <summary>
        /// A public GetEnumerator lets callers use foreach over the collection even though it
        /// implements no enumerable interface.
        /// </summary>
        public IEnumerator<LWState> GetEnumerator()
        {
         
                return theLWStates.GetEnumerator();
        }
    }
    /// <summary>
    /// Connection and user settings handed to the workflow wrapper; ObjectTable is the only value
    /// settable from outside.
    /// </summary>
    public class CalroTecArgs
    {
        public const string OracleDbType = "ORACLE";
        public string ObjectTable { get; set; }

        public bool IsOracle { get; private set; }

        public string ConnectionString { get; private set; }

        public int UserId { get; private set; }

        public int HSec { get; private set; }

        public int CheckSumVersion { get; private set; }

        public int TimeZoneInMinutes { get; private set; }

        /// <summary>
        /// Takes every value from the logged-on session in LogonInfo.
        /// </summary>
        public CalroTecArgs()
        {
            ConnectionString = LogonInfo.ConnectionString;
            // The comparison goes through ToUpper, so "oracle" also sets IsOracle.
            IsOracle = LogonInfo.DatabaseType.ToUpper() == OracleDbType;
            UserId = LogonInfo.UserID;
            HSec = LogonInfo.HSec;
            CheckSumVersion = LogonInfo.CurrentChecksumVersionNumber;

        }

        public CalroTecArgs(string connectionString, string databaseType, int userId, int hSec, int checkSumVersion)
        {
            ConnectionString = connectionString;
            IsOracle = databaseType.ToUpper() == OracleDbType;
            UserId = userId;
            HSec = hSec;
            CheckSumVersion = checkSumVersion;
        }
    }

    /// <summary>
    /// Args preset for the SAMPLE table; ObjectTable is set after the base constructor runs, so
    /// every instance starts with that value.
    /// </summary>
    public class SampleWorkflowArgs : CalroTecArgs
    {
        public SampleWorkflowArgs()
            : base()
        {
            SetCommonProperties();
        }

        public SampleWorkflowArgs(string connectionString, string databaseType, int userId, int hSec, int checkSumVersion)
            : base(connectionString, databaseType, userId, hSec, checkSumVersion)
        {
            SetCommonProperties();
        }

        private void SetCommonProperties()
        {
            ObjectTable = "SAMPLE";
        }

    }

    #region Restored old classes for visualizing the state flow
    /// <summary>
    /// Typed list of state diagram entries; GetItem casts back from the untyped inner list.
    /// </summary>
    internal class StateCollection : System.Collections.CollectionBase
    {
        internal void Add(StateCollectionItems Coll)
        {
            List.Add(Coll);
        }

        internal StateCollectionItems GetItem(int index)
        {
            return (StateCollectionItems)List[index];
        }
    }

    /// <summary>
    /// One drawn transition: start and end state names with their points, plus the transition's own
    /// point and label.
    /// </summary>
    internal class StateCollectionItems
    {
        private string Startstate;
        internal string StartState
        {
            get { return Startstate; }
            set { Startstate = value; }
        }

        private System.Drawing.Point Statepoint;
        internal System.Drawing.Point StatePoint
        {
            get { return Statepoint; }
            set { Statepoint = value; }
        }

        private System.Drawing.Point Transitionpoint;
        internal System.Drawing.Point TranisitonPoint
        {
            get { return Transitionpoint; }
            set { Transitionpoint = value; }
        }

        private string objName;
        internal string ObjectName
        {
            get { return objName; }
            set { objName = value; }
        }

        private string endState;
        internal string EndState
        {
            get { return endState; }
            set { endState = value; }
        }

        private System.Drawing.Point Endpoint;
        internal System.Drawing.Point EndPoint
        {
            get { return Endpoint; }
            set { Endpoint = value; }
        }

        private string transition;
        internal string Transition
        {
            get { return transition; }
            set { transition = value; }
        }
    }
    #endregion
}
