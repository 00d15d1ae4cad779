/*
 * Writes audit-trail rows: each constructor takes a DataTable of property changes and, while the
 * object is being built, inserts one AUDITTRAIL row per table row, so creating an instance is the
 * whole operation. For every row the values are copied into the shared fields and clipped to
 * column limits. They are then packed into a column/type/value array that LWChecksumGenerator
 * hashes, and written by an INSERT whose old and new values travel as two positional parameters
 * beside literals escaped with FixSingleQuotes4SQL. The data type named in each row picks the
 * column pair (text, number, date or long text). Any exception stops the loop and is logged rather
 * than rethrown, and a finally block closes the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.Practices.EnterpriseLibrary.Data;

namespace LWPlatform
{
    /// <summary>
    /// The instance fields below are scratch space that each loop iteration overwrites; only the
    /// constructors read them, and the two other members are static and do not touch them.
    /// </summary>
    public class LWAudit
    {
        /// <summary>
        /// Database handle from LogonInfo.CreateDatabase, used by the first two constructors for
        /// the connection and for building commands; the OleDb constructor never assigns it.
        /// </summary>
        Database db;
        /// <summary>
        /// Set once from the arguments in the common-object constructors, but read from every row
        /// in the user-defined-object constructor.
        /// </summary>
        private string sObjectType;
        private string sPropertyName;
        private string sUsrID;
        private string sReason;
        private string sPropertyDataType;
        /// <summary>
        /// INSERT text for the current row; the OleDb constructor declares a local of the same name
        /// that hides this field.
        /// </summary>
        private string strSQL = "";
        /// <summary>
        /// Read once per constructor call; it is passed to GenerateChecksum and also stored in
        /// CHECKSUMVERSION, so each row records which checksum scheme produced its AUDITCHECKSUM.
        /// </summary>
        private int currentChecksumVersion;
        private string sAuditType;
        private string sObjectID;
        /// <summary>
        /// Old and new values stay typed as object so numbers and dates reach the command
        /// parameters as they came from the table; only STRING values are turned into strings, when
        /// they are clipped.
        /// </summary>
        private object sOriginalValue;
        private object sNewValue;
        /// <summary>
        /// Additional Info text, cut to 50 characters, or an empty string when the cell is DBNull.
        /// </summary>
        private string sAddionalInfo;

        /// <summary>
        /// For Common Object Properties Audit
        /// </summary>
        /// <param name="Property">DataTable (Output of LWObjAudit Class)</param>
        public LWAudit(DataTable Property, string objectType, string UsrID, string objectID)
        {
            // Common-object variant: objectType, objectID and UsrID apply to every row, and the
            // connection comes from the configured Database. The connection is declared outside
            // try so finally can close it.
            System.Data.Common.DbConnection con = null;
            try
            {
                db = LogonInfo.CreateDatabase();
                sUsrID = UsrID;
                sObjectType = objectType;
                sObjectID = objectID;

                con = db.CreateConnection();
                // One connection is opened for the whole batch and every command is attached to
                // it; no transaction is used, so rows inserted before a failure stay in the table.
                con.Open();

                // Read before the loop so all rows written by this call share one checksum
                // version.
                currentChecksumVersion = LWChecksumGenerator.GetCurrentChecksumVersion();
                // Runs i from 1 to Count and reads Rows[i - 1], which walks rows 0 to Count-1 in
                // order. An empty table inserts nothing but still opens the connection. A missing
                // column such as Property Name throws, and the catch logs it.
                for (int i = 1; i <= Property.Rows.Count; i++)
                {
                    sPropertyName = Convert.ToString(Property.Rows[i - 1]["Property Name"]);
                    sReason = Convert.ToString(Property.Rows[i - 1]["Reason"]);
                    sPropertyDataType = Convert.ToString(Property.Rows[i - 1]["Property Type"]);
                    sOriginalValue = (Property.Rows[i - 1]["Old Value"]);
                    sNewValue = Property.Rows[i - 1]["New Value"];
                    sAuditType = Convert.ToString(Property.Rows[i - 1]["Audit Type"]);
                    // A DBNull cell becomes an empty string here, so FixSingleQuotes4SQL and the
                    // checksum receive text rather than DBNull.
                    if (Property.Rows[i - 1]["Additional Info"] != System.DBNull.Value)
                    {
                        sAddionalInfo = Convert.ToString(Property.Rows[i - 1]["Additional Info"]);
                        // The test uses the trimmed length, but the cut keeps the first 50
                        // characters of the untrimmed text. For example, 60 characters of text
                        // become the first 50, while 48 characters padded with 5 spaces (53 in
                        // all) pass unchanged because their trimmed length is 48.
                        if (sAddionalInfo.Trim().Length > 50)
                        {
                            sAddionalInfo = sAddionalInfo.Substring(0, 50);
                        }
                    }
                    else
                    {
                        sAddionalInfo = "";
                    }

                    // Only the exact type name STRING is clipped; CHAR and TEXT values keep their
                    // full length. A value whose trimmed text exceeds 4000 characters keeps its
                    // first 4000, so a 4500-character old value is stored as characters 0 to 3999.
                    // A DBNull value gives an empty ToString result and passes through unchanged.
                    if (sPropertyDataType == "STRING")
                    {
                        if (sOriginalValue.ToString().Trim().Length > 4000)
                        {
                            sOriginalValue = sOriginalValue.ToString().Substring(0, 4000);
                        }
                        if (sNewValue.ToString().Trim().Length > 4000)
                        {
                            sNewValue = sNewValue.ToString().Substring(0, 4000);
                        }
                    }

                    // Checksum input, one row per AUDITTRAIL column as name, type tag and value.
                    // The four value pairs start as null, and the switch below fills only the pair
                    // that matches the property type, so the other pairs reach the checksum as
                    // null while their columns stay unset in the insert.
                    object[,] optionalParameters = new[,] { 	{ "OBJECTTYPE", "STRING", sObjectType }, 	
                                    {"OBJECTID", "STRING", sObjectID }, 	
                                    {"PROPERTYNAME", "STRING", sPropertyName },
                                    {"PROPERTYDATATYPE", "STRING", sPropertyDataType },
                                    {"OLDVALUETEXT", "STRING", null },
                                    {"NEWVALUETEXT", "STRING", null },
                                    {"OLDVALUENUMBER", "NUMBER", null},
                                    {"NEWVALUENUMBER", "NUMBER", null},
                                    {"OLDVALUEDATE", "DATETIME", null},
                                    {"NEWVALUEDATE", "DATETIME", null },
                                    {"REASON","STRING",sReason },
                                    {"ADDITIONALINFORMATION" , "STRING" , sAddionalInfo},
                                    {"AUDITTYPE" , "STRING" , sAuditType},
                                    {"OLDLONGTEXT" , "STRING" , null},
                                    {"NEWLONGTEXT" , "STRING" , null}
                                     };

                    // Fills the value slots by index: 4 and 5 for text, 6 and 7 for numbers, 8 and
                    // 9 for dates, 13 and 14 for long text. For example, a DATETIME property puts
                    // its old value at [8,2] and its new value at [9,2].
                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.STRING:
                            optionalParameters[4, 2] = sOriginalValue;
                            optionalParameters[5, 2] = sNewValue;
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INT64:
                            optionalParameters[6, 2] = sOriginalValue;
                            optionalParameters[7, 2] = sNewValue;
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            optionalParameters[8, 2] = sOriginalValue;
                            optionalParameters[9, 2] = sNewValue;
                            break;
                        case DataTypes.TEXT:
                            optionalParameters[13, 2] = sOriginalValue;
                            optionalParameters[14, 2] = sNewValue;
                            break;
                    }

                    // Computed after clipping, so the hash covers the same old and new values that
                    // the insert writes. Changing the array order or the clipping limits therefore
                    // changes what is hashed.
                    string checksum = LWChecksumGenerator.GenerateChecksum(optionalParameters, "AUDITTRAIL", currentChecksumVersion);

                    // Chooses the INSERT whose value column pair matches the type; every branch
                    // writes the same other columns. The two question marks are the only
                    // placeholders and are bound in order to the old and then the new value below.
                    // Every other value is concatenated into the SQL text, with strings passed
                    // through FixSingleQuotes4SQL so embedded single quotes stay inside their
                    // literals.
                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.BYTE:
                        case DataTypes.STRING:
                            // CHANGEDATETIME is the client's DateTime.Now, turned into SQL text by
                            // LWAuthenticateUtility.QueryDateTime for LogonInfo.DatabaseType,
                            // rather than a value taken from the database clock.
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,REASON,AUDITTYPE, AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                   " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                   "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?" +
                                   ",'" + FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INTEGER:
                        case DataTypes.DOUBLE:
                        case DataTypes.LONG:
                        case DataTypes.SINGLE:
                        case DataTypes.INT64:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUENUMBER,NEWVALUENUMBER,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                   " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                   "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?," +
                                   "'" + FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                   " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                   "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?" +
                                   ",'" + FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                        case DataTypes.TEXT:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDLONGTEXT,NEWLONGTEXT,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                 " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                 "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                 FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                    }

                    db.DbProviderFactory.CreateCommand();
                    // The command is built from the Database object and then attached to the
                    // already open connection, so every row runs on that one shared connection.
                    System.Data.Common.DbCommand cmmdAudit = db.GetSqlStringCommand(strSQL);
                    cmmdAudit.CommandType = System.Data.CommandType.Text;
                    cmmdAudit.Connection = con;

                    // Both parameters have empty names and are matched to the question marks
                    // purely by order, so p1 (old value) must be added before p2 (new value). No
                    // DbType is set here, so the provider works it out from each value.
                    System.Data.Common.DbParameter p1, p2;
                    p1 = cmmdAudit.CreateParameter();
                    p1.ParameterName = "";
                    p1.Value = sOriginalValue;
                    cmmdAudit.Parameters.Add(p1);

                    p2 = cmmdAudit.CreateParameter();
                    p2.ParameterName = "";
                    p2.Value = sNewValue;
                    cmmdAudit.Parameters.Add(p2);

                    cmmdAudit.ExecuteNonQuery();
                }
                return;
            }

            catch (Exception X)
            {
                // Any failure, such as a missing column or a rejected insert, is logged with
                // information security level and client log type and then swallowed. The caller
                // gets no signal, and rows already inserted remain.
                LWErrorHandler.LogErrorToDB(X, System.Enum.GetName(typeof(Error.SECURITY_LEVEL), Error.SECURITY_LEVEL.SEC_INFORMATION), System.Enum.GetName(typeof(Error.LOG_TYPE), Error.LOG_TYPE.ENV_CLT));
                return;
            }
            finally
            {
                // Runs on both the success and the failure path; the null check covers a failure
                // raised before the connection was created.
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// For UserDefined Objects(FLEX) Audit
        /// </summary>
        /// <param name="Property">DataTable (Output of LWObjAudit Class)</param>
        public LWAudit(DataTable Property, string UsrID)
        {
            // Variant for user-defined objects: ObjectType and ObjectId come from each row instead
            // of from arguments, so one table can cover several objects. The two parameters also
            // carry an explicit DbType.
            System.Data.Common.DbConnection con = null;

            try
            {
                db = LogonInfo.CreateDatabase();

                sUsrID = UsrID;

                // Default parameter type; the SQL switch below resets it for each row according to
                // the property type.
                DbType myDbtype = DbType.String;
                con = db.CreateConnection();
                con.Open();


                currentChecksumVersion = LWChecksumGenerator.GetCurrentChecksumVersion();
                // Walks rows 0 to Count-1 in order, as in the first constructor; an empty table
                // inserts nothing.
                for (int i = 1; i <= Property.Rows.Count; i++)
                {
                    // The table for this variant must carry ObjectType and ObjectId columns in
                    // addition to the columns read by the common-object constructor; a missing one
                    // throws and is logged.
                    sObjectType = Convert.ToString(Property.Rows[i - 1]["ObjectType"]);
                    sObjectID = Convert.ToString(Property.Rows[i - 1]["ObjectId"]);
                    sPropertyName = Convert.ToString(Property.Rows[i - 1]["Property Name"]);
                    sReason = Convert.ToString(Property.Rows[i - 1]["Reason"]);
                    sPropertyDataType = Convert.ToString(Property.Rows[i - 1]["Property Type"]);
                    sOriginalValue = (Property.Rows[i - 1]["Old Value"]);
                    sNewValue = Property.Rows[i - 1]["New Value"];
                    sAuditType = Convert.ToString(Property.Rows[i - 1]["Audit Type"]);
                    if (Property.Rows[i - 1]["Additional Info"] != System.DBNull.Value)
                    {
                        sAddionalInfo = Convert.ToString(Property.Rows[i - 1]["Additional Info"]);
                        if (sAddionalInfo.Trim().Length > 50)
                        {
                            sAddionalInfo = sAddionalInfo.Substring(0, 50);
                        }
                    }
                    else
                    {
                        sAddionalInfo = "";
                    }

                    // Same 4000-character clip as the common-object constructor, again applied
                    // only to the exact type name STRING.
                    if (sPropertyDataType == "STRING")
                    {
                        if (sOriginalValue.ToString().Trim().Length > 4000)
                        {
                            sOriginalValue = sOriginalValue.ToString().Substring(0, 4000);
                        }
                        if (sNewValue.ToString().Trim().Length > 4000)
                        {
                            sNewValue = sNewValue.ToString().Substring(0, 4000);
                        }
                    }


                    object[,] optionalParameters = new[,] { {"OBJECTTYPE", "STRING", sObjectType },
                                     {"OBJECTID", "STRING", sObjectID }, 
                                     {"PROPERTYNAME", "STRING", sPropertyName },
                                     {"PROPERTYDATATYPE", "STRING", sPropertyDataType },
                                     {"OLDVALUETEXT", "STRING", null },
                                     {"NEWVALUETEXT", "STRING", null },
                                     {"OLDVALUENUMBER", "NUMBER", null},
                                     {"NEWVALUENUMBER", "NUMBER", null},
                                     {"OLDVALUEDATE", "DATETIME", null},
                                     {"NEWVALUEDATE", "DATETIME", null },
                                     {"REASON","STRING",sReason },
                                     {"ADDITIONALINFORMATION" , "STRING" , sAddionalInfo},
                                     {"AUDITTYPE" , "STRING" , sAuditType},
                                     {"OLDLONGTEXT" , "STRING" , null},
                                     {"NEWLONGTEXT" , "STRING" , null}
                                     };

                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.STRING:
                            optionalParameters[4, 2] = sOriginalValue;
                            optionalParameters[5, 2] = sNewValue;
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INT64:
                            optionalParameters[6, 2] = sOriginalValue;
                            optionalParameters[7, 2] = sNewValue;
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            optionalParameters[8, 2] = sOriginalValue;
                            optionalParameters[9, 2] = sNewValue;
                            break;
                        case DataTypes.TEXT:
                            optionalParameters[13, 2] = sOriginalValue;
                            optionalParameters[14, 2] = sNewValue;
                            break;
                    }


                    string checksum = LWChecksumGenerator.GenerateChecksum(optionalParameters, "AUDITTRAIL", currentChecksumVersion);

                    // Besides the SQL text, each branch picks the DbType for both parameters:
                    // String for text and long text, Decimal for every numeric type name including
                    // FLOAT and DOUBLE, and DateTime for dates.
                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.BYTE:
                        case DataTypes.STRING:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) + "'," +
                                 LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                 FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            myDbtype = DbType.String;
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INTEGER:
                        case DataTypes.DOUBLE:
                        case DataTypes.LONG:
                        case DataTypes.SINGLE:
                        case DataTypes.INT64:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUENUMBER,NEWVALUENUMBER,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                   " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                   "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                   FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            myDbtype = DbType.Decimal;
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                   " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                   "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?" +
                                   ",'" + FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            myDbtype = DbType.DateTime;
                            break;
                        case DataTypes.TEXT:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDLONGTEXT,NEWLONGTEXT,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            myDbtype = DbType.String;
                            break;
                    }

                    db.DbProviderFactory.CreateCommand();
                    System.Data.Common.DbCommand cmmdAudit = db.GetSqlStringCommand(strSQL);

                    cmmdAudit.CommandType = CommandType.Text;
                    cmmdAudit.Connection = con;

                    // Parameters are bound by order, old value first, as in the common-object
                    // constructor.
                    System.Data.Common.DbParameter p1, p2;
                    p1 = cmmdAudit.CreateParameter();
                    p1.ParameterName = "";
                    // Setting DbType ties the parameter to the type chosen by the switch above
                    // instead of leaving the provider to infer it from the value, which may be
                    // DBNull.
                    p1.DbType = myDbtype;
                    p1.Value = sOriginalValue;
                    cmmdAudit.Parameters.Add(p1);

                    p2 = cmmdAudit.CreateParameter();
                    p2.ParameterName = "";
                    p2.DbType = myDbtype;
                    p2.Value = sNewValue;
                    cmmdAudit.Parameters.Add(p2);

                    cmmdAudit.ExecuteNonQuery();
                }
                return;
            }
            catch (Exception X)
            {
                // Same log-and-swallow handling as the common-object constructor; rows inserted
                // before the failure remain.
                LWErrorHandler.LogErrorToDB(X, System.Enum.GetName(typeof(Error.SECURITY_LEVEL), Error.SECURITY_LEVEL.SEC_INFORMATION), System.Enum.GetName(typeof(Error.LOG_TYPE), Error.LOG_TYPE.ENV_CLT));
                return;
            }
            finally
            {
                // Closes the shared connection whether the loop finished or threw.
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }



        /// <summary>
        /// For Common Object Properties Audit
        /// </summary>
        /// <param name="Property">DataTable (Output of LWObjAudit Class)</param>
        /// <param name="ConnectionString">ConnectionString</param>
        public LWAudit(DataTable Property, string objectType, string UsrID, string objectID, string ConnectionString)
        {
            // OleDb variant for a caller-supplied connection string. It does not use LogonInfo for
            // the connection, although date literals still follow LogonInfo.DatabaseType, and it
            // writes dates as SQL literals instead of parameters.
            System.Data.OleDb.OleDbConnection con = null;
            try
            {
                con = new System.Data.OleDb.OleDbConnection(ConnectionString);
                con.Open();

                System.Data.OleDb.OleDbCommand cmmdAudit;

                // This local hides the strSQL field, so the built text never leaves this
                // constructor.
                string strSQL = "";
                sUsrID = UsrID;
                sObjectType = objectType;
                sObjectID = objectID;
                // Fetched once before the loop, as in the other constructors.
                currentChecksumVersion = LWChecksumGenerator.GetCurrentChecksumVersion();
                for (int i = 1; i <= Property.Rows.Count; i++)
                {
                    // DateTime.MinValue marks a missing date; both values are reset for each row
                    // so a date from the previous row cannot carry over.
                    DateTime originalDateTime = DateTime.MinValue;
                    DateTime newDateTime = DateTime.MinValue;

                    sPropertyName = Convert.ToString(Property.Rows[i - 1]["Property Name"]);
                    sReason = Convert.ToString(Property.Rows[i - 1]["Reason"]);
                    sPropertyDataType = Convert.ToString(Property.Rows[i - 1]["Property Type"]);
                    sOriginalValue = (Property.Rows[i - 1]["Old Value"]);
                    sNewValue = Property.Rows[i - 1]["New Value"];
                    sAuditType = Convert.ToString(Property.Rows[i - 1]["Audit Type"]);
                    if (Property.Rows[i - 1]["Additional Info"] != System.DBNull.Value)
                    {
                        sAddionalInfo = Convert.ToString(Property.Rows[i - 1]["Additional Info"]);
                        if (sAddionalInfo.Trim().Length > 50)
                        {
                            sAddionalInfo = sAddionalInfo.Substring(0, 50);
                        }
                    }
                    else
                    {
                        sAddionalInfo = "";
                    }

                    // Same 4000-character clip, here compared against the DataTypes.STRING
                    // constant.
                    if (sPropertyDataType == DataTypes.STRING)
                    {
                        if (sOriginalValue.ToString().Trim().Length > 4000)
                        {
                            sOriginalValue = sOriginalValue.ToString().Substring(0, 4000);
                        }
                        if (sNewValue.ToString().Trim().Length > 4000)
                        {
                            sNewValue = sNewValue.ToString().Substring(0, 4000);
                        }
                    }

                    object[,] optionalParameters = new[,] { 	{ "OBJECTTYPE", "STRING", sObjectType }, 	
                                    {"OBJECTID", "STRING", sObjectID }, 	
                                    {"PROPERTYNAME", "STRING", sPropertyName },
                                    {"PROPERTYDATATYPE", "STRING", sPropertyDataType },
                                    {"OLDVALUETEXT", "STRING", null },
                                    {"NEWVALUETEXT", "STRING", null },
                                    {"OLDVALUENUMBER", "NUMBER", null},
                                    {"NEWVALUENUMBER", "NUMBER", null},
                                    {"OLDVALUEDATE", "DATETIME", null},
                                    {"NEWVALUEDATE", "DATETIME", null },
                                    {"REASON","STRING",sReason },
                                    {"ADDITIONALINFORMATION" , "STRING" , sAddionalInfo},
                                    {"AUDITTYPE" , "STRING" , sAuditType},
                                    {"OLDLONGTEXT" , "STRING" , null},
                                    {"NEWLONGTEXT" , "STRING" , null}
                                     };

                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.STRING:
                            optionalParameters[4, 2] = sOriginalValue;
                            optionalParameters[5, 2] = sNewValue;
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INT64:
                            optionalParameters[6, 2] = sOriginalValue;
                            optionalParameters[7, 2] = sNewValue;
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            optionalParameters[8, 2] = sOriginalValue;
                            optionalParameters[9, 2] = sNewValue;
                            break;
                        case DataTypes.TEXT:
                            optionalParameters[13, 2] = sOriginalValue;
                            optionalParameters[14, 2] = sNewValue;
                            break;
                    }

                    // The checksum input holds the raw old and new values, including date values
                    // before they are parsed below.
                    string checksum = LWChecksumGenerator.GenerateChecksum(optionalParameters, "AUDITTRAIL", currentChecksumVersion);

                    switch (sPropertyDataType)
                    {
                        case DataTypes.CHAR:
                        case DataTypes.BYTE:
                        case DataTypes.STRING:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUETEXT,NEWVALUETEXT,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                        case DataTypes.FLOAT:
                        case DataTypes.DECIMAL:
                        case DataTypes.INT:
                        case DataTypes.INT16:
                        case DataTypes.INT32:
                        case DataTypes.INTEGER:
                        case DataTypes.DOUBLE:
                        case DataTypes.LONG:
                        case DataTypes.SINGLE:
                        case DataTypes.INT64:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUENUMBER,NEWVALUENUMBER,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                        case DataTypes.DATE:
                        case DataTypes.DATETIME:
                            // An empty or DBNull old or new value keeps MinValue and is written as
                            // NULL; otherwise its text is parsed by
                            // LWAuthenticateUtility.ToDateTime and rendered as a literal. For
                            // example, a DBNull old value and a filled new value produce NULL in
                            // OLDVALUEDATE and a date literal in NEWVALUEDATE. A parsed date equal
                            // to MinValue is also written as NULL.
                            if (!string.IsNullOrEmpty(Convert.ToString(sOriginalValue)))
                            {
                                //value is not nothing hence checking to assign value
                                originalDateTime = LWAuthenticateUtility.ToDateTime(Convert.ToString(sOriginalValue));
                            }
                            if (!string.IsNullOrEmpty(Convert.ToString(sNewValue)))
                            {
                                //value is not nothing hence checking to assign value
                                newDateTime = LWAuthenticateUtility.ToDateTime(Convert.ToString(sNewValue));
                            }

                            // This branch has no question marks, which is why the parameters below
                            // are added only for types other than DATE and DATETIME.
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID, PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDVALUEDATE,NEWVALUEDATE,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "'," + (originalDateTime == DateTime.MinValue ? "NULL" : LWAuthenticateUtility.QueryDateTime(originalDateTime, LogonInfo.DatabaseType)) + "," + (newDateTime == DateTime.MinValue ? "NULL" : LWAuthenticateUtility.QueryDateTime(newDateTime, LogonInfo.DatabaseType)) +
                                ",'" + FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";

                            break;
                        case DataTypes.TEXT:
                            strSQL = "Insert Into AUDITTRAIL (OBJECTTYPE,OBJECTID,PROPERTYNAME, USERID, CHANGEDATETIME,PROPERTYDATATYPE,OLDLONGTEXT,NEWLONGTEXT,REASON,AUDITTYPE,AdditionalInformation, AUDITCHECKSUM, CHECKSUMVERSION)" +
                                " Values ('" + FixSingleQuotes4SQL(sObjectType) + "','" + FixSingleQuotes4SQL(sObjectID) + "','" + FixSingleQuotes4SQL(sPropertyName) + "','" + FixSingleQuotes4SQL(sUsrID) +
                                "'," + LWAuthenticateUtility.QueryDateTime(DateTime.Now, LogonInfo.DatabaseType) + ",'" + sPropertyDataType + "',?,?,'" +
                                FixSingleQuotes4SQL(sReason) + "','" + FixSingleQuotes4SQL(sAuditType) + "','" + FixSingleQuotes4SQL(sAddionalInfo) + "','" + FixSingleQuotes4SQL(checksum) + "','" + currentChecksumVersion.ToString() + "')";
                            break;
                    }

                    // Each row gets a new OleDbCommand on the one open connection.
                    cmmdAudit = new System.Data.OleDb.OleDbCommand(strSQL, con);

                    cmmdAudit.CommandType = CommandType.Text;
                    // The check compares against the literal names DATE and DATETIME; every other
                    // type gets two parameters. OleDb binds question marks by position, so the
                    // names p1 and p2 have no effect, but the order (old value, then new value)
                    // does.
                    if (!sPropertyDataType.Equals("DATE") && !sPropertyDataType.Equals("DATETIME"))
                    {
                        System.Data.OleDb.OleDbParameter p1 = new System.Data.OleDb.OleDbParameter("p1", sOriginalValue);
                        System.Data.OleDb.OleDbParameter p2 = new System.Data.OleDb.OleDbParameter("p2", sNewValue);
                        cmmdAudit.Parameters.Add(p1);
                        cmmdAudit.Parameters.Add(p2);
                    }

                    // Runs inside the loop, so each table row is sent as its own statement.
                    cmmdAudit.ExecuteNonQuery();
                }
                return;
            }
            catch (Exception X)
            {
                // Logs only the exception message, together with the product name, the assembly
                // name, the file and class names and the connection string passed in, then
                // swallows the exception like the other constructors.
                LWErrorHandler.LogErrorToDB(X.Message.ToString(), System.Enum.GetName(typeof(Error.SECURITY_LEVEL), Error.SECURITY_LEVEL.SEC_INFORMATION), System.Enum.GetName(typeof(Error.LOG_TYPE), Error.LOG_TYPE.ENV_CLT), Application.ProductName,
                    Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LwAudit.cs", "LWAudit", ConnectionString);
                return;
            }
            finally
            {
                // Closes the OleDb connection on every path once it has been opened.
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }


        /// <summary>
        /// This function will replace single quote in a given string with ('')
        /// so as to neutralize its significance and make it usable in SQL StatAUDITTRAILments.
        /// </summary>
        /// <param name="string2Fix">String to Fix</param>
        /// <returns>Replaced single quote string</returns>
        public static string FixSingleQuotes4SQL(string string2Fix)
        {
            // Null and empty input both return an empty string. Otherwise each single quote is
            // doubled, so it's becomes it''s and stays inside one quoted SQL literal. The result
            // is only meaningful when placed between single quotes, as in the statements above.
            string returnstring = "";

            if (!string.IsNullOrEmpty(string2Fix))
            {
                returnstring = string2Fix.Replace("'", "''");
            }
            return returnstring;
        }

        /// <summary>
        /// This function will give ASC code for passed string
        /// </summary>
        /// <param name="CHARACTER">string for which ASC is to be found</param>
        /// <returns>ASC code of string</returns>
        static int ASC(string character)
        {
            // Returns the ASCII code of the first character only, and 0 for an empty string.
            // ASCIIEncoding replaces characters outside 0 to 127 with a question mark, so such a
            // first character returns 63. A null string throws at the Length check.
            if (character.Length > 0)
            {
                byte[] encodedBytes = new byte[character.Length];
                System.Text.ASCIIEncoding asciiEncoding;

                asciiEncoding = new System.Text.ASCIIEncoding();
                // Encodes just one character, starting at index 0, into byte 0 of the buffer; the
                // rest of the buffer stays zero.
                asciiEncoding.GetBytes(character, 0, 1, encodedBytes, 0);
                return encodedBytes[0];
            }
            else
            {
                return 0;
            }
        }
    }


}
