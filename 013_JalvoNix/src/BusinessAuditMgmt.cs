using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using LWPlatform;
using AlveRo;

namespace JalvoNix
{
    /// <summary>
    /// Collects field changes for one or more objects and writes them to the audit trail in one of
    /// three ways: silent, interactive with a reason dialog, or in the background for web callers.
    /// The list persists across calls until ClearAuditPropertyList is called, so reusing an
    /// instance without clearing writes earlier changes again.
    /// </summary>
    public class BusinessAuditMgmt
    {
        #region "Private Member Variables"
        /// <summary>
        /// Property Audit List
        /// </summary>
        private List<AuditProperty> auditPropertyList = new List<AuditProperty>();


        /// <summary>
        /// Audit Property
        /// </summary>
        private AuditProperty theAuditProperty;
        #endregion

        #region "Public Properties"
        /// <summary>
        /// Get the Audit List
        /// </summary>
        public List<AuditProperty> GetAuditPropertyList
        {
            // Returns the live list rather than a copy, so changes made by callers affect what the
            // next audit writes.
            get { return auditPropertyList; }
        }
        #endregion

        #region "Public Methods"

        /// <summary>
        /// Add Audit Property to the List
        /// </summary>
        /// <param name="propertyName">The Property name</param>
        /// <param name="dataType">The Property Data Type</param>
        /// <param name="originalValue">The original value</param>
        /// <param name="newValue">The New value</param>
        /// <param name="objectType">Object Type</param>
        /// <param name="objectID">Object Name or Object Key</param>
        public void AddToAuditPropertyList(string propertyName, LWAuditFactory.PropertyDataTypeEnum dataType, string originalValue, string newValue, string objectType, string objectID)
        {
            // A new AuditProperty is built on every call, so entries already in the list are never
            // overwritten.
            theAuditProperty = new AuditProperty();
            theAuditProperty.PropertyName = propertyName;
            theAuditProperty.DataType = dataType;
            theAuditProperty.OriginalValue = originalValue;
            theAuditProperty.NewValue = newValue;
            theAuditProperty.ObjectType = objectType;
            theAuditProperty.ObjectId = objectID;
            auditPropertyList.Add(theAuditProperty);
        }

        /// <summary>
        /// Added Overloaded functions to Add Audit Property to the List
        /// </summary>
        /// <param name="propertyName">The Property name</param>
        /// <param name="dataType">The Property Data Type</param>
        /// <param name="originalValue">The original value</param>
        /// <param name="newValue">The New value</param>
        /// <param name="objectType">Object Type</param>
        /// <param name="objectID">Object Name or Object Key</param>
        /// <param name="localValid"> uses the local validity and adds to the audit property list if its not valid</param>
        public void AddToAuditPropertyList(string propertyName, LWAuditFactory.PropertyDataTypeEnum dataType, string originalValue, string newValue, string objectType, string objectID, bool localValid)
        {
            // When localValid is true, an entry is added only if the value actually changed. When
            // it is false, the entry is always added, even if the old and new values are equal.
            if (localValid == true)
            {
                // This is an ordinal string comparison. "1" and "1.0" count as different, and null
                // against an empty string also counts as a change.
                if (originalValue != newValue)
                {
                    AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
                }

            }
            else
            {
                AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
            }
        }

