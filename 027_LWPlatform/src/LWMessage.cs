/*
 * Loads one message record by its number and exposes its columns through read-only properties. One
 * constructor gets the record from the messaging service after passing it the current logon
 * details. The other runs a SELECT on BMESSAGEQUEUE over OLE DB with a connection string the
 * caller supplies. Both constructors log any exception and do not rethrow it. A failed load
 * therefore still gives an object, whose fields keep their defaults or whatever was set before the
 * failure. The fields change only inside the constructors, so each instance is a snapshot taken at
 * construction.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Reflection;
using LWServiceConnector;
using PRILETOR.LWCommonLibrary;

namespace LWPlatform
{
    using LWServiceDataContracts = PRILETOR.LWServiceDataContracts;
    using LWServiceContracts = PRILETOR.LWServiceContracts;

    /// <summary>
    /// Summary description for LWMessage.
    /// </summary>
    public class LWMessage
    {
        /// <summary>
        /// Fields start as empty strings, -1 for the two integer flags and DateTime.MinValue for
        /// the dates. Callers see these values when a load fails or finds no record.
        /// </summary>
        private string MsgNumber = "";
        private string MsgType = "";
        private string Sender = "";
        private string Destination = "";
        private string MessageBody = "";
        private string MessageObject = "";
        private string Status = "";
        private string Detail1 = "";
        private string Detail2 = "";
        private string Detail3 = "";
        /// <summary>
        /// The value -1 means nothing was loaded. The OLE DB constructor turns a null column into 0
        /// instead, so an unset lock reads as -1 or 0 depending on which constructor ran.
        /// </summary>
        private int MsgLocked = -1;
        private DateTime StatusUpdateDateTime;
        private DateTime MsgLockDateTime;
        private DateTime CreateDateTime;
        private string CreateUserID = "";
        private DateTime ModDateTime;
        private string ModUserID = "";
        /// <summary>
        /// This stays -1 both when nothing was loaded and when the database column is null.
        /// </summary>
        private int MoveToArchive = -1;

        /// <summary>
        /// None of the properties has a setter, so values only come from the constructors.
        /// </summary>
        public string pStatus
        {
            get
            {
                return Status;
            }
        }

        public string pMsgNumber
        {
            get
            {
                return MsgNumber;
            }
        }

        public string pMsgType
        {
            get
            {
                return MsgType;
            }
        }

        public string pSender
        {
            get
            {
                return Sender;
            }
        }

        public string pDestination
        {
            get
            {
                return Destination;
            }
        }

        public string pMessageBody
        {
            get
            {
                return MessageBody;
            }
        }

        public string pMessageObject
        {
            get
            {
                return MessageObject;
            }
        }

        public string pDetail1
        {
            get
            {
                return Detail1;
            }
        }

        public string pDetail2
        {
            get
            {
                return Detail2;
            }
        }

        public string pDetail3
        {
            get
            {
                return Detail3;
            }
        }

        /// <summary>
        /// The date properties return DateTime.MinValue when no record was loaded, or on the OLE DB
        /// path when the column was null.
        /// </summary>
        public DateTime pStatusUpdateDateTime
        {
            get
            {
                return StatusUpdateDateTime;
            }
        }

        public int pMsgLocked
        {
            get
            {
                return MsgLocked;
            }
        }

        public DateTime pMsgLockDateTime
        {
            get
            {
                return MsgLockDateTime;
            }
        }

        public DateTime pCreateDateTime
        {
            get
            {
                return CreateDateTime;
            }
        }

        public string pCreateUserID
        {
            get
            {
                return CreateUserID;
            }
        }

        public DateTime pModDateTime
        {
            get
            {
                return ModDateTime;
            }
        }

        public string pModUserID
        {
            get
            {
                return ModUserID;
            }
        }

        public int pMoveToArchive
        {
            get
            {
                return MoveToArchive;
            }
        }

        /// <summary>
        /// ConnectMessageService assigns this channel in the first constructor, and the finally
        /// block closes it before that constructor returns.
        /// </summary>
        PRILETOR.LWServiceContracts.ILWMessaging proxyMessagingService;

        /// <summary>
        /// Service path: connect, send the session's user details, then fetch the message by its
        /// integer id.
        /// </summary>
        public LWMessage(string strMessageNumber)
        {
            try
            {
                ConnectLWDataService objConnect = new ConnectLWDataService();
                // If no channel is obtained, the constructor returns with every field at its
                // default. The finally block still runs and passes this field to
                // CloseClientChannel.
                if (!objConnect.ConnectMessageService(LogonInfo.PlatformServerPath, string.Empty, out proxyMessagingService))
                {
                    return;
                }

                PRILETOR.LWServiceDataContracts.LWMessage objLWMsg;

                // The service receives these credentials and database settings through
                // ConnectToLWService, and that happens before GetMessage is called.
                PRILETOR.LWServiceDataContracts.LWUser proxyUser = new LWServiceDataContracts.LWUser();
                proxyUser.UserInitials = LogonInfo.UserInitials;
                proxyUser.Password = LogonInfo.Password;
                proxyUser.DatabaseName = LogonInfo.DatabaseName;
                // The check ignores case, so "oracle" also maps to Oracle. Any other value,
                // including an empty one, maps to SQLServer.
                proxyUser.DatabaseType = LogonInfo.DatabaseType.ToUpperInvariant().Equals("ORACLE") ? LWServiceDataContracts.LWDatabaseType.Oracle : LWServiceDataContracts.LWDatabaseType.SQLServer;
                proxyUser.LanguageID = LogonInfo.SelectedLanguageID;
                proxyUser.WorkstationID = LogonInfo.WorkStationName;
                proxyUser.ValidatedUserData(LogonInfo.IsUserValidated, string.Empty, LogonInfo.UserID, LogonInfo.ConnectionString);

                proxyMessagingService.ConnectToLWService(proxyUser);

                int intMsgID;
                // A non-numeric number such as "A12" skips the fetch and leaves MsgNumber empty. "
                // 42 " parses to 42 because TryParse's default style allows surrounding
                // whitespace, and MsgNumber then keeps the string exactly as it was passed.
                if (Int32.TryParse(strMessageNumber, out intMsgID))
                {
                    objLWMsg = proxyMessagingService.GetMessage(intMsgID);
                    // MsgNumber is set before the null check. A message the service does not
                    // return still reports the requested number, while every other field keeps its
                    // default.
                    MsgNumber = strMessageNumber;
                    if (objLWMsg != null)
                    {
                        Sender = objLWMsg.Sender;
                        MessageBody = objLWMsg.MessageBody;
                        MessageObject = objLWMsg.MessageObject;
                        Destination = objLWMsg.Destination;
                        // The service's type and status values are stored as strings through
                        // ToString.
                        MsgType = objLWMsg.MsgType.ToString();
                        Status = objLWMsg.Status.ToString();
                        Detail1 = objLWMsg.Detail1;
                        Detail2 = objLWMsg.Detail2;
                        Detail3 = objLWMsg.Detail3;
                        MsgLocked = objLWMsg.MsgLocked;
                        MsgLockDateTime = objLWMsg.MsgLockDateTime;
                        StatusUpdateDateTime = objLWMsg.StatusUpdateDateTime;
                        CreateDateTime = objLWMsg.CreateDateTime;
                        CreateUserID = objLWMsg.CreateUserID;
                        ModDateTime = objLWMsg.ModDateTime;
                        ModUserID = objLWMsg.ModUserID;
                        MoveToArchive = objLWMsg.MoveToArchive;
                    }
                }

                return;
            }

            #region Exception

            catch (System.ServiceModel.FaultException<LWServiceDataContracts.LWError> objError)
            {
                // This clause comes first because FaultException<LWError> derives from
                // FaultException. FaultException and CommunicationObjectFaultedException both
                // derive from CommunicationException, so each specific clause must come before the
                // general ones or the compiler rejects it.
                LWServiceDataContracts.LWError lwError = objError.Detail;

                // When the fault carries no detail, nothing is logged. Every other clause always
                // logs.
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.SYSTEM.ToString(), lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }
                return;
            }
            catch (System.ServiceModel.FaultException objFault)
            {
                LWErrorHandler.LogErrorToDB(objFault, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return;
            }
            catch (System.ServiceModel.CommunicationObjectFaultedException comObjFaultEx)
            {
                LWErrorHandler.LogErrorToDB(comObjFaultEx, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return;
            }
            catch (System.ServiceModel.CommunicationException comObjEx)
            {
                LWErrorHandler.LogErrorToDB(comObjEx, Error.SECURITY_LEVEL.LOW.ToString(), Error.LOG_TYPE.SYSTEM.ToString());
                return;
            }
            catch (System.Exception exGeneral)
            {
                // Only exceptions not caught by the service-related clauses are logged as HIGH and
                // FATAL. Service faults and communication failures are logged as LOW and SYSTEM.
                LWErrorHandler.LogErrorToDB(exGeneral, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.FATAL.ToString());
                return;
            }
            #endregion

            finally
            {
                // This runs on every exit, including the early return after a failed connect and
                // each catch clause.
                LWClientChannelHelper.CloseClientChannel<LWServiceContracts.ILWMessaging>(proxyMessagingService);
            }
        }

        /// <summary>
        /// Direct database path: skips the service and reads the row through the given OLE DB
        /// connection string.
        /// </summary>
        public LWMessage(string strMessageNumber, string ConnectionString)
        {
            DataSet dsMessage = new DataSet();
            try
            {
                // For non-numeric input or a failed query, GetMessageDetails returns a DataSet
                // with no tables. Tables[0] then throws, and the catch below logs it.
                dsMessage = GetMessageDetails(strMessageNumber, ConnectionString);
                // Unlike the service constructor, this sets MsgNumber even when the number does
                // not parse or no row matches.
                MsgNumber = strMessageNumber;
                // Only the first row is read if several match.
                if (dsMessage.Tables[0].Rows.Count > 0)
                {
                    // Each column maps DBNull to a fallback: an empty string for text, 0 for
                    // MsgLocked, -1 for MoveToArchive, and the unchanged field value for dates.
                    Sender = (dsMessage.Tables[0].Rows[0]["Sender"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Sender"].ToString() : "";
                    MessageBody = (dsMessage.Tables[0].Rows[0]["MessageBody"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["MessageBody"].ToString() : "";
                    MessageObject = (dsMessage.Tables[0].Rows[0]["MessageObject"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["MessageObject"].ToString() : "";
                    Destination = (dsMessage.Tables[0].Rows[0]["Destination"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Destination"].ToString() : "";
                    MsgType = (dsMessage.Tables[0].Rows[0]["MsgType"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["MsgType"].ToString() : "";
                    Status = (dsMessage.Tables[0].Rows[0]["Status"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Status"].ToString() : "";
                    Detail1 = (dsMessage.Tables[0].Rows[0]["Detail1"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Detail1"].ToString() : "";
                    Detail2 = (dsMessage.Tables[0].Rows[0]["Detail2"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Detail2"].ToString() : "";
                    Detail3 = (dsMessage.Tables[0].Rows[0]["Detail3"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["Detail3"].ToString() : "";
                    MsgLocked = (dsMessage.Tables[0].Rows[0]["MsgLocked"] != DBNull.Value) ? Convert.ToInt32(dsMessage.Tables[0].Rows[0]["MsgLocked"]) : 0;
                    // For example, a null MsgLockDateTime leaves pMsgLockDateTime at
                    // DateTime.MinValue. A value Convert.ToDateTime cannot handle throws and skips
                    // every assignment after it.
                    MsgLockDateTime = (dsMessage.Tables[0].Rows[0]["MsgLockDateTime"] != DBNull.Value) ? MsgLockDateTime = Convert.ToDateTime(dsMessage.Tables[0].Rows[0]["MsgLockDateTime"]) : MsgLockDateTime;
                    StatusUpdateDateTime = (dsMessage.Tables[0].Rows[0]["StatusUpdateDateTime"] != DBNull.Value) ? StatusUpdateDateTime = Convert.ToDateTime(dsMessage.Tables[0].Rows[0]["StatusUpdateDateTime"]) : StatusUpdateDateTime;
                    CreateDateTime = (dsMessage.Tables[0].Rows[0]["CreateDateTime"] != DBNull.Value) ? CreateDateTime = Convert.ToDateTime(dsMessage.Tables[0].Rows[0]["CreateDateTime"]) : CreateDateTime;
                    CreateUserID = (dsMessage.Tables[0].Rows[0]["CreateUserID"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["CreateUserID"].ToString() : "";
                    ModDateTime = (dsMessage.Tables[0].Rows[0]["ModDateTime"] != DBNull.Value) ? ModDateTime = Convert.ToDateTime(dsMessage.Tables[0].Rows[0]["ModDateTime"]) : ModDateTime;
                    ModUserID = (dsMessage.Tables[0].Rows[0]["ModUserID"] != DBNull.Value) ? dsMessage.Tables[0].Rows[0]["ModUserID"].ToString() : "";
                    // The fallback -1 equals the field default, so a null MoveToArchive looks the
                    // same as no row at all.
                    MoveToArchive = (dsMessage.Tables[0].Rows[0]["MoveToArchive"] != DBNull.Value) ? Convert.ToInt32(dsMessage.Tables[0].Rows[0]["MoveToArchive"]) : -1;
                }
            }
            catch (Exception exGeneral)
            {
                // The connection string and the class and constructor names are logged. The
                // exception is not rethrown, so callers can only tell a failed load from the
                // default field values.
                LWErrorHandler.LogErrorToDB(exGeneral.Message.ToString(), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.FATAL.ToString(),
                    Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWMessage", "LWMessage", ConnectionString);
            }
        }

        /// <summary>
        /// Runs the same query through the session database from LogonInfo instead of a supplied
        /// connection. It returns an empty DataSet for non-numeric input or a failed query.
        /// </summary>
        private DataSet GetMessageDetails(string strMsgNumber)
        {
            DataSet dsMessage = new DataSet();
            string strSQL = "";

            int intMsgNumber;
            // The value is parsed to an int first, so only a number, never the raw string, is put
            // into the SQL. For example, "42" gives "SELECT * FROM BMESSAGEQUEUE WHERE MsgNumber =
            // 42".
            if (!Int32.TryParse(strMsgNumber, out intMsgNumber))
            {
                return dsMessage;
            }

            strSQL = "SELECT * FROM BMESSAGEQUEUE WHERE MsgNumber = " + intMsgNumber;

            try
            {
                dsMessage = LogonInfo.CreateDatabase().ExecuteDataSet(CommandType.Text, strSQL);
                return dsMessage;
            }
            catch (Exception exGeneral)
            {
                LWErrorHandler.LogErrorToDB(exGeneral, Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.FATAL.ToString());
                return dsMessage;
            }
        }

        /// <summary>
        /// The OLE DB variant used by the second constructor. It opens its own connection for this
        /// one query and closes it before returning.
        /// </summary>
        private DataSet GetMessageDetails(string strMsgNumber, string ConnectionString)
        {
            DataSet dsMsgDetails = new DataSet();
            string strSQL = "";
            System.Data.OleDb.OleDbConnection objClientConnection = null;

            int intMsgNumber;
            if (!Int32.TryParse(strMsgNumber, out intMsgNumber))
            {
                return dsMsgDetails;
            }

            // As in the other overload, only the parsed integer is put into the query text.
            strSQL = "SELECT * FROM BMESSAGEQUEUE WHERE MsgNumber = " + intMsgNumber;
            try
            {
                // The connection is opened explicitly, and the finally block closes it whether
                // Fill succeeds or throws.
                objClientConnection = new System.Data.OleDb.OleDbConnection(ConnectionString);
                objClientConnection.Open();
                System.Data.OleDb.OleDbDataAdapter oledbAdapter = new System.Data.OleDb.OleDbDataAdapter(strSQL, objClientConnection);
                // Fill adds one table holding the matching rows. A number with no record gives a
                // table with zero rows rather than no table, which the constructor's row count
                // check handles.
                oledbAdapter.Fill(dsMsgDetails);
                return dsMsgDetails;
            }
            catch (Exception exGeneral)
            {
                // After logging, the DataSet is returned in whatever state it reached, which is
                // what the constructor then reads.
                LWErrorHandler.LogErrorToDB(exGeneral.Message.ToString(), Error.SECURITY_LEVEL.HIGH.ToString(), Error.LOG_TYPE.FATAL.ToString(),
                    Application.ProductName, Assembly.GetExecutingAssembly().FullName, Assembly.GetExecutingAssembly().FullName, "LWMessage", "GetMessageDetails", ConnectionString);
                return dsMsgDetails;
            }
            finally
            {
                // The null check covers a connection constructor that threw before assignment, for
                // example on a malformed connection string.
                if (objClientConnection != null)
                {
                    objClientConnection.Close();
                }
            }
        }
    }
}
