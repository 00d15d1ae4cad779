using System;
using System.Web;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;

namespace LWPlatform
{
    /// <summary>
    /// Class which contains common methods that are invoked by platform client components for authenticating users.
    /// </summary>
    public class UserManagement
    {
        /// <summary>
        /// Object variable for creating Database any for database transactions.
        /// </summary>
        private Microsoft.Practices.EnterpriseLibrary.Data.Database theConn;

        /// <summary>
        /// Initializes a new instance of the UserManagement class.
        /// </summary>
        public UserManagement()
        {
        }

        /// <summary>
        /// Checks for the user has a privilege.
        /// </summary>
        /// <param name="userNumber">Represents user Unique number.</param>
        /// <param name="strDatabaseName">Represents database name.</param>
        /// <returns>TRUE if user has a privilege; Otherwise FALSE.</returns>
        public bool IsUserHasPrivileged(int userNumber, string strDatabaseName)
        {
            string sqlQueryString;

            try
            {
                theConn = LogonInfo.CreateDatabase();
                sqlQueryString = "SELECT URVALUE FROM URESOURCE" +
                " WHERE UNUMBER = " + userNumber.ToString() +
                " AND URTYPE = 'PRIV' AND URVALUE = 'CHANGEPASSWORD'";
                if (theConn.ExecuteScalar(System.Data.CommandType.Text, sqlQueryString) != null)
                {
                    return true;
                }
            }
            catch (Exception eX)
            {
                LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
            }
            return false;
        }

        /// <summary>
        /// Get the Unique user number for the database.
        /// </summary>
        /// <param name="strUserID">Represnets User ID.</param>
        /// <param name="strDatabaseName">Represents database name.</param>
        /// <returns>Returns the unique number of the user in the database.</returns>
        public int GetUserNumber(string strUserID, string strDatabaseName)
        {
            int iUserNumber = 0;
            string strSqlQuery = string.Empty;

            try
            {
                theConn = LogonInfo.CreateDatabase();
                strSqlQuery = "SELECT UNUMBER FROM USERHEAD WHERE UPPER(INITIALS) = '" + strUserID.Trim().Replace("'", "''").ToUpperInvariant() + "'";
                Object objUnumber = theConn.ExecuteScalar(System.Data.CommandType.Text, LogonInfo.GetCommandString(strSqlQuery));
                if (objUnumber != null)
                {
                    iUserNumber = Convert.ToInt32(objUnumber);
                    return iUserNumber;
                }
            }
            catch (Exception eX)
            {
                LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
            }
            return iUserNumber;
        }

        /// <summary>
        /// Change User Password
        /// </summary>
        /// <param name="userNumber">Represents user unique number in the database</param>
        /// <param name="strOldPassword">Represents current user password</param>
        /// <param name="strNewPassword">Represents new password for the user</param>
        /// <param name="strDatabaseName">Represnets user database name</param>
        /// <returns>TRUE if the password is changed; Otherwise FALSE.</returns>
        public bool ChangePassword(int userNumber, string strOldPassword, string strNewPassword, string strDatabaseName)
        {
            string sqlUpdateString = string.Empty;

            try
            {
                theConn = LogonInfo.CreateDatabase();
                sqlUpdateString = "UPDATE USERHEAD SET ENCRYPT_PWD = '" + EncryptPW.GetMd5Hash(strNewPassword) + "' WHERE UNUMBER = " + userNumber.ToString(); theConn.ExecuteScalar(System.Data.CommandType.Text, LogonInfo.GetCommandString((sqlUpdateString)));

                return true;
            }
            catch (Exception eX)
            {
                LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
                return false;
            }
        }

        /// <summary>
        /// Checks for valid password for the user.
        /// </summary>
        /// <param name="userNumber">Represents user Unique number.</param>
        /// <param name="strPassword">Represents user password.</param>
        /// <param name="strDatabaseName">Represents database name.</param>
        /// <returns>TRUE if user has valid password; Otherwise FALSE.</returns>
        public bool IsValidPassword(int userNumber, string strPassword, string strDatabaseName)
        {
            string sqlQueryString = string.Empty;
            try
            {
                theConn = LogonInfo.CreateDatabase();

                sqlQueryString = "SELECT UNUMBER FROM USERHEAD WHERE UNUMBER = " + userNumber.ToString() + " AND ENCRYPT_PWD = '" + EncryptPW.GetMd5Hash(strPassword) + "'";
                if (theConn.ExecuteScalar(System.Data.CommandType.Text, LogonInfo.GetCommandString(sqlQueryString)) != null)
                {
                    return true;
                }
            }
            catch (Exception eX)
            {
                LWErrorHandler.LogErrorToDB(eX, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.LOGICERROR.ToString());
            }
            return false;
        }
    }
}