        /// <summary>
        /// Added Overloaded function and added additional parameter to Add Audit Property to the List
        /// </summary>
        /// <param name="propertyName">The Property name</param>
        /// <param name="dataType">The Property Data Type</param>
        /// <param name="originalValue">The original value</param>
        /// <param name="newValue">The New value</param>
        /// <param name="objectType">Object Type</param>
        /// <param name="objectID">Object Name or Object Key</param>
        /// <param name="localValid"> uses the local validity and adds to the audit property list if its not valid</param>
        /// <param name="auditfromnull">State based Queries: Audit Is from Null required added</param>
        public void AddToAuditPropertyListNoFromNull(string propertyName,
            LWAuditFactory.PropertyDataTypeEnum dataType,
            string originalValue, string newValue, string objectType, string objectID, bool localValid, bool auditfromnull)
        {
            // Same gate as the localValid overload. In addition, when auditfromnull is false, a
            // change away from an "empty" original value is dropped, so setting a field for the
            // first time leaves no audit entry.
            if (localValid == true)
            {
                if (originalValue != newValue)
                {
                    if (auditfromnull == false)
                    {
                        // Data types other than String, Integer and DateTime fall through every
                        // branch here and are never added while auditfromnull is false.
                        if (dataType == LWAuditFactory.PropertyDataTypeEnum.STRING)
                        {
                            if (!String.IsNullOrEmpty(originalValue))
                            {
                                AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
                            }
                        }
                        else if (dataType == LWAuditFactory.PropertyDataTypeEnum.INT)
                        {
                            if (!String.IsNullOrEmpty(originalValue))
                            {
                                AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
                            }
                        }
                        else if (dataType == LWAuditFactory.PropertyDataTypeEnum.DATETIME)
                        {
                            // For DateTime, "empty" means this exact formatted text rather than
                            // null or an empty string. It must match the string the caller
                            // produces, including culture and format, or the change will be
                            // audited.
                            if (originalValue != "12/30/1899 12:00:00 AM")
                            {
                                AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
                            }
                        }
                    }
                    else
                    {
                        AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
                    }



                }

            }
            else
            {
                AddToAuditPropertyList(propertyName, dataType, originalValue, newValue, objectType, objectID);
            }
        }

        /// <summary>
        /// Perform the actual audit with silent mode
        /// </summary>
        /// <returns>Audit success/failure</returns>
        public bool PerformAudit()
        {
            // The result stays true when the list is empty, so "nothing to audit" reports success.
            bool returnVal = true;
            try
            {
                if (auditPropertyList.Count > 0)
                {
                    LWAuditFactory theFactory = new LWAuditFactory();
                    // Any exception from the factory is swallowed, and only the false return
                    // signals the failure. The list is not cleared here on success or on failure.
                    theFactory.Add(auditPropertyList, false, false, LogonInfo.UserInitials.ToUpper());
                    returnVal = true;
                }
            }
            catch
            {
                returnVal = false;
            }
            return returnVal;
        }
        /// <summary>
        /// Perform the actual audit by showing the dialog
        /// </summary>
        /// <returns>audit success/failure</returns>
        public bool PerformAuditWithDialog()
        {
            // Starts as false, so a cancelled dialog returns false and nothing is written. An
            // empty list also returns false, unlike PerformAudit, which returns true in that case.
            bool returnVal = false;
            try
            {
                if (auditPropertyList.Count > 0)
                {
                    LWAuditFactory theFactory = new LWAuditFactory();
                    DataTable ObjectTable = theFactory.Add(auditPropertyList, LogonInfo.UserInitials.ToUpper(), null);
                    // When the factory returns no rows, there is nothing to ask the user about, so
                    // the method succeeds without showing the dialog.
                    if (ObjectTable.Rows.Count == 0)
                        returnVal = true;
                    else
                    {
                        // This is a modal Windows Forms dialog, so the method must run on a UI
                        // thread.
                        frmAuditDialog theDialog = new frmAuditDialog(ObjectTable, LogonInfo.UserInitials.ToUpper());
                        if (theDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            for (int rowIndex = 0; rowIndex < ObjectTable.Rows.Count; rowIndex++)
                            {
                                // One reason typed by the user is applied to every row, across all
                                // objects in the batch.
                                ObjectTable.Rows[rowIndex]["Reason"] = theDialog.Reason;
                                ObjectTable.Rows[rowIndex]["Audit Type"] = "Interactive";
                            }
                            // The audit rows are written when the LWAudit object is constructed;
                            // the instance itself is not used afterwards.
                            LWAudit theAudit = new LWAudit(ObjectTable, LogonInfo.UserInitials.ToUpper());
                            returnVal = true;
                        }
                    }
                }
            }
            catch
            {
                returnVal = false;
            }
            return returnVal;
        }
        /// <summary>
        /// Perform the actual audit for the Web in the Background without any user interaction
        /// </summary>
        /// <param name="strReason">Reason to audit</param>
        /// <param name="strAuditType">Created or Modified</param>
        /// <param name="dtLWObjects">datatable of LWObjects</param>
        /// <returns>returns false or true</returns>
        public bool PerformAuditForWeb(string strReason, string strAuditType, DataTable dtLWObjects = null)
        {
            bool returnVal = true;
            try
            {
                if (auditPropertyList.Count > 0)
                {
                    LWAuditFactory theFactory = new LWAuditFactory();
                    // Passing dtLWObjects lets the caller supply the object table the factory
                    // should use. If it is null, the same factory path as the dialog version runs.
                    DataTable ObjectTable = theFactory.Add(auditPropertyList, LogonInfo.UserInitials.ToUpper(), dtLWObjects);
                    // The loop is one-based with rowIndex - 1, so it visits rows 0 through
                    // Count-1. For example, with 3 rows it touches indexes 0, 1 and 2.
                    for (int rowIndex = 1; rowIndex <= ObjectTable.Rows.Count; rowIndex++)
                    {
                        ObjectTable.Rows[rowIndex - 1]["Reason"] = strReason;
                        ObjectTable.Rows[rowIndex - 1]["Audit Type"] = strAuditType;
                    }
                    // ObjectTable has already been dereferenced by Rows.Count above, so a null
                    // table throws before reaching here and lands in the catch, which returns
                    // false.
                    if (ObjectTable != null)
                    {
                        LWAudit theAudit = new LWAudit(ObjectTable, LogonInfo.UserInitials.ToUpper());
                    }

                    returnVal = true;
                }
            }
            catch
            {
                returnVal = false;
            }
            return returnVal;
        }


