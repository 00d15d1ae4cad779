using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LWPlatform;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace JalvoNix
{
    /// <summary>
    /// SQL and date helpers of the desktop and SIMC server code. The members stand in LogonInfo and
    /// LWAuthenticateUtility (038) and are reached here under this name.
    /// </summary>
    public class CommonFunctions
    {
        private readonly Database theConnection;

        public CommonFunctions(Database theConnection)
        {
            this.theConnection = theConnection;
        }

        /// <summary>
        /// Hierarchy security level of the logged-on site.
        /// </summary>
        public static int HSec
        {
            get { return LogonInfo.HSec; }
        }

        /// <summary>
        /// Turns a SQL Server command into the dialect of the logged-on database.
        /// </summary>
        public static string GetCommandString(string str)
        {
            return LogonInfo.GetCommandString(str);
        }

        /// <summary>
        /// Turns a SQL Server command into the dialect of the given database type: for ORACLE the
        /// bracketed names, ISNULL, STR( and SUBSTRING get their Oracle forms.
        /// </summary>
        public static string GetCommandString(string str, string databaseType)
        {
            if (databaseType != null && databaseType.ToUpperInvariant() == "ORACLE")
            {
                return str.Replace("[", "\"").Replace("]", "\"").Replace("ISNULL", "NVL").Replace("STR(", "TO_CHAR(").Replace("SUBSTRING", "SUBSTR");
            }
            return str;
        }

        public static string FixSingleQuotes4SQL(string string2Fix)
        {
            return LWAuthenticateUtility.FixSingleQuotes4SQL(string2Fix);
        }

        public static string QueryDateTime(DateTime dateTime)
        {
            return LogonInfo.QueryDateTime(dateTime, LogonInfo.DatabaseType);
        }

        public static string QueryDateTime(DateTime dateTime, string databaseType)
        {
            return LogonInfo.QueryDateTime(dateTime, databaseType);
        }

        public static DateTime ConvertStringToDateTime(string dateTime)
        {
            return LWAuthenticateUtility.ToDateTime(dateTime);
        }

        public static void LogErrorToDB(Exception ex)
        {
            ex.LogErrorToDB(Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.ERROR.ToString());
        }

        /// <summary>
        /// The groups (CIM_USERGROUPS) the given user belongs to.
        /// </summary>
        public List<string> GetUserGroupList(int userID)
        {
            List<string> groups = new List<string>();
            using (DbCommand command = theConnection.GetSqlStringCommand("SELECT GROUPNAME FROM CIM_USERGROUPS WHERE USERID = " + theConnection.BuildParameterName("USERID")))
            {
                theConnection.AddInParameter(command, "USERID", DbType.Int32, userID);
                using (DataSet ds = theConnection.ExecuteDataSet(command))
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (row["GROUPNAME"] != DBNull.Value)
                        {
                            groups.Add(row["GROUPNAME"].ToString());
                        }
                    }
                }
            }
            return groups;
        }
    }
}
