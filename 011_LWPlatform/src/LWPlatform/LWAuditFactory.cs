using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using AlveRo;

namespace LWPlatform
{
    public class LWAuditFactory
    {
        /// <summary>
        /// Upper-cased property type from the last CheckNull call; the AddToTable overloads write
        /// it into the "Property Type" column, so a type passed as "int" is recorded as "INT".
        /// </summary>
        private string sPropertyDataType;
        /// <summary>
        /// Object type for the current call, set by the Add overloads that take one and overwritten
        /// row by row in PerformAuditTrail; it is passed to the per-property and prompt-once
        /// dialogs and to LWAudit.
        /// </summary>
        private string sObjectType;
        /// <summary>
        /// Object id for the current call, set the same way as sObjectType; the per-property dialog
        /// and LWAudit receive it.
        /// </summary>
        private string sObjectID;
        /// <summary>
        /// Enterprise Library database handle, created again from LogonInfo.CreateDatabase by each
        /// method that queries through it.
        /// </summary>
        private Database db;
        /// <summary>
        /// Text of the last LWObjects configuration query built by a CheckConfig overload.
        /// </summary>
        private string strSQL = "";
        /// <summary>
        /// Configuration rows from LWObjects with Is_Audit_Trail_Required, Object_Name and
        /// Is_Audit_From_Null_Transaction; the CheckConfig overloads replace it, and the list
        /// overload searches it once per property.
        /// </summary>
        private DataSet dsAudit = new DataSet();

        /// <summary>
        /// These flags are instance state shared by every Add overload and are mostly not reset at
        /// the start of a call. bDialogResult in particular carries over to the next call on the
        /// same instance. IsMultipleNull is reset at the start of each call that can show the
        /// prompt-once dialog.
        /// </summary>
        private bool IsNull;
        /// <summary>
        /// True when the LWObjects row for the current object type has Is_Audit_Trail_Required
        /// equal to 1; together with bPrompted it decides whether a single property gets its own
        /// dialog.
        /// </summary>
        private bool IsAuditTrailRequired;
        /// <summary>
        /// True when Is_Audit_From_Null_Transaction is 1 for the current object type; it lets a
        /// change whose original value is a null marker become a row, and lets the prompt-once
        /// dialog still appear after such a change.
        /// </summary>
        private bool IsAuditFromNullTransition;
        /// <summary>
        /// Set by the AddToTable overloads when any original value in the current call is a null
        /// marker; the prompt-once dialog is then skipped unless IsAuditFromNullTransition is true.
        /// </summary>
        private bool IsMultipleNull;
        /// <summary>
        /// Outcome of the last dialog or silent decision; the Add overloads and PerformAuditTrail
        /// pass Property on only while it is true.
        /// </summary>
        private bool bDialogResult;
        /// <summary>
        /// Reason from the last dialog or silent default; in a prompt-once call every row receives
        /// this same value.
        /// </summary>
        private string sReason = "";
        /// <summary>
        /// Last marker chosen by SetNullvalueTodefault, which assigns it inside its switch and
        /// returns it afterwards.
        /// </summary>
        private string sPropertyValue = "";
        /// <summary>
        /// Rows waiting to be audited in the current call. Each write call starts by clearing and
        /// rebuilding it, so a table handed out earlier by the DataTable-returning Add overload is
        /// emptied by the next call on the same instance.
        /// </summary>
        private DataTable Property = new DataTable("Property");
        /// <summary>
        /// Display copy of AUDITTRAIL rows, rebuilt by SetMaxtoNull and returned by both
        /// getAuditInfo overloads and serialised by getAuditData; callers get this same instance
        /// each time, so a later read replaces the rows an earlier caller holds.
        /// </summary>
        private DataTable DatatableAuditViewer = new DataTable("DatatableAuditViewer");
        /// <summary>
        /// Row store for AddToDataTable, with the schema laid out by
        /// CreatePropertyTableAuditDialog.
        /// </summary>
        private DataTable PropertyAuditdialogchkconfig = new DataTable("PropertyAuditdialogchkconfig");
        private CultureInfo Currentcultureinfo = new CultureInfo("en-US");


        // Added for CCN000010043 - Added Field to show or hide the Cancel Button
        bool bAuditTrailCancelButtonVisible = true;
        /// <summary>
        /// Backing field for AuditTrailSuccess.
        /// </summary>
        private bool bAuditTrailSuccess;