        /// <summary>
        /// Perform the actual audit for the Web in the Background without any user interaction
        /// </summary>
        /// <param name="lstAuditReasons">Reasons to audit keyed by object id</param>
        /// <param name="strAuditType">Created or Modified</param>
        /// <returns>returns false or true</returns>
        public bool PerformAuditForWeb(SortedList lstAuditReasons, string strAuditType)
        {
            bool returnVal = true;

            try
            {
                if (auditPropertyList.Count > 0)
                {
                    LWAuditFactory theFactory = new LWAuditFactory();
                    DataTable ObjectTable = theFactory.Add(auditPropertyList, LogonInfo.UserInitials.ToUpper(), null);
                    string sObjectId = string.Empty;
                    for (int rowIndex = 1; rowIndex <= ObjectTable.Rows.Count; rowIndex++)
                    {
                        sObjectId = ObjectTable.Rows[rowIndex - 1]["ObjectId"].ToString();
                        // The SortedList indexer returns null for a missing key. The keys must be
                        // strings that compare equal to the ObjectId text, or every row becomes
                        // Silent.
                        if (lstAuditReasons[sObjectId] != null)
                        {
                            ObjectTable.Rows[rowIndex - 1]["Reason"] = lstAuditReasons[sObjectId].ToString();
                            ObjectTable.Rows[rowIndex - 1]["Audit Type"] = strAuditType;
                        }
                        else
                        {
                            // IF there is no Audit row, jus make it to Silent. - No reason will be saved as well.
                            ObjectTable.Rows[rowIndex - 1]["Audit Type"] = "Silent";
                        }
                    }
                    if (ObjectTable != null)
                    {
                        LWAudit theAudit = new LWAudit(ObjectTable, LogonInfo.UserInitials.ToUpper());
                    }

                    returnVal = true;
                }
            }
            catch
            {
                returnVal = false;
            }
            return returnVal;
        }

