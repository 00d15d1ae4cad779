/*
 * Reads and writes rows of the SYSMGR settings table, keyed by SYSMGROPT, and answers ownership
 * and privilege questions from URESOURCE, FILEOBJMGMT, DATASTORE, OGROUPS and SAMPLE. Every public
 * method is static and takes an Enterprise Library Database, builds its SQL as text, and doubles
 * single quotes in values through EscapeSqlValue or an inline Replace. Boolean switches live in
 * SYSMGRBVAL, where the text "-1" means on. IsReportLaunchingAvail combines the ownership helpers:
 * it checks the ownership flag first, then super-owner membership, then the group owners. Login
 * batch names follow one rule: SYSMGR holds the next name to hand out, and a new name is built
 * from SAMPLE when the stored one is not from today. Group IDs are computed by GetNextGroupID
 * without being saved, so the caller must then store the counter with SetNextGroupID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    /// <summary>
    /// Nothing is cached between calls, so each call queries the database again and sees any
    /// changes made since the last call.
    /// </summary>
    public class SysMgrSettings
    {
        /// <summary>
        /// Decides whether one owner group name grants access. A blank name means the item has no
        /// owner group, so the answer depends on the ownership mode: false under pessimistic
        /// ownership and true under optimistic. A non-blank name grants access only when
        /// userGroupList contains it with the same casing, because List.Contains compares strings
        /// ordinally.
        /// </summary>
        public static bool IsGroupOwnershipAvail(string userGroupName, List<string> userGroupList, Database theConnection, OwnershipObject objType)
        {
            bool retVal = false;
            // The pessimistic lookup runs only on this branch. A blank name therefore costs one
            // extra query, and userGroupList is not read for it.
            if (string.IsNullOrEmpty(userGroupName))
            {
                if (IsOwnershipPessimistic(theConnection, objType))
                {
                    retVal = false;
                }
                else
                {
                    retVal = true;
                }
            }
            else if (!string.IsNullOrEmpty(userGroupName) && userGroupList.Contains(userGroupName))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Reads the ownership on/off switch for one object type. DEFAULT maps to the OWNERON
        /// option; any other member becomes its enum name, upper-cased, with _OWNERSHIP_ACTIVE
        /// appended. Only a stored value whose text is exactly "-1" counts as on. A missing row
        /// (null from ExecuteScalar), DBNull (empty text), 0 or 1 all give false.
        /// </summary>
        public static bool IsOwnershipFlagOn(Database theConnection, OwnershipObject objType)
        {
            bool retVal = false;
            string ownershipFalg = "";

            if (objType == OwnershipObject.DEFAULT)
            {
                ownershipFalg = "OWNERON";
            }
            else
            {
                ownershipFalg = objType.ToString().ToUpper() + "_OWNERSHIP_ACTIVE";
            }

            object resVal = theConnection.ExecuteScalar(System.Data.CommandType.Text, "SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = '"+ EscapeSqlValue(ownershipFalg) +"'");
            if (resVal != null)
            {
                if (resVal.ToString() == "-1")
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Counts the URESOURCE rows that link the user to the SUPER_OWNER group membership. The
        /// result is true only when the count is exactly 1, so a user with no such row, or with two
        /// identical rows, is not a super owner.
        /// </summary>
        public static bool IsUserSuperOwner(string userNumber, Database theConnection)
        {
            bool retVal = false;            
            object resVal = theConnection.ExecuteScalar(System.Data.CommandType.Text, "SELECT COUNT(*) FROM URESOURCE WHERE URTYPE = 'OGRPMEMB'  AND URVALUE = 'SUPER_OWNER' AND UNUMBER ='" + EscapeSqlValue(userNumber) + "'");
            if (resVal != null)
            {
                if (resVal.ToString() == "1")
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        public static bool IsUserSuperOwner( Database theConnection)
        {
            // Takes the user ID from LogonInfo, so the answer is always for the logged-on session
            // user.
            return IsUserSuperOwner(LWPlatform.LogonInfo.UserID.ToString(),theConnection);
        }

        //Wrapper function to simply check if the ownership is optimistic or pessimistic - Need not depend on whether ownership flag is on or off
        public static bool IsOwnershipPessimistic(Database theConnection, OwnershipObject objType)
        {
            // Reads the pessimistic-mode switch in the same way IsOwnershipFlagOn reads the active
            // switch. DEFAULT maps to OWNERPESSIMISTIC, and other types map to their upper-cased
            // name plus _OWNERSHIP_PESSIMISTIC. A missing row leaves the result false, so a type
            // with no setting behaves as optimistic, and IsGroupOwnershipAvail then lets items
            // with no owner group through.
            bool retVal = false;
            string ownership = "";


            if (objType == OwnershipObject.DEFAULT)
            {
                ownership = "OWNERPESSIMISTIC";
            }
            else
            {
                ownership = objType.ToString().ToUpper() + "_OWNERSHIP_PESSIMISTIC";
            }

            object resVal = theConnection.ExecuteScalar(System.Data.CommandType.Text, "SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = '"+ EscapeSqlValue(ownership) +"'");
            if (resVal != null)
            {
                if (resVal.ToString() == "-1")
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            return retVal;

        }
        public static bool IsSateMgmtFlagOn(Database theConnection)
        {
            // Unlike the other flag readers, this one converts the value to an integer before
            // comparing it with -1. A DBNull value has empty text that Convert.ToInt32 cannot
            // parse, so it lands in the catch below and reads as off, as does a non-numeric value.
            bool retVal = false;

            try
            {
                string cmdText = "SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT = 'STATE_MGMT_ON'";
                object resVal = theConnection.ExecuteScalar(System.Data.CommandType.Text, cmdText);
                if (resVal != null)
                {
                    if (Convert.ToInt32(resVal.ToString()) == -1)
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else
                {
                    retVal = false;  //If flag value is missing don't show state managment
                }
            }
            catch(Exception ex)
            {
                retVal = false; //To handle databases where the state management tables are not present
            }
           
            return retVal;
        }

        /// <summary>
        /// Check Whether user has read permission for report or not.
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="theConnection"></param>
        /// <returns></returns>

        public static bool IsReportLaunchingAvail(string reportName, string fullPath, Database theConnection, LWObjects theLWObj, OwnershipObject objType)
        {
            // Looks up FILEOBJMGMT by an exact OBJECTFILESPEC match on reportName and reads only
            // the first matching row. Access needs two things. The first is ownership, which is
            // granted outright when the ownership flag is off, granted to super owners, or granted
            // to members of the write owner group FOWNER or the read owner group FREADOWNER. The
            // second is a managed file, meaning FILECHECKSUM and FILEOBJECTTYPE are both
            // non-empty. Whenever the result is false, a warning box shows the text gathered in
            // theErrorMessage.
            bool retVal = false;
            StringBuilder theErrorMessage = new StringBuilder();
            try
            {
                // With a null connection or an empty reportName, every check is skipped. The
                // result stays false, so the warning box appears with no text appended.
                if (theConnection != null)
                {
                    if (!string.IsNullOrEmpty(reportName))
                    {
                        using (DataSet theDataSet = theConnection.ExecuteDataSet(System.Data.CommandType.Text, "SELECT OBJECTFILESPEC,FREADOWNER,FOWNER,FILEOBJECTTYPE,FILECHECKSUM,OBJECTTYPE FROM FILEOBJMGMT WHERE OBJECTFILESPEC = '" + EscapeSqlValue(reportName) + "'"))
                        {
                            // When no row matches, the item is not registered for management, and
                            // the message asks for re-approval instead of reporting a permission
                            // problem.
                            if (theDataSet != null && theDataSet.Tables[0].Rows.Count > 0)
                            {
                                bool ownershipAvail = false;
                                if (SysMgrSettings.IsOwnershipFlagOn(theConnection, objType))
                                {
                                    // A super owner skips the group checks and goes straight to
                                    // the managed-file test.
                                    if (SysMgrSettings.IsUserSuperOwner(theConnection))
                                    {
                                        ownershipAvail = true;
                                    }
                                    else
                                    {
                                        List<string> userGroupsList = new List<string>();
                                        // The group list is fetched for the logged-on user from
                                        // LogonInfo, not for a user passed in.
                                        CommonFunctions theCommonFun = new CommonFunctions(theConnection);
                                        userGroupsList = theCommonFun.GetUserGroupList(LWPlatform.LogonInfo.UserID);
                                        // An empty group list leaves ownershipAvail false, so a
                                        // user in no group is refused, even for an item with no
                                        // owner group.
                                        if (userGroupsList.Count > 0)
                                        {
                                            //Write access or read access to the report                                                       
                                            ownershipAvail = (IsGroupOwnershipAvail(theDataSet.Tables[0].Rows[0]["FOWNER"].ToString(), userGroupsList, theConnection, objType) || IsGroupOwnershipAvail(theDataSet.Tables[0].Rows[0]["FREADOWNER"].ToString(), userGroupsList, theConnection, objType));
                                        }
                                    }
                                }
                                else
                                {
                                    ownershipAvail = true;
                                }
                                if (ownershipAvail) // If user has read or write access to report then only proceed. Otherwise show warning msg
                                {
                                    // A DBNull column also counts as blank here, because its
                                    // ToString is empty.
                                    if (!string.IsNullOrEmpty(theDataSet.Tables[0].Rows[0]["FILECHECKSUM"].ToString()) && !string.IsNullOrEmpty(theDataSet.Tables[0].Rows[0]["FILEOBJECTTYPE"].ToString()))
                                    {                                        
                                        if (theDataSet.Tables[0].Rows[0]["OBJECTTYPE"].ToString().ToUpper() == "CRYSTAL")
                                        {
                                            retVal = true;
                                        }
                                        else
                                        {
                                            retVal = true;
                                        }
                                    }
                                    else
                                    {
                                        //If checksum is empty or file object type is empty, file needs management and can't proceed
                                        BusinessStateMgmt.DoManualTransitionToDefaultState(theLWObj, theConnection);// Since the item is not managed, apply the state management
                                        // The manual state transition runs before this message is
                                        // added, so a refused unmanaged item still has its state
                                        // moved. If that call throws, the catch below leaves the
                                        // message empty.
                                        theErrorMessage.Append("Current\u00A0version\u00A0is\u00A0modified, needs\u00A0approval");
                                    } 
                                }
                                else
                                {
                                    theErrorMessage.Append(I18N.GetLocalText(12426,"You\u00A0do\u00A0not\u00A0have\u00A0permission\u00A0to\u00A0access\u00A0this\u00A0item")+I18N.GetLocalText(12402,"Please\u00A0contact\u00A0system\u00A0administrator"));                                             
                                }
                            }
                            else
                            {
                                theErrorMessage.Append(I18N.GetLocalText(12427, "Item\u00A0has\u00A0been\u00A0modified\u00A0after\u00A0last\u00A0approval")+ I18N.GetLocalText(12428, "It\u00A0must\u00A0be\u00A0re-approved\u00A0before\u00A0it\u00A0can\u00A0be\u00A0used"));
                            }
                        }
                    }
                }

            }
            catch 
            {
               // Any exception, whether from the query or from the ownership helpers, becomes
               // false. The warning then shows whatever text had been appended before the failure.
               retVal = false;
            }
            if (!retVal)
            {
                // MessageBox.Show is modal and blocks until the user closes it, so the method
                // returns only after the warning is dismissed.
                MessageBox.Show(theErrorMessage.ToString(), "PRILETOR Desktop - Security Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return retVal;   
        }

        public static string GetApplicationPrivilegeFor(Database theConnection, string appName)
        {

            // Looks up one application's privilege in the XML stored under CONFIG/DESKTOP/APPPRIVS
            // in DATASTORE. Each child of the first top-level node is an entry: its first
            // attribute is matched against appName, ignoring case, and its second attribute is the
            // privilege. The first matching entry wins. A null appName, a missing row, malformed
            // XML or no match all give an empty string.
            string userPrivilige = "";
            try
            {
                if ((appName != null))
                {

                    //Get privilodge details from here.
                    object appPrivilege = theConnection.ExecuteScalar(System.Data.CommandType.Text, CommonFunctions.GetCommandString("SELECT DATA FROM DATASTORE WHERE KEY1 = 'CONFIG' AND KEY2 = 'DESKTOP' AND KEY3 ='APPPRIVS'"));
                    
                    if (appPrivilege != null)
                    {
                        string strAppPriv = appPrivilege.ToString();
                        XmlDocument xdoc = new XmlDocument();//create xml.
                        XmlNode root = xdoc.CreateNode(XmlNodeType.Element, "PRIVILEGE", "");
                        // Setting InnerXml on a detached element parses the stored text as a
                        // fragment. Only ChildNodes[0] is read afterwards, so any later top-level
                        // nodes are ignored.
                        root.InnerXml = strAppPriv;
                        if (root.HasChildNodes)
                        {
                            XmlNode mainNode = root.ChildNodes[0];
                            if (mainNode.HasChildNodes)
                            {
                                for (int i = 0; i < mainNode.ChildNodes.Count; i++)
                                {
                                    try
                                    {
                                        XmlNode curNode = mainNode.ChildNodes[i];
                                        // Attributes are taken by position, not by name, so
                                        // attribute order matters. For example, with appName
                                        // "desk", an entry <APP name="DESK" priv="RW"/> returns
                                        // "RW". An entry with fewer than two attributes, or a text
                                        // node whose Attributes is null, throws here, and the
                                        // inner catch skips it.
                                        if (curNode.Attributes[0].Value.ToUpper() == appName.ToUpper())
                                        {
                                            userPrivilige = curNode.Attributes[1].Value;
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                        //Node not available. hence continuing for other nodes without throwing any exception
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                userPrivilige = "";
            }
            return userPrivilige;
        }

        /// <summary>
        /// To get the List of available groups defined in the OGROUPS table.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns>list of group</returns>
        public static List<string> GetGroupList(Database theConnection)
        {
            // Returns every GROUPNAME in OGROUPS in the order the database returns them.
            // Duplicates are kept, and a DBNull name becomes an empty string. A null connection
            // gives an empty list, and query errors are rethrown to the caller.
            List<string> retList = new List<string>();
            try
            {
                if (theConnection != null)
                {
                    using (DataSet ds = theConnection.ExecuteDataSet(System.Data.CommandType.Text, CommonFunctions.GetCommandString("SELECT GROUPNAME FROM OGROUPS")))
                    {
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            //Data is avaialble. get all the values. 
                            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                            {
                                retList.Add(ds.Tables[0].Rows[i][0].ToString());
                            }
                        }
                    }

                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return retList;
        }

        /// <summary>
        /// This function returs the default logpriority.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static int GetloginPriority(Database theConnection)
        {
            // Returns SYSMGRLVAL of LOGIN_PRIORITY as an int, defaulting to 1 when the connection
            // is null or the row is missing. A DBNull or non-numeric value makes Convert.ToInt32
            // throw, and that exception reaches the caller.
            int defLogPriority = 1;

            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_PRIORITY'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr));
                    if (priValue != null)
                    {
                        defLogPriority = Convert.ToInt32(priValue);
                    }
                    else
                    {
                        defLogPriority = 1;
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }

            return defLogPriority;
        }

        /// <summary>
        /// Same as the overload above, except that databaseType is also passed to
        /// CommonFunctions.GetCommandString when the SQL text is prepared.
        /// </summary>
        public static int GetloginPriority(Database theConnection, string databaseType)
        {
            int defLogPriority = 1;

            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_PRIORITY'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr,databaseType));
                    if (priValue != null)
                    {
                        defLogPriority = Convert.ToInt32(priValue);
                    }
                    else
                    {
                        defLogPriority = 1;
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }

            return defLogPriority;
        }

        /// <summary>
        /// This function returns the initial login status.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static string GetInitialLoginStatus(Database theConnection)
        {
            // Returns the SYSMGRVAL text of LOGIN_INITIAL_STATUS, or "2" when the connection is
            // null or no row exists. A DBNull value comes back as an empty string, not as "2",
            // because only a null result falls back to the default.
            string status = "2";

            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_INITIAL_STATUS'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr));
                    if (priValue != null)
                    {
                        status = priValue.ToString();
                    }
                    else
                    {
                        status = "2";
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }

            return status;
        }

        /// <summary>
        /// Same lookup as above, with databaseType also passed to CommonFunctions.GetCommandString.
        /// </summary>
        public static string GetInitialLoginStatus(Database theConnection, string databaseType)
        {
            string status = "2";

            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_INITIAL_STATUS'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr,databaseType));
                    if (priValue != null)
                    {
                        status = priValue.ToString();
                    }
                    else
                    {
                        status = "2";
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }

            return status;
        }

        /// <summary>
        /// This function returns the Login department setting flag.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static string GetLoginDept(Database theConnection)
        {
            // Returns the SYSMGRVAL text of LOGIN_DEPT. A null connection, a missing row and a
            // DBNull value all yield an empty string, so a caller cannot tell them apart.
            string dept = "";
            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_DEPT'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr));
                    if (priValue != null)
                    {
                        dept = priValue.ToString();
                    }
                    else
                    {
                        dept = "";
                    }
                }
            }
            catch(Exception th)
            {
                throw th;
            }
            return dept;
        }

        /// <summary>
        /// Same lookup as above, with databaseType also passed to CommonFunctions.GetCommandString.
        /// </summary>
        public static string GetLoginDept(Database theConnection, string databaseType)
        {
            string dept = "";
            try
            {
                if (theConnection != null)
                {
                    string commandStr = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGIN_DEPT'";
                    object priValue = theConnection.ExecuteScalar(CommandType.Text, CommonFunctions.GetCommandString(commandStr,databaseType));
                    if (priValue != null)
                    {
                        dept = priValue.ToString();
                    }
                    else
                    {
                        dept = "";
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return dept;
        }


        /// <summary>
        /// This function returns the LoginBatchIDFormat defined in Sysmgr table.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static string GetLoginBatchIDFormat(Database theConnection)
        {
            // Returns the LOGBATCHIDFORMAT text unchanged, or an empty string when it is unset.
            // This query is run directly, without CommonFunctions.GetCommandString.
            string retVal = "";
            try
            {
                if (theConnection != null)
                {
                    string recChain = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGBATCHIDFORMAT'";
                    object result = theConnection.ExecuteScalar(CommandType.Text, recChain);
                    if (result != null)
                    {
                        retVal = result.ToString();
                    }
                    else
                    {
                        retVal = "";
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return retVal;
        }

        /// <summary>
        /// This function returns the LoginBatchID defined in Sysmgr table.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static string GetLoginBatchID(Database theConnection)
        {
            // Returns the stored LOGINBATCHNAME as it is. Unlike GetLoginBatchIDByData, it neither
            // checks the name's date nor advances the counter.
            string retVal = "";
            try
            {
                if (theConnection != null)
                {
                    string recChain = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGINBATCHNAME'";
                    object result = theConnection.ExecuteScalar(CommandType.Text, recChain);
                    if (result != null)
                    {
                        retVal = result.ToString();
                    }
                    else
                    {
                        retVal = "";
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return retVal;
        }

        /// <summary>
        /// This function returns the LoginBatchName by hitting the database and checking the sample table. 
        /// Based on it will update the BatchName
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        public static string GetLoginBatchIDByData(Database theConnection, string dateFormat)
        {
            // Hands out a login batch name of the form date-NNN and advances the counter kept in
            // SYSMGR. The stored LOGINBATCHNAME is reused when three conditions hold: it is at
            // least 14 characters long, its first 10 characters parse exactly with dateFormat, and
            // that date is today. Otherwise UpdateLoginBatchId builds a new name from SAMPLE.
            // dateFormat must therefore render to exactly 10 characters, as "yyyy-MM-dd" does, or
            // the parse always fails and every call rebuilds the name.
            string retVal = string.Empty;
            string batchname = string.Empty;
            string dateTimevalue = string.Empty;
            try
            {
                if (theConnection != null)
                {
                    string queryStr = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='LOGINBATCHNAME'";
                    object result = theConnection.ExecuteScalar(CommandType.Text, queryStr);
                    // The 14-character minimum is the 10-character date plus a dash and a
                    // three-digit suffix. A shorter, blank, missing or DBNull value falls through
                    // to a rebuild.
                    if (result != null && result != DBNull.Value &&
                        result.ToString().Trim() != string.Empty && result.ToString().Length >= 14)
                    {
                        batchname = result.ToString();
                        DateTime date;
                        if (DateTime.TryParseExact(result.ToString().Substring(0, 10), dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            if (date.Date == DateTime.Now.Date)
                            {
                                retVal = batchname;
                                String storedBatchName = result.ToString();

                                int valueTobeUpdate;
                                // The suffix is the last three characters. For example, a stored
                                // "<today>-007" is returned as is, and "<today>-008" is written
                                // back. If the suffix does not parse as a number, the stored name
                                // is still returned, but SYSMGR is not advanced.
                                if (Int32.TryParse(storedBatchName.Substring(storedBatchName.Length - 3), out valueTobeUpdate))
                                {
                                    valueTobeUpdate += 1;

                                    string nextNumberText = Convert.ToString(valueTobeUpdate).PadLeft(3, '0');

                                    UpdateLoginBatchNameInSysMgr(theConnection, DateTime.Now.ToString(dateFormat) + "-" + nextNumberText);
                                }
                            }
                            else
                            {
                                retVal = UpdateLoginBatchId(theConnection,dateFormat);
                            }
                        }
                        else
                        {
                            retVal = UpdateLoginBatchId(theConnection,dateFormat);
                        }
                    }
                    else
                    {
                        retVal = UpdateLoginBatchId(theConnection,dateFormat);
                    }
                }
            }
            catch (Exception th)
            {
                // The failure is logged to the database first and then rethrown, so it is both
                // recorded and passed to the caller. The log entry names the method
                // GetOldLoginBatchIDByData.
                LWErrorHandler.LogErrorToDB("GetOldLoginBatchIDByData:" + th.Message, LWPlatform.Error.SECURITY_LEVEL.MAJOR.ToString(),
                 LWPlatform.Error.LOG_TYPE.GENERAL.ToString(), "JalvoNix", "SysmgrSettings", "6.9", "SysMgrSettings",
                 "GetOldLoginBatchIDByData", th.Message, "");
                throw th;
            }
            return retVal;
        }

        /// <summary>
        /// This method will return the new batch name after update the database records.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        private static string UpdateLoginBatchId(Database theConnection, string dateFormat)
        {
            // Builds a fresh batch name for today from SAMPLE and leaves SYSMGR holding the name
            // after it. When no batch has been logged today, the maximum is -1, so it returns
            // "<today>-000" and stores "<today>-001". A null connection returns the initial "-000"
            // name without writing anything.
            string retval = DateTime.Now.ToString(dateFormat) + "-000";
            try
            {
                if (theConnection != null)
                {
                    // This is one past the highest three-digit suffix already present in
                    // SAMPLE.LOGBATCH for today, or 0 when there is none, so the returned name is
                    // not one already logged today. For example, a max of "...-004" returns
                    // "...-005" and stores "...-006".
                    int iRecordCount = GetMaxRecordCountFromSampleTable(theConnection,dateFormat) + 1; //Get number for record == start with 0.
                    retval = DateTime.Now.ToString(dateFormat) + "-" + Convert.ToString(iRecordCount).PadLeft(3, '0');//Get maximum number of samples.
                    // Storing one past the returned name keeps SYSMGR pointing at the next unused
                    // name, which GetLoginBatchIDByData hands out directly on its next call the
                    // same day.
                    iRecordCount += 1; // updating to new batch to next number.
                    string strRecordCount = Convert.ToString(iRecordCount).PadLeft(3, '0');
                    // create a update string to SYSMGR.
                    UpdateLoginBatchNameInSysMgr(theConnection, DateTime.Now.ToString(dateFormat) + "-" + strRecordCount);
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return retval;
        }

        /// <summary>
        /// This will udpate the value of LOGINBATCHNAME in sysmgr to given value.
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="loginBatchId"></param>
        private static void UpdateLoginBatchNameInSysMgr(Database theConnection, string loginBatchId)
        {
            // Overwrites SYSMGRVAL of the LOGINBATCHNAME row. This is only an UPDATE, so if that
            // row does not exist nothing is written, and each later GetLoginBatchIDByData call
            // rebuilds the name from SAMPLE.
            try
            {
                if (theConnection != null)
                {
                    string UpSysMgrStr = "UPDATE SYSMGR SET SYSMGRVAL='" + EscapeSqlValue(loginBatchId) + "' WHERE SYSMGROPT='LOGINBATCHNAME'";
                    theConnection.ExecuteNonQuery(CommandType.Text, UpSysMgrStr);
                }
            }
            catch (Exception th)
            {
                throw th;
            }
        }

        /// <summary>
        /// This method will get the value of the max sample count. 
        /// </summary>
        /// <param name="theConnection"></param>
        /// <returns></returns>
        private static int GetMaxRecordCountFromSampleTable(Database theConnection,string dateFormat)
        {
            // -1 means no batch dated today was found in SAMPLE.
            int retVal = -1;
            // Finds the highest LOGBATCH in SAMPLE that starts with today's date in dateFormat and
            // returns its last three characters as a number. MAX compares the values as text,
            // which agrees with numeric order because the suffixes are zero-padded to three
            // digits. A result shorter than 14 characters, or one with a non-numeric suffix,
            // leaves -1.
            try
            {
                if (theConnection != null)
                {
                    string queryStr = "SELECT MAX(LOGBATCH) FROM SAMPLE WHERE LOGBATCH LIKE ('" + EscapeSqlValue(DateTime.Now.ToString(dateFormat)) + "%')"; //Get the earlier sample value based on it will update the LOGINBATCHNAME in sysmgr.
                    object result = theConnection.ExecuteScalar(CommandType.Text, queryStr);
                    int batchNumber;
                    if (result != null && result != DBNull.Value && result.ToString().Trim() != string.Empty && result.ToString().Length >= 14 
                        && Int32.TryParse(result.ToString().Substring(result.ToString().Length - 3), out batchNumber))
                    {
                        retVal = batchNumber;
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return retVal;
        }

        /// <summary>
        /// This function will get the SYSMGR value for input SYSMGROPT
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="strSYSMGROPT"></param>
        /// <returns></returns>
        public static DataTable GetSysMgrValueBySYSMGROPT(Database theConnection,String strSYSMGROPT)
        {
            // Returns every column of the SYSMGR rows for one option, taken from the first table
            // of the DataSet. A null connection gives an empty DataTable with no columns, so
            // callers should check Rows.Count before reading.
            DataTable dtReturn = new DataTable();
            try
            {
                if (theConnection != null)
                {                    
                    String cmdStr = "SELECT * FROM SYSMGR WHERE SYSMGROPT = '" + EscapeSqlValue(strSYSMGROPT) + "'";
                    dtReturn = theConnection.ExecuteDataSet(System.Data.CommandType.Text, CommonFunctions.GetCommandString(cmdStr)).Tables[0];
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return dtReturn;
        }

        /// <summary>
        /// This function will update the respective value in the SYSMGR table
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="strSYSMGROPT"></param>
        /// <returns></returns>
        public static Boolean UpdateSysMgrValueBySYSMGROPT(Database theConnection, String strSYSMGROPT, String value, String valueType)
        {
            // valueType picks the column, compared ignoring case: IT writes SYSMGRVAL, IL writes
            // SYSMGRLVAL and IB writes SYSMGRBVAL. IL is also the SYSFIELDTYPE that
            // InsertGroupType stores. The method returns true once the UPDATE runs, even if no row
            // had that option. It returns false for an unknown type or a null connection, without
            // running any query.
            try
            {
                string strQuery = string.Empty;
                if (theConnection != null)
                {
                    if (valueType.ToUpper().Equals("IT"))
                    {
                        strQuery = "UPDATE SYSMGR SET SYSMGRVAL = '" + EscapeSqlValue(value) + "' WHERE SYSMGROPT = '" + EscapeSqlValue(strSYSMGROPT) + "'";
                    }
                    else if (valueType.ToUpper().Equals("IL"))
                    {
                        strQuery = "UPDATE SYSMGR SET SYSMGRLVAL = '" + EscapeSqlValue(value) + "' WHERE SYSMGROPT = '" + EscapeSqlValue(strSYSMGROPT) + "'";

                    }
                    else if (valueType.ToUpper().Equals("IB"))
                    {
                        strQuery = "UPDATE SYSMGR SET SYSMGRBVAL = '" + EscapeSqlValue(value) + "' WHERE SYSMGROPT = '" + EscapeSqlValue(strSYSMGROPT) + "'";
                    }
                    if (!string.IsNullOrEmpty(strQuery))
                    {
                        theConnection.ExecuteNonQuery(CommandType.Text, CommonFunctions.GetCommandString(strQuery));
                        return true;
                    }
                }
            }
            catch (Exception th)
            {
                throw th;
            }
            return false;
        }

        /// <summary>
        /// Returns Next ID for groupID's
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="groupType"></param>
        /// <param name="groupIdCounter"></param>
        /// <returns></returns>
        public static string GetNextGroupID(Database theConnection, string groupType, out int groupIdCounter)
        {
            // Works out the next ID for a group type without saving it. The counter in SYSMGRLVAL
            // under the upper-cased type name is read and incremented; text that does not parse
            // gives 1. If the lookup returns no value (a missing row or DBNull), a row is inserted
            // with counter 0 and the result is 1. For example, type "team" with a stored 41
            // returns "TEAM_0000042" and sets groupIdCounter to 42.
            StringBuilder nextvalue = new StringBuilder();
            StringBuilder cmdText = new StringBuilder();
            groupIdCounter = 0;

            try
            {
                cmdText.Append(@"SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT='" + groupType.ToUpper().Replace("'", "''") + "'");

                if (theConnection != null)
                {
                    object retValue = theConnection.ExecuteScalar(CommandType.Text, cmdText.ToString());
                    if (retValue != null && retValue != DBNull.Value)
                    {

                        Int32.TryParse(Convert.ToString(retValue), out groupIdCounter);
                        if (groupIdCounter == 0)
                        {
                            groupIdCounter = 1;
                        }
                        else
                        {
                            groupIdCounter = groupIdCounter + 1;
                        }
                    }
                    else
                    {
                        //Group type not present yet, create it
                        if (InsertGroupType(theConnection, groupType))
                        {
                            groupIdCounter = 1;
                        }
                    }

                    // The counter is zero-padded to seven digits after the upper-cased type and an
                    // underscore. A null connection skips this, so the method returns an empty
                    // string with groupIdCounter left at 0.
                    nextvalue.Append(groupType.ToUpper() + "_" + string.Format("{0:0000000}", groupIdCounter));
                }
            }
            catch
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }

            return nextvalue.ToString();
        }

        /// <summary>
        /// Set the next generated group ID
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="groupType"></param>
        /// <param name="groupIdCounter"></param>
        public static void SetNextGroupID(Database theConnection, string groupType, int groupIdCounter)
        {
            // Stores groupIdCounter in the same upper-cased SYSMGR row that GetNextGroupID reads,
            // so the following GetNextGroupID call returns this counter plus 1. Until this runs,
            // repeated GetNextGroupID calls return the same ID. If the row is missing, the UPDATE
            // changes nothing.
            StringBuilder cmdText = new StringBuilder();

            try
            {
                if (theConnection != null)
                {
                    cmdText.Length = 0;
                    cmdText.Append(@"UPDATE SYSMGR SET SYSMGRLVAL = '" + groupIdCounter.ToString() + "' WHERE SYSMGROPT = '" + groupType.ToUpper().Replace("'", "''") + "'");

                    theConnection.ExecuteNonQuery(CommandType.Text, cmdText.ToString());
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Insert the groupType
        /// </summary>
        /// <param name="theConnection"></param>
        /// <param name="groupType"></param>
        /// <returns></returns>
        private static bool InsertGroupType(Database theConnection, string groupType)
        {
            // Creates the counter row for a new group type. The row holds the upper-cased option
            // name, SYSMGRVAL 'GROUP', a counter and boolean of 0, field type IL and hSec 0. The
            // method returns true only after the insert has run. A null connection returns false,
            // and insert errors are rethrown.
            bool isSuccess = false;

            try
            {
                if (theConnection != null)
                {
                    StringBuilder cmdText = new StringBuilder();
                    cmdText.Append(@"INSERT INTO SYSMGR (SYSMGROPT, SYSMGRVAL, SYSMGRLVAL, SYSMGRBVAL, SYSFIELDTYPE, hSec ) VALUES ( ");
                    cmdText.Append("'" + groupType.ToUpper().Replace("'", "''") + "',");
                    cmdText.Append("'GROUP',");
                    cmdText.Append("0,0,'IL',0)");

                    theConnection.ExecuteNonQuery(CommandType.Text, CommonFunctions.GetCommandString(cmdText.ToString()));
                    isSuccess = true;
                }
            }
            catch
            {
                throw;
            }
            return isSuccess;
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted SQL literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote, so "it's" becomes "it''s", and passes null through
            // unchanged. Callers place the result between the single quotes they add around the
            // literal.
            return value == null ? value : value.Replace("'", "''");
        }

    }
}