        /// <summary>
        /// True once a call has built the audit table and constructed LWAudit, false after a
        /// cancelled dialog. The Add overloads don't clear it at their start, so a call that
        /// neither cancels nor reaches LWAudit, or that throws, leaves the previous call's value;
        /// PerformAuditTrail sets it false first.
        /// </summary>
        public bool AuditTrailSuccess
        {
            get { return bAuditTrailSuccess; }
            set { bAuditTrailSuccess = value; }
        }
        /// <summary>
        /// Copied onto every frmAuditDialog before ShowDialog, both per-property and prompt-once;
        /// it starts as true.
        /// </summary>
        public bool AuditTrailCancelButtonVisible
        {
            get
            {
                return this.bAuditTrailCancelButtonVisible;
            }
            set
            {
                this.bAuditTrailCancelButtonVisible = value;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien. A null input returns null, and C# string concatenation turns
        /// that into nothing, giving an empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region "Normal changes and API changes"

        /// <summary>
        /// Audits a list of AuditProperty changes for one object type and id without reading
        /// LWObjects: each pair goes through the 8-argument AddToTable, an optional prompt-once
        /// dialog then sets one reason for all rows, and LWAudit receives the table together with
        /// sObjectType and sObjectID. Because CheckConfig is not called here, IsAuditTrailRequired
        /// and IsAuditFromNullTransition keep whatever an earlier call on this instance set, which
        /// is false on a new instance.
        /// </summary>
        public void Add(List<AuditProperty> propertyList, bool bPrompted, string ObjectType, bool bPromptOnce, string ObjectID, string UserIntial)
        {
            try
            {
                this.sObjectType = ObjectType;
                this.sObjectID = ObjectID;
                this.CreatePropertyTable();
                this.IsMultipleNull = false;

                foreach (AuditProperty propertyInfoItem in propertyList)
                {
                    // An empty value is replaced by its type's marker before comparing, so for a
                    // STRING property "" to "abc" becomes "NULL" to "abc" and CheckNull then flags
                    // the original as null; when both sides are empty they become equal markers
                    // and add no row. The AuditProperty objects are changed in place, and a null
                    // value throws here and ends the call in the catch below.
                    if (propertyInfoItem.OriginalValue.CompareTo("") == 0)
                    {
                        propertyInfoItem.OriginalValue = this.SetNullvalueTodefault(propertyInfoItem.DataType.ToString());
                    }
                    if (propertyInfoItem.NewValue.CompareTo("") == 0)
                    {
                        propertyInfoItem.NewValue = this.SetNullvalueTodefault(propertyInfoItem.DataType.ToString());
                    }
                    // The ObjectType and ObjectId columns stay empty on this path; LWAudit
                    // receives the type and id as arguments instead.
                    AddToTable(propertyInfoItem.PropertyName.ToString(), propertyInfoItem.DataType.ToString(), propertyInfoItem.OriginalValue,
                        propertyInfoItem.NewValue, bPrompted, bPromptOnce, "", UserIntial);

                }

                // Prompt-once dialog: shown only when bPromptOnce and bPrompted are both set, at
                // least one row exists, and either no original value was a null marker or null
                // transitions are audited. The single & is a logical AND on bool operands that
                // just doesn't short-circuit, so the result matches &&.
                if (((bPromptOnce) && ((IsMultipleNull == false) || (IsAuditFromNullTransition == true))) & (bPrompted) && (Property.Rows.Count != 0))
                {
                    frmAuditDialog frmAuditdialog = new frmAuditDialog(this.sObjectType, Property, UserIntial);
                    frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                    // OK stamps the one reason and the Attended audit type on every row; any other
                    // result leaves the table unwritten, sets AuditTrailSuccess false and returns.
                    if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                    {
                        sReason = frmAuditdialog.Reason;

                        for (int i = 1; i <= Property.Rows.Count; i++)
                        {
                            Property.Rows[i - 1]["Reason"] = sReason;
                            Property.Rows[i - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        bDialogResult = true;
                    }
                    else
                    {
                        bDialogResult = false;
                        AuditTrailSuccess = false;
                        return;
                    }
                }

                // Without the prompt-once dialog, bDialogResult comes from the last AddToTable
                // call that reached a decision, so a cancelled dialog for the final changed
                // property keeps the earlier accepted rows from being passed on as well.
                if (bDialogResult)
                {
                    // The LWAudit instance is not kept; constructing it with the finished table is
                    // the step this call depends on, and AuditTrailSuccess becomes true only once
                    // that constructor returns without throwing.
                    LWAudit ObjLW = new LWAudit(Property, this.sObjectType, UserIntial, this.sObjectID);
                    AuditTrailSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and AuditTrailSuccess keeps whatever
                // value it had.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Maps an upper-case type name to the text stored in place of an empty value: the text
        /// NULL for the character types and each numeric or date type's MaxValue otherwise, so INT
        /// gives "2147483647" and INT16 gives "32767". The match is case-sensitive, unlike
        /// CheckNull, which upper-cases first. INTEGER maps to Int16.MaxValue, the same bound
        /// CheckNull tests for INTEGER, and the result feeds both the list-based Add paths and the
        /// blanking in SetMaxtoNull and SetMaxToNull.
        /// </summary>
        private string SetNullvalueTodefault(string auditPropertyDataType)
        {
            try
            {
                switch (auditPropertyDataType)
                {
                    case "STRING":
                        // STRING, CHAR and BYTE share the literal NULL marker, which CheckNull
                        // recognises in any letter case.
                        sPropertyValue = "NULL";
                        break;
                    case "CHAR":
                        sPropertyValue = "NULL";
                        break;
                    case "FLOAT":
                        // FLOAT and SINGLE both use Single.MaxValue; ToString without a provider
                        // formats it with the current culture, so the decimal separator in the
                        // marker follows that culture.
                        sPropertyValue = Single.MaxValue.ToString();
                        break;
                    case "DECIMAL":
                        sPropertyValue = Decimal.MaxValue.ToString();
                        break;
                    case "INT":
                        sPropertyValue = Int32.MaxValue.ToString();
                        break;
                    case "INT16":
                        sPropertyValue = Int16.MaxValue.ToString();
                        break;
                    case "INT32":
                        sPropertyValue = Int32.MaxValue.ToString();
                        break;
                    case "INT64":
                        sPropertyValue = Int64.MaxValue.ToString();
                        break;
                    case "DATETIME":
                        // DATETIME and DATE markers are DateTime.MaxValue as current-culture text;
                        // CheckNull compares dates the same way, as text, so both sides agree on
                        // one machine.
                        sPropertyValue = DateTime.MaxValue.ToString();
                        break;
                    case "INTEGER":
                        sPropertyValue = Int16.MaxValue.ToString();
                        break;
                    case "BYTE":
                        sPropertyValue = "NULL";
                        break;
                    case "DATE":
                        sPropertyValue = DateTime.MaxValue.ToString();
                        break;
                    case "DOUBLE":
                        sPropertyValue = Int64.MaxValue.ToString();
                        break;
                    case "LONG":
                        sPropertyValue = Int64.MaxValue.ToString();
                        break;
                    case "SINGLE":
                        sPropertyValue = Single.MaxValue.ToString();
                        break;
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }

            // The returned value is also the one left in sPropertyValue, so SetMaxtoNull and
            // SetMaxToNull overwrite that field for every row they read.
            return sPropertyValue;

        }

        /// <summary>
        /// Audits a list whose items carry their own ObjectType and ObjectId: CheckConfig reads the
        /// LWObjects flags per object type and adds a row per changed, configured property through
        /// the 10-argument AddToTable, which fills the ObjectType and ObjectId columns. LWAudit
        /// then gets only the table and the user, with no separate type or id.
        /// </summary>
        public void Add(List<AuditProperty> propertyList, bool bPrompted, bool bPromptOnce, string UserIntial)
        {
            try
            {

                this.CreatePropertyTable();
                this.IsMultipleNull = false;
                this.CheckConfig(propertyList, bPrompted, bPromptOnce, UserIntial);
                // The flags in this test are those CheckConfig left behind from the last property
                // it examined, not a combination over all properties.
                if (((bPromptOnce) && ((IsMultipleNull == false) || (IsAuditFromNullTransition == true))) & (bPrompted) && (Property.Rows.Count != 0))
                {
                    frmAuditDialog frmAuditdialog = new frmAuditDialog(Property, UserIntial);
                    frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                    if (IsMultipleNull == false | IsAuditFromNullTransition != false)
                    {
                        // OK puts one reason and the Attended type on all rows; cancel returns
                        // with AuditTrailSuccess false and nothing passed on.
                        if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                        {
                            sReason = frmAuditdialog.Reason;
                            for (int i = 1; i <= Property.Rows.Count; i++)
                            {
                                Property.Rows[i - 1]["Reason"] = sReason;
                                Property.Rows[i - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                            }
                            bDialogResult = true;
                        }
                        else
                        {
                            bDialogResult = false;
                            AuditTrailSuccess = false;
                            return;
                        }
                    }
                }
                // Reached with bDialogResult from the prompt-once dialog, or otherwise from the
                // last 10-argument AddToTable decision in this call or an earlier one.
                if (bDialogResult)
                {
                    LWAudit objLwAudit = new LWAudit(Property, UserIntial);
                    AuditTrailSuccess = true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Like the first list overload but with configuration read through CheckConfig and a
        /// caller-supplied default reason. When the prompt-once dialog is not shown, a non-blank
        /// strDefaultReason overrides the reason of row 0 only and marks it Silent; other rows keep
        /// the reason AddToTable gave them.
        /// </summary>
        public void Add(List<AuditProperty> propertyList, bool bPrompted, string ObjectType, bool bPromptOnce, string strDefaultReason, string ObjectID, string UserIntial)
        {
            try
            {
                // Stays empty unless strDefaultReason starts with the ESign tag.
                string ESignature = string.Empty;
                this.sObjectType = ObjectType;
                this.sObjectID = ObjectID;
                this.CreatePropertyTable();
                this.IsMultipleNull = false;
                this.CheckConfig(propertyList, bPrompted, bPromptOnce, UserIntial);

                if (((bPromptOnce) && ((IsMultipleNull == false) || (IsAuditFromNullTransition == true))) & (bPrompted) && (Property.Rows.Count != 0))
                {
                    frmAuditDialog frmAuditdialog = new frmAuditDialog(this.sObjectType, Property, UserIntial);
                    frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;
                    // Cancel leaves the table unwritten, sets AuditTrailSuccess false and returns;
                    // OK stamps the reason and Attended type on every row.
                    if (!(frmAuditdialog.ShowDialog() == DialogResult.OK))
                    {
                        bDialogResult = false;
                        AuditTrailSuccess = false;
                        return;
                    }
                    else
                    {
                        sReason = frmAuditdialog.Reason;

                        for (Int32 i = 1; i <= Property.Rows.Count; i++)
                        {
                            Property.Rows[i - 1]["Reason"] = sReason;
                            Property.Rows[i - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        bDialogResult = true;
                    }
                }
                else
                {
                    // This branch runs whenever the prompt-once test fails, including calls that
                    // already used per-property dialogs, so row 0's dialog reason is replaced when
                    // strDefaultReason is not blank. A blank default reason leaves the rows as
                    // AddToTable made them and bDialogResult as it was.
                    if (Property.Rows[0] != null && strDefaultReason.Trim().Length != 0)
                    {
                        // A reason of the form ESign:text is split on colons; for "ESign:Approved"
                        // the tag "ESign" goes into Additional Info and "Approved" becomes the
                        // reason. A reason whose first part is not exactly ESign is used whole.
                        string[] strAdditionalInfo = strDefaultReason.Split(':');
                        if (strAdditionalInfo != null && strAdditionalInfo.Length != 0)
                        {
                            if (strAdditionalInfo[0] == "ESign")
                            {
                                ESignature = strAdditionalInfo[0];
                                strDefaultReason = strAdditionalInfo[1];
                                Property.Rows[0]["Additional Info"] = ESignature;
                            }
                        }

                        // Silent marks this row as audited without a dialog, and bDialogResult is
                        // forced true so the table is passed to LWAudit below.
                        Property.Rows[0]["Reason"] = strDefaultReason;
                        Property.Rows[0]["Audit Type"] = Localize.GetLocalText(0, "Silent");
                        bDialogResult = true;
                    }
                }

                if (bDialogResult)
                {
                    LWAudit ObjLW = new LWAudit(Property, this.sObjectType, UserIntial, this.sObjectID);
                    AuditTrailSuccess = true;
                }
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Audits one property change against configuration read through an OleDb connection
        /// string: the table, the LWObjects lookup and LWAudit all receive ConnectionString, and
        /// the 9-argument AddToTable adds at most one row. The parameter sReason hides the field of
        /// the same name, so the prompt-once reason assigned below updates the parameter; the field
        /// is still set inside AddToTable.
        /// </summary>
        public void Add(string PropertyName, string OriginalValue, string NewValue, string PropertyType, bool bPrompted, string ObjectType, bool bPromptOnce, string ObjectID, string sReason, string UserIntial, string ConnectionString, bool ISDummyCheck)
        {
            try
            {
                this.sObjectType = ObjectType;
                this.sObjectID = ObjectID;
                // This overload puts ObjectID and ObjectType first in the column order; on this
                // path the 9-argument AddToTable leaves them empty and LWAudit gets the id and
                // type as arguments.
                this.CreatePropertyTable(ConnectionString);
                this.IsMultipleNull = false;
                // Sets IsAuditTrailRequired and IsAuditFromNullTransition for this object type
                // before AddToTable reads them; a null ConnectionString skips the lookup and keeps
                // the flags from earlier calls.
                this.CheckConfig(this.sObjectType, ConnectionString);
                AddToTable(PropertyName, PropertyType, OriginalValue, NewValue, bPrompted, bPromptOnce, sReason, UserIntial, ConnectionString);

                // With a single property at most one dialog appears: the per-property one inside
                // AddToTable when bPromptOnce is false, this one when it is true.
                if (((bPromptOnce) && ((IsMultipleNull == false) || (IsAuditFromNullTransition == true))) & (bPrompted) && (Property.Rows.Count != 0))
                {
                    frmAuditDialog frmAuditdialog = new frmAuditDialog(this.sObjectType, Property, UserIntial);
                    frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;
                    if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                    {
                        sReason = frmAuditdialog.Reason;
                        for (Int32 i = 1; i <= Property.Rows.Count; i++)
                        {
                            Property.Rows[i - 1]["Reason"] = sReason;
                            Property.Rows[i - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        bDialogResult = true;
                    }
                    else
                    {
                        bDialogResult = false;
                        AuditTrailSuccess = false;
                        return;
                    }
                }
                if (bDialogResult)
                {
                    LWAudit ObjLW = new LWAudit(Property, this.sObjectType, UserIntial, this.sObjectID, ConnectionString);
                    AuditTrailSuccess = true;
                }
            }

            catch (Exception ex)
            {
                // This catch logs the message with the connection string and fixed file and method
                // names rather than passing the exception object.
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName,
                    "LwAuditFactory.cs", "Add", ConnectionString);
            }
        }


        /// <summary>This is used to add the audit data to audit trail DB table. 
        /// As a part of performance enhancement to call audit trail server for each record, we are sending the arrays which contains audit information for all records,
        /// and we will check for audit trail configuration, change pair, and store the data into the audit trail db table.</summary>
        /// <param name="Arr">Audit data to be stored.</param>
        /// <param name="bPrompted">Boolean value to decide whether to get the confirmation from user</param>
        /// <param name="ObjectType">Specify obejct type for audit, if different than the grid data</param>
        /// <param name="bPromptOnce">Boolean value to decide whether the confirmation should be once or each time</param>
        /// <param name="ObjectID">Specify object id for audit, if different than the grid data</param>
        /// <param name="sReason">Provide audit reason if requried</param>
        /// <param name="UserIntial">User ID for logging information</param>
        /// <returns>Boolean result</returns>
        public bool PerformAuditTrail(string[,] Arr, bool bPrompted, string ObjectType, bool bPromptOnce, string ObjectID, string sReason, string UserIntial, string ConnectionString, bool ISDummyCheck)
        {
            // Reset first so every failure path, including an exception caught below, returns
            // false.
            AuditTrailSuccess = false;
            try
            {
                this.sObjectType = ObjectType;
                this.sObjectID = ObjectID;
                this.CreatePropertyTable(ConnectionString);
                this.IsMultipleNull = false;
                // Each row of Arr is one change: column 0 property name, 1 old value, 2 new value,
                // 3 data type, 5 object id, and an optional column 6 object type. Values are used
                // as given with no empty-to-marker replacement, and a null element throws and ends
                // the whole call in the catch.
                for (Int32 i = 0; i <= Arr.GetUpperBound(0); i++)
                {
                    string sPropName = Arr[i, 0].ToString();
                    string sOldValue = Arr[i, 1].ToString();
                    string sNewValue = Arr[i, 2].ToString();
                    string strPropDataType = Arr[i, 3].ToString();
                    // The id is stored in the field per row, so a per-property dialog for this row
                    // shows this row's id.
                    sObjectID = Arr[i, 5].ToString();
                    // A blank column 6 keeps the type from the previous row: with types "A", ""
                    // and "B" the rows are recorded as A, A and B. An array with only six columns
                    // uses ObjectType for every row.
                    if (Arr.GetLength(1) > 6 && !String.IsNullOrEmpty(Convert.ToString(Arr[i, 6])))
                    {
                        sObjectType = Convert.ToString(Arr[i, 6]);
                    }
                    // Configuration is read once per row with its own query, so the flags match
                    // this row's object type when AddToTable runs.
                    CheckConfig(this.sObjectType, ConnectionString);
                    int rowCount = Property.Rows.Count;
                    AddToTable(sPropName, strPropDataType, sOldValue, sNewValue, bPrompted, bPromptOnce, sReason, UserIntial, ConnectionString);
                    // The ids are stamped after AddToTable because that overload does not set
                    // ObjectID or ObjectType, and only on a row it added: an unchanged or
                    // cancelled property adds none.
                    if (Property.Rows.Count > rowCount)
                    {
                        Property.Rows[Property.Rows.Count - 1]["ObjectID"] = sObjectID;
                        Property.Rows[Property.Rows.Count - 1]["ObjectType"] = sObjectType;
                    }
                }

                // In prompt-once mode each row is sent after OK as its own single-row table with
                // that row's ObjectType and ObjectID, so rows belonging to different objects are
                // passed on separately.
                if (((bPromptOnce) && ((IsMultipleNull == false) || (IsAuditFromNullTransition == true))) & (bPrompted) && (Property.Rows.Count != 0))
                {
                    frmAuditDialog frmAuditdialog = new frmAuditDialog(this.sObjectType, Property, UserIntial);
                    frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;
                    if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                    {
                        sReason = frmAuditdialog.Reason;
                        // Clone copies only the schema; dt is cleared and refilled with one row
                        // before each LWAudit call.
                        DataTable dt = Property.Clone();

                        for (int i = 1; i <= Property.Rows.Count; i++)
                        {
                            dt.Clear();
                            Property.Rows[i - 1]["Reason"] = sReason;
                            Property.Rows[i - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                            dt.Rows.Add(Property.Rows[i - 1].ItemArray);
                            // If one LWAudit construction throws, the rows already passed stay
                            // passed, the rest are not, and the catch leaves AuditTrailSuccess
                            // false.
                            LWAudit objLwAudit = new LWAudit(dt, Property.Rows[i - 1]["ObjectType"].ToString(),
                                                             UserIntial, Property.Rows[i - 1]["ObjectID"].ToString(), ConnectionString);
                        }

                        bDialogResult = true;
                    }
                    else
                    {
                        // Cancel passes nothing on; bDialogResult false keeps AuditTrailSuccess
                        // false at the end.
                        bDialogResult = false;
                        AuditTrailSuccess = false;
                    }
                }
                else if (bDialogResult)
                {
                    // Without the prompt-once dialog, rows are sent one by one in the same way,
                    // but only if bDialogResult is true after the loop, which reflects the last
                    // row that reached a decision or an earlier call.
                    DataTable dt = Property.Clone();

                    for (int i = 1; i <= Property.Rows.Count; i++)
                    {
                        dt.Clear();
                        dt.Rows.Add(Property.Rows[i - 1].ItemArray);
                        LWAudit objLwAudit = new LWAudit(dt, Property.Rows[i - 1]["ObjectType"].ToString(),
                                                         UserIntial, Property.Rows[i - 1]["ObjectID"].ToString(), ConnectionString);
                    }
                }
                if (bDialogResult)
                {
                    AuditTrailSuccess = true;
                }
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                    Assembly.GetExecutingAssembly().FullName,
                    "LwAuditFactory.cs", "Add", ConnectionString);
            }
            // Returns the same value the AuditTrailSuccess property exposes afterwards.
            return AuditTrailSuccess;

        }


        /// <summary>
        /// Builds the audit rows for a list without any dialog and without LWAudit: with bPrompted
        /// false, each added row gets Audit Type "Silent" and reason "Audited in Silent mode". A
        /// non-null dtLWObjects is filtered in memory instead of querying LWObjects. The returned
        /// object is the Property field itself, so the next write call on this instance clears it.
        /// </summary>
        public DataTable Add(List<AuditProperty> propertyList, string UserIntial, DataTable dtLWObjects = null)
        {
            try
            {
                this.CreatePropertyTable();
                this.CheckConfig(propertyList, false, false, UserIntial, dtLWObjects);
                return Property;
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
            // Returned only when an exception reaches this catch.
            return null;
        }
        #endregion "Normal changes and API changes"

        /// <summary>
        /// Reads AUDITTRAIL rows whose OBJECTTYPE and OBJECTID start with the given texts and
        /// returns them through SetMaxtoNull as DatatableAuditViewer. Both texts empty delegate to
        /// the unfiltered overload. The column list depends on LogonInfo.DatabaseType, and SQL
        /// Server and Oracle also return STRCHANGEDATETIME.
        /// </summary>
        public DataTable getAuditInfo(string strObjectType, string strObjectID)
        {
            DataTable dtAuditInfo = new DataTable();
            StringBuilder sbSQL = new StringBuilder();
            try
            {
                // The DatabaseType tests compare the upper-cased name, so "SqlServer" selects the
                // SQLSERVER query.
                if (LogonInfo.DatabaseType.ToUpper() == "MSACCESS")
                {
                    // The Access query returns no STRCHANGEDATETIME column.
                    sbSQL.Append("Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL where ");
                }
                if (LogonInfo.DatabaseType.ToUpper() == "SQLSERVER")
                {
                    // Converting to varchar with style 101 and back drops the time, giving
                    // midnight of the change date.
                    sbSQL.Append("Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) AS STRCHANGEDATETIME, CHANGEDATETIME, PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL where ");
                }
                if (LogonInfo.DatabaseType.ToUpper() == "ORACLE")
                {
                    // TO_CHAR and TO_DATE with the mm/dd/yyyy format likewise keep only the date
                    // of the change.
                    sbSQL.Append("Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,TO_DATE(TO_CHAR(CHANGEDATETIME, 'mm/dd/yyyy'),'MM/DD/YYYY') AS STRCHANGEDATETIME, CHANGEDATETIME ,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL where ");
                }
                db = LogonInfo.CreateDatabase();
                // Both filters empty means no WHERE condition, handled by the parameterless
                // overload with its own query text.
                if (strObjectType == "" && strObjectID == "")
                {
                    return getAuditInfo();
                }
                else
                {
                    if (strObjectType != "" && strObjectID != "")
                    {
                        // LIKE with a trailing % makes each filter a prefix match, so "SAMP" also
                        // matches "SAMPLE".
                        sbSQL.Append("OBJECTTYPE LIKE '" + EscapeSqlText(strObjectType) + "%' and OBJECTID LIKE '" + EscapeSqlText(strObjectID) + "%'");
                    }
                    else
                    {
                        // With only one filter given, exactly one of these two appends runs, so no
                        // AND is needed.
                        if (strObjectType != "")
                        {
                            sbSQL.Append("OBJECTTYPE LIKE '" + EscapeSqlText(strObjectType) + "%'");
                        }
                        if (strObjectID != "")
                        {
                            sbSQL.Append("OBJECTID LIKE '" + EscapeSqlText(strObjectID) + "%'");
                        }
                    }
                }

                // ExecuteDataSet runs the text query directly; only the first returned table is
                // used.
                using (DataSet dsAuditInfo = db.ExecuteDataSet(CommandType.Text, sbSQL.ToString()))
                {
                    dtAuditInfo = dsAuditInfo.Tables[0];
                }
                // SetMaxtoNull fills DatatableAuditViewer, which is returned instead of
                // dtAuditInfo.
                SetMaxtoNull(dtAuditInfo);

                return DatatableAuditViewer;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
                // When the failure comes before the query returns, dtAuditInfo is still an empty
                // table, so the viewer comes back with its columns and no rows rather than null.
                SetMaxtoNull(dtAuditInfo);
                return DatatableAuditViewer;
            }

        }


        /// <summary>
        /// Reads every AUDITTRAIL row with the database-specific column list and returns them
        /// through SetMaxtoNull as DatatableAuditViewer.
        /// </summary>
        public DataTable getAuditInfo()
        {
            DataTable dtAuditInfo = new DataTable();
            DataSet dsAuditInfo;
            // This local strSQL hides the field of the same name, so the field keeps the last
            // configuration query.
            string strSQL = "";
            try
            {
                if (LogonInfo.DatabaseType.ToUpper() == "MSACCESS")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CHANGEDATETIME ,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                if (LogonInfo.DatabaseType.ToUpper() == "SQLSERVER")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) AS STRCHANGEDATETIME, CHANGEDATETIME, PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                if (LogonInfo.DatabaseType.ToUpper() == "ORACLE")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,TO_DATE(TO_CHAR(CHANGEDATETIME, 'mm/dd/yyyy'),'MM/DD/YYYY') AS STRCHANGEDATETIME, CHANGEDATETIME ,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                db = LogonInfo.CreateDatabase();
                using (dsAuditInfo = db.ExecuteDataSet(CommandType.Text, strSQL))
                {
                    dtAuditInfo = dsAuditInfo.Tables[0];
                }


                SetMaxtoNull(dtAuditInfo);
                
                return DatatableAuditViewer;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
                // A failure still yields the viewer with its columns rather than null.
                SetMaxtoNull(dtAuditInfo);

                return DatatableAuditViewer;
                
            }
        }

        /// <summary>
        /// Reads AUDITTRAIL through a caller-given OleDb connection string, filtered by exact
        /// OBJECTTYPE and OBJECTID, and returns the rows as XML in XMLAuditResults together with
        /// the row count. The column list still follows LogonInfo.DatabaseType, not the connection
        /// string.
        /// </summary>
        public Int32 getAuditData(string strObjectType, string strObjectID, ref string XMLAuditResults, string strConnectionString)
        {
            string strSQL = "";
            StringWriter xmlstrWriter = new StringWriter();
            DataSet dsQuery = new DataSet();
            DataTable dtAudit = new DataTable();
            OleDbConnection cnn = null;
            try
            {
                // An empty connection string returns 0 without opening anything and leaves
                // XMLAuditResults as the caller passed it.
                if (strConnectionString != "")
                {
                    cnn = new OleDbConnection(strConnectionString);
                    cnn.Open();
                }
                else
                {
                    return 0;
                }
                if (LogonInfo.DatabaseType.ToUpper() == "MSACCESS")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CHANGEDATETIME ,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                if (LogonInfo.DatabaseType.ToUpper() == "SQLSERVER")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,CONVERT(DATETIME, CONVERT(varchar(10), CHANGEDATETIME, 101), 101) AS STRCHANGEDATETIME, CHANGEDATETIME, PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                if (LogonInfo.DatabaseType.ToUpper() == "ORACLE")
                {
                    strSQL = "Select OBJECTTYPE,OBJECTID,PROPERTYNAME,USERID,TO_DATE(TO_CHAR(CHANGEDATETIME, 'mm/dd/yyyy'),'MM/DD/YYYY') AS STRCHANGEDATETIME, CHANGEDATETIME ,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,OLDVALUENUMBER,NEWVALUENUMBER,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE from AUDITTRAIL";
                }
                // Trim makes a whitespace-only filter count as empty; a null filter throws here
                // and lands in the catch, which returns 0 with an empty XML string.
                if (!String.IsNullOrEmpty(strObjectType.Trim()) && !String.IsNullOrEmpty(strObjectID.Trim()))
                {
                    // Unlike getAuditInfo these are exact matches with =, so "SAMP" does not match
                    // "SAMPLE".
                    strSQL = strSQL + " WHERE OBJECTTYPE = '" + EscapeSqlText(strObjectType) + "' and OBJECTID = '" + EscapeSqlText(strObjectID) + "'";
                }
                else
                {
                    // At most one of these two WHERE clauses is appended, since both filters
                    // non-empty are handled above.
                    if (!String.IsNullOrEmpty(strObjectType.Trim()))
                    {
                        strSQL = strSQL + " WHERE OBJECTTYPE = '" + EscapeSqlText(strObjectType) + "'";
                    }
                    if (!String.IsNullOrEmpty(strObjectID.Trim()))
                    {
                        strSQL = strSQL + " WHERE OBJECTID = '" + EscapeSqlText(strObjectID) + "'";
                    }
                }

                OleDbDataAdapter odscmd = new OleDbDataAdapter(strSQL, cnn);
                odscmd.Fill(dsQuery);
                dtAudit = dsQuery.Tables[0];
                dtAudit.TableName = "Audit";
                dtAudit.DataSet.DataSetName = "AuditTrail";

                // SetMaxtoNull rebuilds DatatableAuditViewer from dtAudit; the XML and the count
                // below come from that viewer, not from dtAudit.
                SetMaxtoNull(dtAudit);
                
                // WriteXml with a TextWriter writes the data without a schema, each row as an
                // element named after the table, DatatableAuditViewer.
                DatatableAuditViewer.WriteXml(xmlstrWriter);
                XMLAuditResults = xmlstrWriter.ToString();

                return DatatableAuditViewer.Rows.Count;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Warning.ToString());
                XMLAuditResults = "";
                return 0;
            }
            finally
            {
                // The finally closes the connection on every path once it has been opened,
                // including exceptions.
                if (cnn != null)
                {
                    cnn.Close();
                }
            }


        }
      



        /// <summary>
        /// Reports whether at least one AUDITTRAIL row has exactly the given OBJECTTYPE, OBJECTID
        /// or both; both empty returns false without querying. ExecuteScalar gives the first column
        /// of the first row, or null when no row matches, so any matching row makes the result
        /// true. Errors are logged and give false.
        /// </summary>
        public bool IsAuditInfoAvailiable(string strObjectType, string strObjectID)
        {
            object matchingObjectID;
            try
            {
                StringBuilder sbSQL = new StringBuilder();
                sbSQL.Append("Select OBJECTID from AUDITTRAIL where ");
                db = LogonInfo.CreateDatabase();
                if (strObjectType == "" && strObjectID == "")
                {
                    return false;
                }
                else
                {
                    if (strObjectType != "" && strObjectID != "")
                    {
                        sbSQL.Append("OBJECTTYPE = '" + EscapeSqlText(strObjectType) + "' and OBJECTID = '" + EscapeSqlText(strObjectID) + "'");
                    }
                    else
                    {
                        if (strObjectType != "")
                        {
                            sbSQL.Append("OBJECTTYPE = '" + EscapeSqlText(strObjectType) + "'");
                        }
                        if (strObjectID != "")
                        {
                            sbSQL.Append("OBJECTID = '" + EscapeSqlText(strObjectID) + "'");
                        }
                    }
                }

                matchingObjectID = db.ExecuteScalar(CommandType.Text, sbSQL.ToString());
                if (!(matchingObjectID == null))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
                return false;
            }
        }



        #region "Normal changes and API changes"

        /// <summary>
        /// Resolves LWObjects configuration for all object types in the list in one query, then
        /// walks the properties and adds a row for each changed one whose type is configured. The
        /// object name is the part of ObjectType before the first "|", so "SAMPLE|12" looks up
        /// "SAMPLE". The shared flags are overwritten per property, so afterwards they hold the
        /// values from the last lookup.
        /// </summary>
        private void CheckConfig(List<AuditProperty> Propertycheckconfig, bool bPrompted, bool bPromptOnce, string UserIntial, DataTable dtLWObjects = null)
        {
            int count = 1;
            string objectnames = "";
            string curObjName;
            // Distinct works on the whole ObjectType text, so "A|1" and "A|2" both stay and
            // produce the same Object_Name condition twice, which does not change the result of
            // the OR.
            var query = (from p in Propertycheckconfig select new { p.ObjectType }).Distinct();
            foreach (var obj in query)
            {
                if (obj.ObjectType.Contains("|"))
                {
                    curObjName = obj.ObjectType.Split('|')[0];
                }
                else
                {
                    curObjName = obj.ObjectType;
                }

                // Conditions are joined with OR, the last without it: types A and B give
                // Object_Name='A' OR Object_Name='B'. query.Count() runs the Distinct again on
                // each pass.
                if (count == query.Count())
                {
                    objectnames = objectnames + "Object_Name='" + EscapeSqlText(curObjName.Trim()) + "'";
                }
                else
                {
                    objectnames = objectnames + "Object_Name='" + EscapeSqlText(curObjName.Trim()) + "'" + " OR ";
                }
                count = count + 1;
            }

            try
            {
                if (dtLWObjects != null)
                {
                    // A caller-supplied dtLWObjects is filtered with the same expression through
                    // DataTable.Select instead of querying; matching rows are copied into a new
                    // dsAudit.
                    DataRow[] rows = dtLWObjects.Select(objectnames);
                    if (rows.Length != 0)
                    {
                        dsAudit = new DataSet();
                        DataTable dt = rows.CopyToDataTable();
                        dsAudit.Tables.Add(dt);
                    }
                }
                else
                {
                    // Otherwise the same expression becomes the WHERE clause of a query against
                    // LWObjects.
                    strSQL = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction from LWObjects where " + objectnames;
                    db = LogonInfo.CreateDatabase();
                    dsAudit = db.ExecuteDataSet(CommandType.Text, strSQL);
                }

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
            // Each property has its own try, so one failing property is logged and the rest still
            // run.
            foreach (AuditProperty p in Propertycheckconfig)
            {
                try
                {
                    if (p.ObjectType.ToString().Contains("|"))
                    {
                        curObjName = p.ObjectType.ToString().Split('|')[0];
                    }
                    else
                    {
                        curObjName = p.ObjectType.ToString();
                    }
                    if (null != dsAudit && dsAudit.Tables.Count > 0 && dsAudit.Tables[0].Rows.Count > 0)
                    {
                        // Rows are looked up per property by the same name part; a type with no
                        // configuration row adds no row and leaves the flags from the previous
                        // property.
                        var rows = dsAudit.Tables[0].Select("Object_Name = '" + EscapeSqlText(curObjName) + "'");
                        if (rows.Length != 0)
                        {
                            // A stored value of 1 sets a flag and any other number clears it; a
                            // null or non-numeric value throws into this property's catch.
                            IsAuditTrailRequired = (Convert.ToInt32(rows[0]["Is_Audit_Trail_Required"]) == 1 ? true : false);
                            IsAuditFromNullTransition = (Convert.ToInt32(rows[0]["Is_Audit_From_Null_Transaction"]) == 1 ? true : false);
                            // Either flag lets the property through; with only
                            // Is_Audit_From_Null_Transaction set, rows are still added but get no
                            // per-property dialog, because that dialog also needs
                            // IsAuditTrailRequired.
                            if (this.IsAuditTrailRequired || this.IsAuditFromNullTransition)
                            {
                                // Empty or null values become the type's marker before comparison,
                                // so an empty original value is seen by CheckNull as null.
                                if (String.IsNullOrEmpty(p.OriginalValue))
                                {
                                    p.OriginalValue = this.SetNullvalueTodefault(p.DataType.ToString());
                                }
                                if (String.IsNullOrEmpty(p.NewValue))
                                {
                                    p.NewValue = this.SetNullvalueTodefault(p.DataType.ToString());
                                }
                                AddToTable(p.ObjectType.ToString(), p.ObjectId, p.PropertyName, p.DataType.ToString(),
                                p.OriginalValue, p.NewValue, bPrompted, bPromptOnce, "", UserIntial);
                            }
                        }
                    }
                    else
                    {
                        // When no configuration row came back at all, both flags are cleared and
                        // no property is added.
                        IsAuditTrailRequired = false;
                        IsAuditFromNullTransition = false;
                    }
                }

                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
                }
            }
        }

        /// <summary>
        /// Applies the same change, null and reason rules as the 10-argument AddToTable but records
        /// into PropertyAuditdialogchkconfig. The row is added before any dialog, and a cancelled
        /// dialog returns with that row still present and no Reason or Audit Type set.
        /// </summary>
        private void AddToDataTable(string sObjectType, string sObjectId, string sPropertyName, string PropertyType, string sOriginalValue, string sNewValue, bool bPrompted, bool bPromptOnces, string sDefaultReason, string UserIntial)
        {
            try
            {
                if (!(sOriginalValue.Equals(sNewValue)))
                {
                    this.CheckNull(sOriginalValue, PropertyType);
                    if (this.IsNull == true)
                    {
                        this.IsMultipleNull = true;
                    }
                    if ((this.IsNull == false) || (this.IsAuditFromNullTransition == true))
                    {

                        PropertyAuditdialogchkconfig.Rows.Add();
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["ObjectType"] = sObjectType;
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["ObjectId"] = sObjectId;
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Property Name"] = sPropertyName;
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Property Type"] = this.sPropertyDataType;
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Old Value"] = sOriginalValue;
                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["New Value"] = sNewValue;
                        Property.Rows[Property.Rows.Count - 1]["Additional Info"] = "";

                        if ((bPrompted) && (this.IsAuditTrailRequired) && (this.IsNull == false) && (!bPromptOnces))
                        {
                            frmAuditDialog frmAuditdialog = new frmAuditDialog(sPropertyName, sObjectType, sOriginalValue, sNewValue, this.sObjectID, UserIntial);
                            frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                            if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                            {
                                this.bDialogResult = true;
                                sReason = frmAuditdialog.Reason;
                            }
                            else
                            {
                                this.bDialogResult = false;
                                return;
                            }

                            PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        else
                        {
                            if (sDefaultReason == "" || sDefaultReason.Trim().Length == 0)
                            {
                                sReason = Localize.GetLocalText(0, "Audited in Silent mode");
                            }
                            else
                            {
                                sReason = sDefaultReason;
                            }
                            this.bDialogResult = true;
                            PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Silent");
                        }

                        PropertyAuditdialogchkconfig.Rows[PropertyAuditdialogchkconfig.Rows.Count - 1]["Reason"] = sReason;

                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "AddToTable");
            }
        }

        /// <summary>
        /// Reads the LWObjects flags for one object type through an OleDb connection. The name is
        /// the text after the last "|" when "|" is not the first character: "ROOT|SAMPLE" looks up
        /// "SAMPLE", "SAMPLE|" looks up "", and "|SAMPLE" is used whole. The list overload instead
        /// takes the part before the first "|". No matching row clears both flags; a null
        /// ConnectionString leaves them unchanged.
        /// </summary>
        private void CheckConfig(string sObjectType, string ConnectionString)
        {
            try
            {
                if (ConnectionString != null)
                {
                    string curObjName = string.Empty;
                    if (sObjectType.LastIndexOf("|") > 0)
                    {
                        int indexNext = sObjectType.LastIndexOf("|") + 1;
                        if (indexNext < sObjectType.Length)
                        {
                            curObjName = sObjectType.Substring(indexNext);
                        }
                    }
                    else
                    {
                        curObjName = sObjectType;
                    }
                    strSQL = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction from LWObjects where Object_Name='" + EscapeSqlText(curObjName.Trim()) + "'";
                    OleDbConnection cnn = new OleDbConnection(ConnectionString);
                    cnn.Open();
                    OleDbDataAdapter odscmd = new OleDbDataAdapter(strSQL, cnn);
                    // dsAudit is replaced by a new DataSet before Fill, so rows from an earlier
                    // lookup are not mixed in.
                    dsAudit = new DataSet();
                    odscmd.Fill(dsAudit);
                    if (dsAudit.Tables[0].Rows.Count > 0)
                    {
                        IsAuditTrailRequired = (Convert.ToInt32(dsAudit.Tables[0].Rows[0]["Is_Audit_Trail_Required"]) == 1 ? true : false);
                        IsAuditFromNullTransition = (Convert.ToInt32(dsAudit.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"]) == 1 ? true : false);
                    }
                    else
                    {
                        IsAuditTrailRequired = false;
                        IsAuditFromNullTransition = false;
                    }
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "CheckConfig", ConnectionString);
            }
        }

        #endregion "Normal changes and API changes"

        /// <summary>
        /// Clears rows and columns of Property and adds twelve untyped, therefore string, columns,
        /// so every write call starts with an empty table of a known shape; the AddToTable
        /// overloads write by column name and need these to exist. ObjectType and ObjectId are
        /// filled by the 10-argument AddToTable, separate from the spaced Object Type and Object ID
        /// columns.
        /// </summary>
        private void CreatePropertyTable()
        {
            try
            {
                Property.Rows.Clear();
                Property.Columns.Clear();
                Property.Columns.Add("ObjectType");
                Property.Columns.Add("ObjectId");
                Property.Columns.Add("Property Name");
                Property.Columns.Add("Property Type");
                Property.Columns.Add("Old Value");
                Property.Columns.Add("New Value");
                Property.Columns.Add("Reason");
                Property.Columns.Add("Object Type");
                Property.Columns.Add("Usr ID");
                Property.Columns.Add("Audit Type");
                Property.Columns.Add("Object ID");
                Property.Columns.Add("Additional Info");
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the viewer schema: STRCHANGEDATETIME and CHANGEDATETIME are DateTime columns,
        /// all others are strings, including the number and date value columns.
        /// </summary>
        private void CreatePropertyTableDatatableAuditViewer()
        {
            try
            {
                DatatableAuditViewer.Rows.Clear();
                DatatableAuditViewer.Columns.Clear();

                DatatableAuditViewer.Columns.Add("OBJECTTYPE", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("OBJECTID", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("PROPERTYNAME", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("USERID", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("STRCHANGEDATETIME", Type.GetType("System.DateTime"));
                DatatableAuditViewer.Columns.Add("CHANGEDATETIME", Type.GetType("System.DateTime"));
                DatatableAuditViewer.Columns.Add("PROPERTYDATATYPE", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("OLDVALUETEXT", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("NEWVALUETEXT", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("OLDVALUENUMBER", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("NEWVALUENUMBER", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("OLDVALUEDATE", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("NEWVALUEDATE", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("REASON", Type.GetType("System.String"));
                DatatableAuditViewer.Columns.Add("AUDITTYPE", Type.GetType("System.String"));

            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Appends one row to DatatableAuditViewer and sets each column by name; an exception is
        /// logged and leaves the partly filled row in the table.
        /// </summary>
        private void AddToTableDatatableAuditViewer(string OBJECTTYPE, string OBJECTID, string PROPERTYNAME, string USERID, DateTime STRCHANGEDATETIME, DateTime CHANGEDATETIME, string PROPERTYDATATYPE, string OLDVALUETEXT, string NEWVALUETEXT, string OLDVALUENUMBER, string NEWVALUENUMBER, string OLDVALUEDATE, string NEWVALUEDATE, string REASON, string AUDITTYPE)
        {

            try
            {
                DatatableAuditViewer.Rows.Add();
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["OBJECTTYPE"] = OBJECTTYPE;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["OBJECTID"] = OBJECTID;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["PROPERTYNAME"] = PROPERTYNAME;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["USERID"] = USERID;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["STRCHANGEDATETIME"] = STRCHANGEDATETIME;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["CHANGEDATETIME"] = CHANGEDATETIME;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["PROPERTYDATATYPE"] = PROPERTYDATATYPE;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["OLDVALUETEXT"] = OLDVALUETEXT;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["NEWVALUETEXT"] = NEWVALUETEXT;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["OLDVALUENUMBER"] = OLDVALUENUMBER;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["NEWVALUENUMBER"] = NEWVALUENUMBER;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["OLDVALUEDATE"] = OLDVALUEDATE;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["NEWVALUEDATE"] = NEWVALUEDATE;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["REASON"] = REASON;
                DatatableAuditViewer.Rows[DatatableAuditViewer.Rows.Count - 1]["AUDITTYPE"] = AUDITTYPE;

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                   Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                   Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "AddToTable");
            }
        }

        /// <summary>
        /// Rebuilds DatatableAuditViewer from raw AUDITTRAIL rows. OLDVALUENUMBER and
        /// NEWVALUENUMBER are blanked when they hold the empty marker for the row's
        /// PROPERTYDATATYPE or one of the texts in CheckMaxvalue; for example, an INT row with
        /// "2147483647" shows as blank. Text and date columns are copied unchanged.
        /// CHANGEDATETIME must exist and be non-null, because Convert.ToDateTime throws on DBNull;
        /// STRCHANGEDATETIME must be non-null when present, and without it the date part of
        /// CHANGEDATETIME is used. The viewer is cleared before the loop and one try
        /// covers all rows, so a bad row stops the rest and keeps the rows already copied.
        /// </summary>
        private void SetMaxtoNull(DataTable dtAuditInfoold)
        {
            CreatePropertyTableDatatableAuditViewer();
            try
            {
                for (int inti = 0; inti < dtAuditInfoold.Rows.Count; inti++)
                {
                    string strOldValue;
                    string strNewValue;
                    string strAuditPropertyDataType;

                    // Despite its name, strAuditPropertyDataType holds the type's empty marker, so
                    // for an INT16 row it is "32767".
                    strAuditPropertyDataType = SetNullvalueTodefault(dtAuditInfoold.Rows[inti]["PROPERTYDATATYPE"].ToString());
                    // The | operator evaluates CheckMaxvalue even when the first test already
                    // matched; the result is the same as with ||.
                    if (dtAuditInfoold.Rows[inti]["OLDVALUENUMBER"].ToString().CompareTo(strAuditPropertyDataType) == 0 |
                           CheckMaxvalue(dtAuditInfoold.Rows[inti]["OLDVALUENUMBER"].ToString()) == true)
                    {
                        strOldValue = "";
                    }
                    else
                    {
                        strOldValue = dtAuditInfoold.Rows[inti]["OLDVALUENUMBER"].ToString();
                    }
                    if (dtAuditInfoold.Rows[inti]["NEWVALUENUMBER"].ToString().CompareTo(strAuditPropertyDataType) == 0 |
                           CheckMaxvalue(dtAuditInfoold.Rows[inti]["NEWVALUENUMBER"].ToString()) == true)
                    {
                        strNewValue = "";
                    }
                    else
                    {
                        strNewValue = dtAuditInfoold.Rows[inti]["NEWVALUENUMBER"].ToString();
                    }

                    AddToTableDatatableAuditViewer(
                        dtAuditInfoold.Rows[inti]["OBJECTTYPE"].ToString(),
                        dtAuditInfoold.Rows[inti]["OBJECTID"].ToString(),
                        dtAuditInfoold.Rows[inti]["PROPERTYNAME"].ToString(),
                        dtAuditInfoold.Rows[inti]["USERID"].ToString(),
                        dtAuditInfoold.Columns.Contains("STRCHANGEDATETIME") ? Convert.ToDateTime(dtAuditInfoold.Rows[inti]["STRCHANGEDATETIME"]) : Convert.ToDateTime(dtAuditInfoold.Rows[inti]["CHANGEDATETIME"]).Date,
                        Convert.ToDateTime(dtAuditInfoold.Rows[inti]["CHANGEDATETIME"]),
                        dtAuditInfoold.Rows[inti]["PROPERTYDATATYPE"].ToString(),
                        dtAuditInfoold.Rows[inti]["OLDVALUETEXT"].ToString(),
                        dtAuditInfoold.Rows[inti]["NEWVALUETEXT"].ToString(),
                        strOldValue,
                        strNewValue,
                        dtAuditInfoold.Rows[inti]["OLDVALUEDATE"].ToString(),
                        dtAuditInfoold.Rows[inti]["NEWVALUEDATE"].ToString(),
                        dtAuditInfoold.Rows[inti]["REASON"].ToString(),
                        dtAuditInfoold.Rows[inti]["AUDITTYPE"].ToString());
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

        /// <summary>
        /// Expects an input table that also has KEYCOUNTER and TEXTVALUE, builds and returns a new
        /// table instead of filling DatatableAuditViewer, and applies the same blanking to
        /// OLDVALUENUMBER and NEWVALUENUMBER. A missing input column throws into the catch, which
        /// logs and returns the rows copied so far.
        /// </summary>
        public DataTable SetMaxToNull(DataTable dtAuditInfo)
        {
            DataTable dtNew = new DataTable();
            try
            {
                dtNew.Columns.Add("KEYCOUNTER");
                dtNew.Columns.Add("OBJECTTYPE");
                dtNew.Columns.Add("OBJECTID");
                dtNew.Columns.Add("PROPERTYNAME");
                dtNew.Columns.Add("USERID");
                // CHANGEDATETIME and the two value-date columns are DateTime and take the source
                // objects directly, so DBNull stays null there; the other columns hold text.
                dtNew.Columns.Add("CHANGEDATETIME", Type.GetType("System.DateTime"));
                dtNew.Columns.Add("PROPERTYDATATYPE");
                dtNew.Columns.Add("OLDVALUETEXT");
                dtNew.Columns.Add("NEWVALUETEXT");
                dtNew.Columns.Add("OLDVALUENUMBER");
                dtNew.Columns.Add("NEWVALUENUMBER");
                dtNew.Columns.Add("OLDVALUEDATE", Type.GetType("System.DateTime"));
                dtNew.Columns.Add("NEWVALUEDATE", Type.GetType("System.DateTime"));
                dtNew.Columns.Add("REASON");
                dtNew.Columns.Add("AUDITTYPE");
                dtNew.Columns.Add("TEXTVALUE");

                for (int inti = 0; inti < dtAuditInfo.Rows.Count; inti++)
                {
                    string strAuditPropertyDataType;

                    strAuditPropertyDataType = SetNullvalueTodefault(dtAuditInfo.Rows[inti]["PROPERTYDATATYPE"].ToString());

                    DataRow dr = dtNew.NewRow();
                    dr["KEYCOUNTER"] = dtAuditInfo.Rows[inti]["KEYCOUNTER"].ToString();
                    dr["OBJECTTYPE"] = dtAuditInfo.Rows[inti]["OBJECTTYPE"].ToString();
                    dr["OBJECTID"] = dtAuditInfo.Rows[inti]["OBJECTID"].ToString();
                    dr["PROPERTYNAME"] = dtAuditInfo.Rows[inti]["PROPERTYNAME"].ToString();
                    dr["USERID"] = dtAuditInfo.Rows[inti]["USERID"].ToString();
                    dr["CHANGEDATETIME"] = dtAuditInfo.Rows[inti]["CHANGEDATETIME"];
                    dr["PROPERTYDATATYPE"] = dtAuditInfo.Rows[inti]["PROPERTYDATATYPE"].ToString();
                    dr["OLDVALUETEXT"] = dtAuditInfo.Rows[inti]["OLDVALUETEXT"].ToString();
                    dr["NEWVALUETEXT"] = dtAuditInfo.Rows[inti]["NEWVALUETEXT"].ToString();
                    dr["OLDVALUEDATE"] = dtAuditInfo.Rows[inti]["OLDVALUEDATE"];
                    dr["NEWVALUEDATE"] = dtAuditInfo.Rows[inti]["NEWVALUEDATE"];
                    dr["REASON"] = dtAuditInfo.Rows[inti]["REASON"].ToString();
                    dr["AUDITTYPE"] = dtAuditInfo.Rows[inti]["AUDITTYPE"].ToString();

                    // For an INT16 row, "32767" in OLDVALUENUMBER is blanked while "42" is copied
                    // as text.
                    if (dtAuditInfo.Rows[inti]["OLDVALUENUMBER"].ToString().CompareTo(strAuditPropertyDataType) == 0 |
                           CheckMaxvalue(dtAuditInfo.Rows[inti]["OLDVALUENUMBER"].ToString()) == true)
                    {
                        dr["OLDVALUENUMBER"] = "";
                    }
                    else
                    {
                        dr["OLDVALUENUMBER"] = dtAuditInfo.Rows[inti]["OLDVALUENUMBER"].ToString();
                    }
                    if (dtAuditInfo.Rows[inti]["NEWVALUENUMBER"].ToString().CompareTo(strAuditPropertyDataType) == 0 |
                           CheckMaxvalue(dtAuditInfo.Rows[inti]["NEWVALUENUMBER"].ToString()) == true)
                    {
                        dr["NEWVALUENUMBER"] = "";
                    }
                    else
                    {
                        dr["NEWVALUENUMBER"] = dtAuditInfo.Rows[inti]["NEWVALUENUMBER"].ToString();
                    }

                    dr["TEXTVALUE"] = dtAuditInfo.Rows[inti]["TEXTVALUE"].ToString();
                    dtNew.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
            return dtNew;
        }

        /// <summary>
        /// Returns true only when the whole text equals one of seven fixed strings, compared
        /// exactly and case-sensitively; anything else, including the same number written another
        /// way, returns false. SetMaxtoNull and SetMaxToNull use it alongside the per-type marker
        /// test.
        /// </summary>
        private bool CheckMaxvalue(string maxNum)
        {
            bool maxvalue = false;
            switch (maxNum)
            {
                case "2.147484E+09":
                    maxvalue = true;
                    break;
                case "2147483648":
                    maxvalue = true;
                    break;
                case "7.922816E+28":
                    maxvalue = true;
                    break;
                case "7.92281625142643E+28":
                    maxvalue = true;
                    break;
                case "9.22337203685478E+18":
                    maxvalue = true;
                    break;
                case "9.223372E+18":
                    maxvalue = true;
                    break;
                case "3.4028230607371E+38":
                    maxvalue = true;
                    break;
                default:
                    break;
            }

            return maxvalue;
        }

        /// <summary>
        /// Rebuilds PropertyAuditdialogchkconfig with eleven string columns, the Property layout
        /// without Additional Info.
        /// </summary>
        private void CreatePropertyTableAuditDialog()
        {
            try
            {
                PropertyAuditdialogchkconfig.Rows.Clear();
                PropertyAuditdialogchkconfig.Columns.Clear();
                PropertyAuditdialogchkconfig.Columns.Add("ObjectType");
                PropertyAuditdialogchkconfig.Columns.Add("ObjectId");
                PropertyAuditdialogchkconfig.Columns.Add("Property Name");
                PropertyAuditdialogchkconfig.Columns.Add("Property Type");
                PropertyAuditdialogchkconfig.Columns.Add("Old Value");
                PropertyAuditdialogchkconfig.Columns.Add("New Value");
                PropertyAuditdialogchkconfig.Columns.Add("Reason");
                PropertyAuditdialogchkconfig.Columns.Add("Object Type");
                PropertyAuditdialogchkconfig.Columns.Add("Usr ID");
                PropertyAuditdialogchkconfig.Columns.Add("Audit Type");
                PropertyAuditdialogchkconfig.Columns.Add("Object ID");
            }

            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.None.ToString(), Error.LOG_TYPE.Transact.ToString());
            }
        }

       /// <summary>
       /// Same rebuild as the parameterless overload except that the first two columns are ObjectID
       /// then ObjectType; ConnectionString is used only when logging an error. PerformAuditTrail
       /// copies rows by ItemArray into a clone of this same table, so the order matches there.
       /// </summary>
       private void CreatePropertyTable(string ConnectionString)
        {
            try
            {
                Property.Rows.Clear();
                Property.Columns.Clear();
                Property.Columns.Add("ObjectID");
                Property.Columns.Add("ObjectType");
                Property.Columns.Add("Property Name");
                Property.Columns.Add("Property Type");
                Property.Columns.Add("Old Value");
                Property.Columns.Add("New Value");
                Property.Columns.Add("Reason");
                Property.Columns.Add("Object Type");
                Property.Columns.Add("Usr ID");
                Property.Columns.Add("Audit Type");
                Property.Columns.Add("Object ID");
                Property.Columns.Add("Additional Info");

            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "CreatePropertyTable", ConnectionString);
            }

        }



        /// <summary>
        /// Sets IsNull when an original value equals its type's null marker, using direct casts for
        /// most numeric and date types: (Single)value needs a boxed float, so a string input throws
        /// InvalidCastException into the catch and leaves IsNull false. INT32, DATETIME and INTEGER
        /// go through Convert and accept strings. ConnectionString only reaches the error log.
        /// </summary>
        private void CheckNull(object sOriginalValue, string PropertyType, string ConnectionString)
        {
            try
            {
                // IsNull is reset first, so an unknown type or a failed conversion reports a
                // non-null original.
                IsNull = false;
                // sPropertyDataType is set before the switch, so even a failing check leaves the
                // upper-cased type for AddToTable.
                sPropertyDataType = PropertyType.ToUpper();
                switch (sPropertyDataType)
                {
                    case "STRING":
                        IsNull = (Convert.ToString(sOriginalValue).ToUpper() == "NULL");
                        break;
                    case "CHAR":
                        IsNull = (Convert.ToString(sOriginalValue).ToUpper() == "NULL");
                        break;
                    case "FLOAT":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Single)sOriginalValue == Single.MaxValue);
                        }
                        break;
                    case "DECIMAL":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((decimal)sOriginalValue == Decimal.MaxValue);
                        }
                        break;
                    case "INT":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((int)sOriginalValue == Int32.MaxValue);
                        }
                        break;
                    case "INT16":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Int16)sOriginalValue == Int16.MaxValue);
                        }
                        break;
                    case "INT32":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt32(sOriginalValue) == Int32.MaxValue);
                        }
                        break;
                    case "INT64":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Int64)sOriginalValue == Int64.MaxValue);
                        }
                        break;
                    case "DATETIME":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            // Dates are compared as current-culture text, so fractions of a second
                            // are ignored.
                            IsNull = (Convert.ToDateTime(sOriginalValue).ToString() == DateTime.MaxValue.ToString());
                        }
                        break;
                    case "INTEGER":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt16(sOriginalValue) == Int16.MaxValue);
                        }
                        break;
                    case "BYTE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (sOriginalValue.ToString().ToUpper() == "NULL");
                        }
                        break;
                    case "DATE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((DateTime)sOriginalValue == DateTime.MaxValue);
                        }
                        break;
                    case "DOUBLE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((double)sOriginalValue == Double.MaxValue);
                        }
                        break;
                    case "LONG":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((long)sOriginalValue == long.MaxValue);
                        }
                        break;
                    case "SINGLE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Single)sOriginalValue == Single.MaxValue);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "CheckNull", ConnectionString);
            }

        }

        /// <summary>
        /// Converts with Convert instead of casting, so string inputs work: "32767" for INT16 or
        /// NULL in any letter case for STRING sets IsNull. Each AddToTable overload calls this
        /// version, and type names are upper-cased first, so "int" and "INT" behave alike.
        /// </summary>
        private void CheckNull(object sOriginalValue, string PropertyType)
        {
            try
            {
                IsNull = false;
                sPropertyDataType = PropertyType.ToUpper();
                switch (sPropertyDataType)
                {
                    case "STRING":
                        // STRING and CHAR treat the text NULL in any case as null; a null object
                        // becomes "" through Convert.ToString and is not null.
                        IsNull = (Convert.ToString(sOriginalValue).ToUpper() == "NULL");
                        break;
                    case "CHAR":
                        IsNull = (Convert.ToString(sOriginalValue).ToUpper() == "NULL");
                        break;
                    case "FLOAT":
                        // An empty or null original skips the numeric test and is not treated as
                        // null; the list paths avoid this by substituting markers first.
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToSingle(sOriginalValue) == Single.MaxValue);
                        }
                        break;
                    case "DECIMAL":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToDecimal(sOriginalValue) == Decimal.MaxValue);
                        }
                        break;
                    case "INT":
                        try
                        {
                            if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                            {
                                // INT converts to Int64, so a text above the Int32 range such as
                                // "2147483648" compares as not null instead of overflowing.
                                IsNull = (Convert.ToInt64(sOriginalValue) == Int32.MaxValue);
                            }
                            break;
                        }
                        catch
                        {
                            // A value that cannot be converted, such as "abc", is replaced by the
                            // INT marker, so it is treated as null.
                            sOriginalValue = Int32.MaxValue.ToString();
                            IsNull = (Convert.ToInt64(sOriginalValue) == Int32.MaxValue);
                            break;
                        }

                    case "INT16":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt16(sOriginalValue) == Int16.MaxValue);
                        }
                        break;
                    case "INT32":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt32(sOriginalValue) == Int32.MaxValue);
                        }
                        break;
                    case "INT64":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt64(sOriginalValue) == Int64.MaxValue);
                        }
                        break;
                    case "DATETIME":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Convert.ToDateTime(sOriginalValue).ToString()) == DateTime.MaxValue.ToString());
                        }
                        break;
                    case "INTEGER":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt16(sOriginalValue) == Int16.MaxValue);
                        }
                        break;
                    case "BYTE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            // BYTE values are compared as text: only the word NULL, in any letter
                            // case, counts as null.
                            IsNull = (sOriginalValue.ToString().ToUpper() == "NULL");
                        }
                        break;
                    case "DATE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = ((Convert.ToDateTime(sOriginalValue).ToString()) == DateTime.MaxValue.ToString());
                        }
                        break;
                    case "DOUBLE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToDouble(sOriginalValue) == Double.MaxValue);
                        }
                        break;
                    case "LONG":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToInt64(sOriginalValue) == long.MaxValue);
                        }
                        break;
                    case "SINGLE":
                        if (!(String.IsNullOrEmpty(Convert.ToString(sOriginalValue))))
                        {
                            IsNull = (Convert.ToSingle(sOriginalValue) == Single.MaxValue);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "CheckNull");
            }

        }


        /// <summary>
        /// Adds one changed property to Property for the first list-based Add overload. The
        /// comparison is an exact ordinal string match, so "1.0" to "1" counts as a change and an
        /// unchanged pair adds nothing. A per-property dialog appears only when bPrompted is set,
        /// the type requires audit, the original is not a null marker and bPromptOnces is false;
        /// otherwise the row is Silent with sDefaultReason or, when that is blank, the text
        /// Localize returns for "Audited in Silent mode".
        /// </summary>
        private void AddToTable(string sPropertyName, string PropertyType, string sOriginalValue, string sNewValue, bool bPrompted, bool bPromptOnces, string sDefaultReason, string UserIntial)
        {
            try
            {
                if (!(sOriginalValue.Equals(sNewValue)))
                {
                    CheckNull(sOriginalValue, PropertyType);
                    // The Add overload that calls this resets IsMultipleNull at its start. Once any
                    // null original is seen in that call, its prompt-once dialog depends on
                    // IsAuditFromNullTransition.
                    if (IsNull == true)
                    {
                        IsMultipleNull = true;
                    }
                    if ((IsNull == false) || (IsAuditFromNullTransition == true))
                    {

                        // The row is added before the dialog is shown. When the user cancels, the
                        // row is removed from Property again, and bDialogResult is false.
                        Property.Rows.Add();
                        Property.Rows[Property.Rows.Count - 1]["Property Name"] = sPropertyName;
                        Property.Rows[Property.Rows.Count - 1]["Property Type"] = sPropertyDataType;
                        Property.Rows[Property.Rows.Count - 1]["Old Value"] = sOriginalValue;
                        Property.Rows[Property.Rows.Count - 1]["New Value"] = sNewValue;
                        Property.Rows[Property.Rows.Count - 1]["Additional Info"] = "";
                        // A null-marker original never gets its own dialog, even with prompting
                        // on; it is recorded silently when null transitions are audited.
                        if ((bPrompted) && (IsAuditTrailRequired) && (IsNull == false) && (!bPromptOnces))
                        {

                            frmAuditDialog frmAuditdialog = new frmAuditDialog(sPropertyName, sObjectType, sOriginalValue, sNewValue, sObjectID, UserIntial);
                            frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                            if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                            {
                                bDialogResult = true;
                                sReason = frmAuditdialog.Reason;
                            }
                            else
                            {
                                bDialogResult = false;
                                Property.Rows.RemoveAt(Property.Rows.Count - 1);
                                return;
                            }

                            // Attended is set only after OK; a cancelled row has already been
                            // removed and returned above.
                            Property.Rows[Property.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        else
                        {
                            // Whitespace-only default reasons count as blank because of the Trim
                            // check.
                            if (sDefaultReason == "" || sDefaultReason.Trim().Length == 0)
                            {
                                sReason = Localize.GetLocalText(0, "Audited in Silent mode");
                            }
                            else
                            {
                                sReason = sDefaultReason;
                            }
                            bDialogResult = true;
                            Property.Rows[Property.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Silent");
                        }

                        // The reason also stays in the sReason field, where the prompt-once step
                        // may later overwrite it.
                        Property.Rows[Property.Rows.Count - 1]["Reason"] = sReason;

                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "AddToTable");
            }
        }

        #region "Normal changes and API changes"

        /// <summary>
        /// Used by the list CheckConfig and fills ObjectType and ObjectId. The row is built with
        /// NewRow and added only at the end, so a cancelled dialog leaves nothing in Property.
        /// Audit Type and the silent reason are plain texts here rather than Localize results, and
        /// the blank test is String.IsNullOrEmpty, so a default reason of spaces is kept as given.
        /// </summary>
        private void AddToTable(string sObjectType, string sObjectId, string sPropertyName, string PropertyType, string sOriginalValue, string sNewValue, bool bPrompted, bool bPromptOnces, string sDefaultReason, string UserIntial)
        {
            try
            {
                if (!(sOriginalValue.Equals(sNewValue)))
                {
                    CheckNull(sOriginalValue, PropertyType);

                    if (IsNull == true)
                    {
                        IsMultipleNull = true;
                    }
                    if ((IsNull == false) || (IsAuditFromNullTransition == true))
                    {
                        DataRow dtRowAudit = Property.NewRow();
                        dtRowAudit["ObjectType"] = sObjectType;
                        dtRowAudit["ObjectId"] = sObjectId;
                        dtRowAudit["Property Name"] = sPropertyName;
                        dtRowAudit["Property Type"] = sPropertyDataType;
                        dtRowAudit["Old Value"] = sOriginalValue;
                        dtRowAudit["New Value"] = sNewValue;
                        dtRowAudit["Additional Info"] = "";
                        if ((bPrompted) && (IsAuditTrailRequired) && (IsNull == false) && (!bPromptOnces))
                        {
                            frmAuditDialog frmAuditdialog = new frmAuditDialog(sPropertyName, sObjectType, sOriginalValue, sNewValue, sObjectID, UserIntial);
                            frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                            if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                            {
                                bDialogResult = true;
                                sReason = frmAuditdialog.Reason;
                            }
                            else
                            {
                                bDialogResult = false;
                                return;
                            }
                            dtRowAudit["Audit Type"] = "Attended";
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(sDefaultReason))
                            {
                                sReason = "Audited in Silent mode";
                            }
                            else
                            {
                                sReason = sDefaultReason;
                            }
                            bDialogResult = true;
                            dtRowAudit["Audit Type"] = "Silent";
                        }
                        dtRowAudit["Reason"] = sReason;
                        // Rows.Add happens only here, after the reason is known.
                        Property.Rows.Add(dtRowAudit);
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName,
                                    Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName,
                                    "LwAuditFactory.cs", "AddToTable");
            }
        }
        #endregion "Normal changes and API changes"


        /// <summary>
        /// Used by the single-property Add with a connection string and by PerformAuditTrail. It
        /// follows the 8-argument overload, including removing the row on cancel, but does not set
        /// Additional Info; ConnectionString is used only for the error log, and ObjectID and
        /// ObjectType are left to the caller.
        /// </summary>
        private void AddToTable(string sPropertyName, string PropertyType, string sOriginalValue, string sNewValue, bool bPrompted, bool bPromptOnces, string sDefaultReason, string UserIntial, string ConnectionString)
        {
            try
            {
                if (!(sOriginalValue.Equals(sNewValue)))
                {
                    CheckNull(sOriginalValue, PropertyType);

                    if (IsNull == true)
                    {
                        IsMultipleNull = true;
                    }
                    if ((IsNull == false) || (IsAuditFromNullTransition == true))
                    {

                        Property.Rows.Add();
                        Property.Rows[Property.Rows.Count - 1]["Property Name"] = sPropertyName;
                        Property.Rows[Property.Rows.Count - 1]["Property Type"] = sPropertyDataType;
                        Property.Rows[Property.Rows.Count - 1]["Old Value"] = sOriginalValue;
                        Property.Rows[Property.Rows.Count - 1]["New Value"] = sNewValue;
                        if ((bPrompted) && (IsAuditTrailRequired) && (IsNull == false) && (!bPromptOnces))
                        {

                            frmAuditDialog frmAuditdialog = new frmAuditDialog(sPropertyName, sObjectType, sOriginalValue, sNewValue, sObjectID, UserIntial);
                            frmAuditdialog.AuditTrailCancelButtonVisible = AuditTrailCancelButtonVisible;

                            if (frmAuditdialog.ShowDialog() == DialogResult.OK)
                            {
                                bDialogResult = true;
                                sReason = frmAuditdialog.Reason;
                            }
                            else
                            {
                                bDialogResult = false;
                                // Removing the just-added row on cancel lets PerformAuditTrail see
                                // that the row count did not grow.
                                Property.Rows.RemoveAt(Property.Rows.Count - 1);
                                return;
                            }

                            Property.Rows[Property.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Attended");
                        }
                        else
                        {
                            if (sDefaultReason == "" || sDefaultReason.Trim().Length == 0)
                            {
                                sReason = Localize.GetLocalText(0, "Audited in Silent mode");
                            }
                            else
                            {
                                sReason = sDefaultReason;
                            }

                            bDialogResult = true;
                            Property.Rows[Property.Rows.Count - 1]["Audit Type"] = Localize.GetLocalText(0, "Silent");

                        }

                        Property.Rows[Property.Rows.Count - 1]["Reason"] = sReason;
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex.Message.ToString(), Error.SECURITY_LEVEL.None.ToString(),
                                    Error.LOG_TYPE.Transact.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                                    Assembly.GetExecutingAssembly().FullName, "LwAuditFactory.cs", "AddToTable", ConnectionString);
            }
        }

        /// <summary>
        /// Nested enum of 24 object-type names numbered from 0 in declaration order, so SAMPLE is 0
        /// and CONTAINER is 23; inserting a member shifts the numbers of those after it.
        /// </summary>
        public enum ObjectTypeEnum
        {
            SAMPLE
            , ANALYSIS
            , ANALYTE
            , LOCATIONCODE
            , SEEDREG
            , SEEDFEE
            , FEEDREG
            , FEEDTONN
            , FERTREG
            , FERTTONN
            , PERMIT
            , DISCHARGE
            , PARAMETER
            , CONTROL
            , DMR_SETUP
            , OTHER
            , PURCHASEREQUISITION
            , ITEM
            , INVENTORY
            , VENDOR
            , TESTKITUSAGERULE
            , CINV_STORAGELOCATION
            , TEST_KIT
            , CONTAINER
        }

        /// <summary>
        /// Nested enum whose first fourteen names match the type strings handled by
        /// SetNullvalueTodefault and CheckNull; the fifteenth, TEXT, is listed in neither switch,
        /// and CheckNull leaves IsNull false for it.
        /// </summary>
        public enum PropertyDataTypeEnum
        {
            STRING
            , CHAR
            , FLOAT
            , DECIMAL
            , INT
            , INT16
            , INT32
            , INT64
            , DATETIME
            , BYTE
            , DATE
            , DOUBLE
            , LONG
            , SINGLE
            , TEXT
        }
    }

}