        /// <summary>
        /// Checks if the configurations are set and allowed for checking the audit trail.
        /// </summary>
        public static void CheckConfig(string strObjectType, Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection, out bool blnIsAuditTrailRequired, out bool blnIsAuditFromNullTransition)
        {
            string strCommand = string.Empty;
            string strWherClause = "";
            string strObjType;
            bool blnIsAudit = false;
            bool blnIsTransition = false;

            // The out values are set to false up front, so a missing LWObjects row, or an
            // exception, leaves both flags false.
            blnIsAuditTrailRequired = blnIsAudit;
            blnIsAuditFromNullTransition = blnIsTransition;

            // Object types can arrive as "Type|extra". Only the part before the first '|' is
            // looked up. For example, "Sample|123" is looked up as "Sample".
            if (strObjectType.Contains("|"))
            {
                strObjType = strObjectType.Split('|')[0];
            }
            else
            {
                strObjType = strObjectType;
            }
            strWherClause = strWherClause + " Object_Name={0}";

            try
            {
                strCommand = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction from LWObjects where " + strWherClause;
                // The connection passed in is replaced with a new one from LogonInfo, so the
                // argument's value is never used for this query.
                theConnection = LogonInfo.CreateDatabase();
                // The object name is bound as a parameter; the only thing formatted into the SQL
                // text is the parameter name.
                DbCommand theCommand = theConnection.GetSqlStringCommand(string.Format(strCommand, theConnection.BuildParameterName("ObjectName")));
                theConnection.AddInParameter(theCommand, "ObjectName", DbType.String, strObjType.Trim());
                DataSet theFacilityDataSet = theConnection.ExecuteDataSet(theCommand);
                if (theFacilityDataSet != null && theFacilityDataSet.Tables[0].Rows.Count > 0)
                {
                    // Only exactly 1 counts as true. A DBNull value is read as false.
                    blnIsAudit = !(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_Trail_Required"] is DBNull) && Convert.ToInt32(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_Trail_Required"]) == 1 ? true : false;
                    blnIsTransition = !(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"] is DBNull) && Convert.ToInt32(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"]) == 1 ? true : false;
                }
                blnIsAuditTrailRequired = blnIsAudit;
                blnIsAuditFromNullTransition = blnIsTransition;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if the configurations are set and allowed for checking the audit trail.
        /// </summary>
        public static void CheckConfigWithReason(string strObjectType, Microsoft.Practices.EnterpriseLibrary.Data.Database theConnection,
            out bool blnIsAuditTrailRequired, out bool blnIsAuditFromNullTransition, out bool blnDisplaAuditReason)
        {
            string strCommand = string.Empty;
            string strWherClause = "";
            string strObjType;
            bool blnIsAudit = false;
            bool blnIsTransition = false;
            bool blnIsAuditReason = false;

            blnIsAuditTrailRequired = blnIsAudit;
            blnIsAuditFromNullTransition = blnIsTransition;
            blnDisplaAuditReason = blnIsAuditReason;

            if (strObjectType.Contains("|"))
            {
                strObjType = strObjectType.Split('|')[0];
            }
            else
            {
                strObjType = strObjectType;
            }
            strWherClause = strWherClause + " Object_Name={0}";

            try
            {
                strCommand = "Select Is_Audit_Trail_Required,Object_Name,Is_Audit_From_Null_Transaction,Display_Audit_Reason from LWObjects where " + strWherClause;
                theConnection = LogonInfo.CreateDatabase();
                DbCommand theCommand = theConnection.GetSqlStringCommand(string.Format(strCommand, theConnection.BuildParameterName("ObjectName")));
                theConnection.AddInParameter(theCommand, "ObjectName", DbType.String, strObjType.Trim());
                DataSet theFacilityDataSet = theConnection.ExecuteDataSet(theCommand);
                if (theFacilityDataSet != null && theFacilityDataSet.Tables[0].Rows.Count > 0)
                {
                    blnIsAudit = !(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_Trail_Required"] is DBNull) && Convert.ToInt32(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_Trail_Required"]) == 1 ? true : false;
                    blnIsTransition = !(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"] is DBNull) && Convert.ToInt32(theFacilityDataSet.Tables[0].Rows[0]["Is_Audit_From_Null_Transaction"]) == 1 ? true : false;
                    // The Display_Audit_Reason column must exist in LWObjects, or this query
                    // throws and the exception propagates to the caller.
                    blnIsAuditReason = !(theFacilityDataSet.Tables[0].Rows[0]["Display_Audit_Reason"] is DBNull) && Convert.ToInt32(theFacilityDataSet.Tables[0].Rows[0]["Display_Audit_Reason"]) == 1 ? true : false;
                }
                blnIsAuditTrailRequired = blnIsAudit;
                blnIsAuditFromNullTransition = blnIsTransition;
                blnDisplaAuditReason = blnIsAuditReason;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Clear The Audit List
        /// </summary>
        public void ClearAuditPropertyList()
        {
            try
            {
                // Clears the list in place, so references obtained earlier through
                // GetAuditPropertyList see the list become empty.
                if (auditPropertyList != null)
                {
                    auditPropertyList.Clear();
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
