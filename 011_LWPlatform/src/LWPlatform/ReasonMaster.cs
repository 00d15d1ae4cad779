/*
 * Reads and maintains the REASONMASTER table of reasons and reads and writes on/off flags in
 * SYSMGR, all through one Enterprise Library Database object. Each method builds plain SQL text,
 * doubling single quotes in string values. Each method catches any exception and logs it through
 * LWErrorHandler. It then returns a fallback instead of throwing: an empty table, false or 0.
 * AddReason calls IsReasonExist first and only inserts when that returns false.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    public class ReasonMaster
    {
        /// <summary>
        /// The database supplied to the constructor, used by every query. It is not checked for
        /// null, so a null here shows up later as logged exceptions inside each method.
        /// </summary>
        private Database theConnection;
        /// <summary>
        /// Holds the SQL text of the most recent statement and is overwritten by each public method
        /// that writes it. IsReasonExist and GetReasonSetting use a local variable of the same name
        /// instead.
        /// </summary>
        private string strSQL;

        public ReasonMaster(Database theConn)
        {
            theConnection = theConn;
        }

        /// <summary>
        /// Get the reasons from the reason master table and return the reasons in the form of datatable.
        /// </summary>
        /// <returns>Reasons dataTable.</returns>
        public DataTable GetReasons()
        {
            // Starts as an empty table, so callers get an empty DataTable, never null, when the
            // query fails or returns no result set.
            DataTable dtResult = new DataTable();

            try
            {
                strSQL = "SELECT ReasonID,ReasonDesc AS Reason FROM REASONMASTER ORDER BY ReasonOrder";
                DataSet dsReasons = theConnection.ExecuteDataSet(CommandType.Text, strSQL);

                if (dsReasons.Tables.Count > 0)
                {
                    dtResult = dsReasons.Tables[0];
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so a failed query looks the same to the
                // caller as having no reasons.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
            }
            return dtResult;
        }

        public bool AddReason(string strReason)
        {
            try
            {
                // If the existence check itself fails, it returns false, so the insert is still
                // attempted.
                if (!IsReasonExist(strReason, theConnection))
                {
                    //Get new max ordering.
                    int iOrder = Convert.ToInt32(theConnection.ExecuteScalar(CommandType.Text, "SELECT COUNT(ReasonID) FROM REASONMASTER")) + 1;
                    //Insert the reason
                    strSQL = "INSERT INTO REASONMASTER(ReasonDesc,UseTimeStamp,ReasonOrder) VALUES ('" + strReason.Replace("'","''") + "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + "," + iOrder.ToString() + ")";
                    // The new ReasonOrder is the current row count plus one. For example, with 3
                    // rows the new reason gets order 4.
                    theConnection.ExecuteNonQuery(CommandType.Text, strSQL);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
            // True covers both a successful insert and the case where the reason already existed
            // and nothing was inserted.
            return true;
        }

        public bool DeleteReason(int iReasonID)
        {
            try
            {
                // The remaining rows keep their ReasonOrder values. An id with no matching row
                // still returns true.
                strSQL = "DELETE FROM REASONMASTER WHERE REASONID = " + iReasonID.ToString();
                theConnection.ExecuteNonQuery(CommandType.Text, strSQL);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
            return true;
        }

        public bool UpdateReason(int iReasonID,string strReason)
        {
            try
            {
                // Unlike AddReason, this does not check whether another row already has the same
                // description.
                strSQL = "UPDATE REASONMASTER SET ReasonDesc = '" + strReason.Replace("'", "''") + "' WHERE REASONID = " + iReasonID.ToString();
                theConnection.ExecuteNonQuery(CommandType.Text, strSQL);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// To check if the reason exist in the reason master
        /// </summary>
        /// <param name="Reason"></param>
        /// <returns>return the result as boolean</returns>
        private bool IsReasonExist(string strReason, Database theConnection)
        {
            string strSQL = string.Empty;
            try
            {
                strSQL = "SELECT REASONID FROM REASONMASTER WHERE REASONDESC = '" + strReason.Replace("'","''") + "'";
                // ExecuteScalar gives the first column of the first row, or null when no row
                // matches. Both null and DBNull are treated as "does not exist".
                object reasonID = theConnection.ExecuteScalar(CommandType.Text, strSQL);
                if (reasonID != null && reasonID != System.DBNull.Value)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
                return false;
            }
            return false;
        }

        /// <summary>
        /// get reason master setting option. Both reason audit and approval enabled in reason master form can be obtained using this method
        /// </summary>
        /// <param name="strReasonSettingOption">string containing the system manager option as value.</param>
        /// <returns>Setting value</returns>
        public int GetReasonSetting(string strReasonSettingOption)
        {
            string strSQL = string.Empty;
            int iResult = 0;
            try
            {
                // A null option name is replaced with an empty string before quoting.
                strSQL = "SELECT SYSMGRBVAL FROM SYSMGR WHERE  SYSMGROPT = '" + (strReasonSettingOption ?? string.Empty).Replace("'", "''") + "'";
                object objResult = theConnection.ExecuteScalar(CommandType.Text, strSQL);
                if (objResult != System.DBNull.Value && objResult != null)
                {
                    // A missing row or a NULL value leaves the result at 0. A value that cannot
                    // convert to an integer throws, is logged below, and also yields 0.
                    iResult = Convert.ToInt32(objResult);
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
            }
            return iResult;
        }

        /// <summary>
        /// To set reason setting option enabled or disabled.
        /// </summary>
        /// <param name="iValue">1 to enable and 0 to disable the setting</param>
        /// <param name="strReasonSettingOption">Type of option setting. </param>
        public void SaveReasonSetting(int iValue, string strReasonSettingOption)
        {
            try
            {
                // If no SYSMGR row has this option, nothing is updated and nothing is reported.
                // Failures are only logged, since the method returns nothing.
                strSQL = "UPDATE SYSMGR SET SYSMGRBVAL=" + iValue.ToString() + " WHERE  SYSMGROPT = '" + (strReasonSettingOption ?? string.Empty).Replace("'", "''") + "'";
                theConnection.ExecuteNonQuery(CommandType.Text, strSQL);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.PUBLIC.ToString(), Error.LOG_TYPE.APPLICATION.ToString());
            }
        }
    }
}
