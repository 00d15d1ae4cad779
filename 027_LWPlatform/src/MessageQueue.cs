/*
 * Client-side access to a message queue that creates, locks, unlocks, re-statuses, deletes and
 * lists messages through a WCF messaging service. A few reads and the purge go straight to the
 * database through LogonInfo.CreateDatabase. Service-backed methods first call
 * ConnectToMessagingService, which refills the static proxy and user fields, then call the
 * service. Most of them retry once after a CommunicationException by reconnecting and repeating
 * the call, and close the channel in a finally block. Errors are logged through
 * LWErrorHandler.LogErrorToDB and turned into sentinel results such as 0, -1, -2, null or an empty
 * list instead of being rethrown. Because the proxy is a static field, every caller in the process
 * works through the same reference.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.ServiceModel;
using Microsoft.Practices.EnterpriseLibrary.Data;
using PRILETOR.LWCommonLibrary;
using PRILETOR.LWServiceContracts;
using PRILETOR.LWServiceDataContracts;
using LWServiceConnector;

namespace LWPlatform
{
    using LWServiceContracts = PRILETOR.LWServiceContracts;
    using LWServiceDataContracts = PRILETOR.LWServiceDataContracts;

    /// <summary>
    /// Holds static members plus two instance methods, GetMessages and GetMessagesFromCriteria. All
    /// of them work through the same static proxy fields, so an instance carries no state of its
    /// own.
    /// </summary>
    public class MessageQueue
    {
        /// <summary>
        /// These enum names are the only MsgType strings CreateNewMessage accepts. Matching is
        /// exact and case-sensitive, so "EMAIL" passes while "Email" returns -1.
        /// </summary>
        public enum MESSAGE_TYPE { EMAIL,DESKTOP,REPORT_REQUEST,TRANSITION_NOTIFICATION,SCANDAEMON }
        /// <summary>
        /// Client-side statuses that UpdateMessageStatus maps one to one onto the service's
        /// MessageStatus values.
        /// </summary>
        public enum STATUS { SERVICED,UNSERVICED,PARTIAL }

        /// <summary>
        /// Reassigned through the out parameter on every ConnectToMessagingService call and handed
        /// to LWClientChannelHelper.CloseClientChannel in the finally blocks. Being static, its
        /// value at any moment is whatever the most recent connect in the process produced.
        /// </summary>
        static LWServiceContracts.ILWMessaging proxyMessagingService;
        /// <summary>
        /// Rebuilt from LogonInfo on each successful connect and passed to ConnectToLWService, so
        /// it always reflects the current logon values.
        /// </summary>
        static LWServiceDataContracts.LWUser theLWUser;
        static int messageServiceConnectionAttemptCount = 0;  

        /// <summary>
        /// Returns the re-service interval.
        /// </summary>
        /// <returns>int</returns>
        public static int ReServiceInterval
        {
            // Has no backing field, so every read queries the SYSMGR table again. It yields 0 when
            // the setting is missing or the query fails.
            get
            {
                return GetReServiceInterval();
            }
        }

        /// <summary>
        /// This method creates a new message in the database and returns the message number.
        /// </summary>
        /// <param name="MsgType">The Message Type.</param>
        /// <param name="Sender">The Sender.</param>
        /// <param name="Destination">The Destination.</param>
        /// <param name="MessageBody"> The Message Body.</param>
        /// <param name="Detail1">The Detail No.1</param>
        /// <param name="Detail2">The Detail No.2</param>
        /// <param name="Detail3">The Detail No.3</param>
        /// <param name="CreateUserID"> The User ID</param>
        /// <returns>Message Number.</returns>
        public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, string CreateUserID, string exeProgram, string exeProgramArg)
        {
            string Status = STATUS.UNSERVICED.ToString();
            string statusUpdateDatetime = DateTime.Now.ToString();
            // Result codes for the CreateNewMessage overloads: 0 for an empty type, -1 for an
            // unknown type, and -2 when creation fails. Otherwise the number the service returns
            // is passed back. The -2 also stays in place when a fault is caught and only logged
            // below.
            int intMessageNumber = -2;

            try
            {
                // A null MsgType does not compare equal to the empty string here. It then fails
                // every comparison in the next check and returns -1, whereas "" returns 0.
                if (System.String.Compare(MsgType,"")==0)
                {
                    return 0;
                }

                // String.Compare without options is case-sensitive. For example, "desktop" is
                // rejected with -1 before the upper-casing switch below is ever reached.
                if (String.Compare(MsgType, MESSAGE_TYPE.DESKTOP.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.EMAIL.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.SCANDAEMON.ToString().Trim()) != 0)
                {
                    return -1;
                }

                // The boolean result is not checked. Any exception the service call then raises is
                // handled by the catch blocks that follow.
                ConnectToMessagingService();

                LWServiceDataContracts.LWMessage message = new LWServiceDataContracts.LWMessage();

                // Converts the validated text into the service's MessageType enum. The default
                // case maps to DESKTOP.
                switch (MsgType.ToUpperInvariant())
                {
                    case "DESKTOP":
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                    case "EMAIL":
                        message.MsgType = LWServiceDataContracts.MessageType.EMAIL;
                        break;
                    case "REPORT_REQUEST":
                        message.MsgType = LWServiceDataContracts.MessageType.REPORT_REQUEST;
                        break;
                    case "SCANDAEMON":
                        message.MsgType = LWServiceDataContracts.MessageType.SCANDAEMON;
                        break;
                    case "TRANSITION_NOTIFICATION":
                        message.MsgType = LWServiceDataContracts.MessageType.TRANSITION_NOTIFICATION;
                        break;
                    default:
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                }

                message.Sender = Sender;
                message.Destination = Destination;
                message.MessageBody = MessageBody;
                // New messages are always sent as UNSERVICED and stamped with local DateTime.Now,
                // whatever the caller intends.
                message.Status = LWServiceDataContracts.MessageStatus.UNSERVICED;
                message.Detail1 = Detail1;
                message.Detail2 = Detail2;
                message.Detail3 = Detail3;
                message.CreateDateTime = DateTime.Now;
                message.CreateUserID = CreateUserID;

                try
                {
                    // This variant also passes the executable program and its argument to the
                    // service along with the message.
                    intMessageNumber = proxyMessagingService.CreateNewMessageWithExeArgs(message, exeProgram, exeProgramArg);
                }
                catch (FaultException<LWError> ex)
                {
                    // The typed fault catch must come before the plain FaultException catch, since
                    // it derives from it and C# rejects a base catch placed ahead of a derived
                    // one. When Detail is null, nothing is logged and the method returns -2.
                    var error = ex.Detail;
                    if (error != null)
                    {
                        LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, error.MethodName);
                    }
                }
                catch (FaultException ex)
                {
                    // Untyped faults are logged and not retried, so the result stays -2.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    // A faulted channel is logged without reconnecting.
                    // CommunicationObjectFaultedException must be caught before its base,
                    // CommunicationException.
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    // Reconnects once and repeats the call. If the retry throws, the exception
                    // escapes to the outer catch, where it is logged as unhandled and -2 is
                    // returned.
                    if (ConnectToMessagingService())
                    {
                        intMessageNumber = proxyMessagingService.CreateNewMessageWithExeArgs(message, exeProgram, exeProgramArg);
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }

                // Returns the service-assigned number on success, or -2 if an inner catch
                // swallowed the failure.
                return intMessageNumber;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                // Any other exception, including a NullReferenceException from a missing proxy, is
                // logged at NORMAL level and reported as -2.
                return -2;
            }
            finally
            {
                // Runs on every exit, including the early returns of 0 and -1, where this call
                // opened no connection. The helper then receives whatever the static field
                // currently holds, which is null if no connect has happened yet.
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }


        /// <summary>
        /// Same validation, field mapping and return codes as the other overloads. This one calls
        /// CreateNewMessageWithArchive and passes the MoveToArchive integer through unchanged.
        /// </summary>
        public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, string CreateUserID, int MoveToArchive)
        {
            string Status = STATUS.UNSERVICED.ToString();
            string statusUpdateDatetime = DateTime.Now.ToString();
            LWServiceDataContracts.LWMessage message = null;
            int intMessageNumber = -2;

            try
            {
                if (System.String.Compare(MsgType,"")==0)
                {
                    return 0;
                }

                if (String.Compare(MsgType, MESSAGE_TYPE.DESKTOP.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.EMAIL.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.SCANDAEMON.ToString().Trim()) != 0)
                {
                    return -1;
                }

                ConnectToMessagingService();

                message = new LWServiceDataContracts.LWMessage();
                
                switch (MsgType.ToUpperInvariant())
                {
                    case "DESKTOP":
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                    case "EMAIL":
                        message.MsgType = LWServiceDataContracts.MessageType.EMAIL;
                        break;
                    case "REPORT_REQUEST":
                        message.MsgType = LWServiceDataContracts.MessageType.REPORT_REQUEST;
                        break;
                    case "SCANDAEMON":
                        message.MsgType = LWServiceDataContracts.MessageType.SCANDAEMON;
                        break;
                    case "TRANSITION_NOTIFICATION":
                        message.MsgType = LWServiceDataContracts.MessageType.TRANSITION_NOTIFICATION;
                        break;
                    default:
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                }

                message.Sender = Sender;
                message.Destination = Destination;
                message.MessageBody = MessageBody;
                message.Status = LWServiceDataContracts.MessageStatus.UNSERVICED;
                message.Detail1 = Detail1;
                message.Detail2 = Detail2;
                message.Detail3 = Detail3;
                message.CreateDateTime = DateTime.Now;
                message.CreateUserID = CreateUserID;

                try
                {
                    // A typed LWError fault from this first call is caught by the inner
                    // FaultException catch below, because that catch also covers the derived type.
                    // It is logged from the exception object rather than from the detail fields.
                    intMessageNumber = proxyMessagingService.CreateNewMessageWithArchive(message, MoveToArchive);
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        // Exceptions from this retry leave the inner try and reach the outer
                        // catches. A typed fault here is logged with its detail fields at the
                        // outer typed catch.
                        intMessageNumber = proxyMessagingService.CreateNewMessageWithArchive(message, MoveToArchive);
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }

                return intMessageNumber;
            }
            catch (FaultException<LWError> ex)
            {
                // Only the retry inside the CommunicationException handler can deliver a typed
                // fault to this point. A null Detail skips logging but still returns -2.
                var error = ex.Detail;
                if (error != null)
                {
                    LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, error.MethodName);
                }
                return -2;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return -2;
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }

        /// <summary>
        /// Plain overload that sends only the message fields through the service's
        /// CreateNewMessage, with no archive flag and no executable arguments. Validation and
        /// return codes match the other overloads.
        /// </summary>
        public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, string CreateUserID)
        {
            string Status = STATUS.UNSERVICED.ToString();
            string statusUpdateDatetime = DateTime.Now.ToString();
            int intMessageNumber = -2;

            try
            {
                if (System.String.Compare(MsgType,"")==0)
                {
                    return 0;
                }

                if (String.Compare(MsgType, MESSAGE_TYPE.DESKTOP.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.EMAIL.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim()) != 0
                    && String.Compare(MsgType, MESSAGE_TYPE.SCANDAEMON.ToString().Trim()) != 0)
                {
                    return -1;
                }
                // The connection is opened only after both validation checks pass. The early
                // returns of 0 and -1 therefore never contact the service.
                ConnectToMessagingService();
                LWServiceDataContracts.LWMessage message = new LWServiceDataContracts.LWMessage();

                switch (MsgType.ToUpperInvariant())
                {
                    case "DESKTOP":
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                    case "EMAIL":
                        message.MsgType = LWServiceDataContracts.MessageType.EMAIL;
                        break;
                    case "REPORT_REQUEST":
                        message.MsgType = LWServiceDataContracts.MessageType.REPORT_REQUEST;
                        break;
                    case "SCANDAEMON":
                        message.MsgType = LWServiceDataContracts.MessageType.SCANDAEMON;
                        break;
                    case "TRANSITION_NOTIFICATION":
                        message.MsgType = LWServiceDataContracts.MessageType.TRANSITION_NOTIFICATION;
                        break;
                    default:
                        message.MsgType = LWServiceDataContracts.MessageType.DESKTOP;
                        break;
                }

                message.Sender = Sender;
                message.Destination = Destination;
                message.MessageBody = MessageBody;
                message.Status = LWServiceDataContracts.MessageStatus.UNSERVICED;
                message.Detail1 = Detail1;
                message.Detail2 = Detail2;
                message.Detail3 = Detail3;
                message.CreateDateTime = DateTime.Now;
                message.CreateUserID = CreateUserID;

                try
                {
                    // Any fault type, including a typed LWError fault, lands in the FaultException
                    // catch below and is logged from the exception object. The result then stays
                    // -2.
                    intMessageNumber = proxyMessagingService.CreateNewMessage(message);
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        // A failed retry propagates to the outer catch and returns -2.
                        intMessageNumber = proxyMessagingService.CreateNewMessage(message);
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }

                return intMessageNumber;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return -2;
            }            
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }


        /// <summary>
        /// This method checks for Message Send Privilege.
        /// </summary>
        /// <returns>Boolean</returns>
        public static bool chkMsgPriv()
        {
            // Queries the database directly rather than going through the messaging service, so no
            // channel is opened or closed here.
            try
            {
                string sqlCmd = "";

                Database db = LogonInfo.CreateDatabase();

                // LogonInfo.UserID is converted to an integer before being put into the query. A
                // non-numeric id throws, and the catch returns false.
                sqlCmd = "SELECT COUNT(*) FROM URESOURCE WHERE UNUMBER=" + Convert.ToInt32(LogonInfo.UserID).ToString() + " AND URTYPE='PRIV' AND URVALUE='SEND_MESSAGE'";

                // Only a count of exactly 1 grants the privilege. For example, 0 rows gives false,
                // and 2 duplicate SEND_MESSAGE rows also give false.
                if (Convert.ToInt32(db.ExecuteScalar(CommandType.Text, sqlCmd)) == 1)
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
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return false;
            }
        }


        /// <summary>
        /// This method deletes a message from the database for the specified Message Number.
        /// </summary>
        /// <param name="MsgNumber">The Message Number.</param>
        /// <returns>0 for no success, 1 for success.</returns>
        public static int DeleteMessage(string MsgNumber)
        {
            // Result codes: 1 when the service reports the delete succeeded, and 0 for an
            // unparsable number, a false reply, or any exception.
            int result = 0;

            try
            {
                int messageNumber = -1;

                // The text must parse as an int. For example, "abc" returns 0 without connecting,
                // though the finally block still hands the static proxy to the close helper.
                if(int.TryParse(MsgNumber, out messageNumber))
                {
                    ConnectToMessagingService();

                    // There is no reconnect-and-retry here. A communication failure goes straight
                    // to the outer catch and yields 0.
                    if (proxyMessagingService.DeleteMessage(messageNumber))
                    {
                        result = 1;
                    }

                    return result;
                }

                return 0;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return 0;
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }


        /// <summary>
        /// Gets the message for the specified message number.
        /// </summary>
        /// <param name="MsgNumber">Message Number.</param>
        /// <returns>Message</returns>
        public static LWMessage GetMessage(string MsgNumber)
        {
            // Stays null if the constructor below throws, because the assignment never completes.
            // The catch therefore returns null.
            LWMessage LWMessage = null;

            try
            {
                // The message is built from the number string by the LWMessage constructor. This
                // method opens no service connection.
                LWMessage = new LWMessage(MsgNumber);

                return LWMessage;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return LWMessage;
            }
        }

        /// <summary>
        /// Builds a SELECT over BMESSAGEQUEUE from a lock-status filter and the recognised keys in
        /// MsgQuery. It returns the MsgNumber in the first row the database returns, or 0 when
        /// nothing matches or an error occurs.
        /// </summary>
        public static int GetMessageByQuery(int MsgOffset, Hashtable MsgQuery, string LockStatus)
        {
            DataSet ds = new DataSet();
            string strSQL = "";
            string criteria = "";

            int newMsgOffset = 0;
            int queryLockStatus = -1;

            try
            {
                // Upper-cases the status and maps it: LOCKED filters MsgLocked = -1, UNLOCKED
                // filters MsgLocked = 0, and ANY or an empty string drop the lock filter. Any
                // other text keeps the initial -1, so it behaves like LOCKED. A null LockStatus
                // throws, and the catch returns 0.
                switch (LockStatus.ToUpper())
                {
                    case "LOCKED":
                        queryLockStatus = -1;
                        break;
                    case "UNLOCKED":
                        queryLockStatus = 0;
                        break;                    
                    case "ANY":
                        queryLockStatus = 1;
                        break;
                    case "":
                        queryLockStatus = 1;
                        break;
                }

                // Hashtable enumeration order is not fixed, so the AND clauses may appear in any
                // order. Since they are all joined by AND, the result is the same.
                IDictionaryEnumerator enumQuery = MsgQuery.GetEnumerator();

                while (enumQuery.MoveNext())
                {
                    // Keys are matched case-sensitively against the names below. Any unrecognised
                    // key adds no clause and is silently ignored.
                    switch (enumQuery.Key.ToString())
                    {
                        case "MsgType":
                            {
                                // Both sides are upper-cased, so the type match ignores case.
                                // Single quotes are doubled so the value stays one SQL string
                                // literal; for example, O'Neil becomes 'O''Neil'.
                                criteria = criteria + " AND  UPPER(MsgType) = '" + enumQuery.Value.ToString().ToUpper().Replace("'", "''") + "'";
                                break;
                            }
                        case "Sender":
                            {
                                // Unlike MsgType and Status, text columns such as Sender are
                                // compared exactly as given, with only quote doubling applied.
                                criteria = criteria + " AND  Sender = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "Destination":
                            {
                                criteria = criteria + " AND  Destination = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "MessageBody":
                            {
                                criteria = criteria + " AND  MessageBody = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "Status":
                            {
                                // Status is matched case-insensitively, so "unserviced" becomes
                                // 'UNSERVICED'.
                                criteria = criteria + " AND  UPPER(Status) = '" + enumQuery.Value.ToString().ToUpper().Replace("'", "''") + "'";
                                break;
                            }
                        case "Detail1":
                            {
                                criteria = criteria + " AND  Detail1 = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "Detail2":
                            {
                                criteria = criteria + " AND  Detail2 = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "Detail3":
                            {
                                criteria = criteria + " AND  Detail3 = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "StatusUpdateDateTime":
                            {
                                // Date columns are compared as quoted text. The value's ToString
                                // output must match what the database accepts for that column.
                                criteria = criteria + " AND  StatusUpdateDateTime = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "MsgLocked":
                            {
                                // Convert.ToInt32 turns true into 1, and a null value into 0,
                                // which gives "MsgLocked = 0". A non-numeric string throws, and
                                // the method returns 0.
                                criteria = criteria + " AND  MsgLocked = " + Convert.ToInt32(enumQuery.Value).ToString();
                                break;
                            }
                        case "MsgLockDateTime":
                            {
                                criteria = criteria + " AND  MsgLockDateTime = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "CreateDateTime":
                            {
                                criteria = criteria + " AND  CreateDateTime = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "CreateUserID":
                            {
                                criteria = criteria + " AND  CreateUserID = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "ModDateTime":
                            {
                                criteria = criteria + " AND  ModDateTime = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "ModUserID":
                            {
                                criteria = criteria + " AND  ModUserID = '" + enumQuery.Value.ToString().Replace("'", "''") + "'";
                                break;
                            }
                        case "MoveToArchive":
                            {
                                // Numeric like MsgLocked: the value is inserted unquoted after
                                // Convert.ToInt32.
                                criteria = criteria + " AND  MoveToArchive = " + Convert.ToInt32(enumQuery.Value).ToString();
                                break;
                            }
                    }
                }

                // Example: offset 100, UNLOCKED, {Status: "unserviced"} produces "... Where
                // MsgNumber >= 100 AND MsgLocked =  0  AND  UPPER(Status) = 'UNSERVICED'". Each
                // clause begins with AND, which is why the base query always supplies the WHERE.
                if (queryLockStatus == 1)
                {
                    strSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " + MsgOffset + " " + criteria;
                }
                else
                {
                    strSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " + MsgOffset + " AND MsgLocked =  " + queryLockStatus + " " + criteria;
                }

                // The using block disposes the DataSet returned by ExecuteDataSet once the first
                // row has been read.
                using (ds = LogonInfo.CreateDatabase().ExecuteDataSet(CommandType.Text, strSQL))
                {

                    // A 0 here means nothing matched. Error paths also return 0, so callers see
                    // the same value in both cases.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // Only the first row is read. The query has no ORDER BY, so this is
                            // the database's first row, not necessarily the smallest number.
                            newMsgOffset = Convert.ToInt32(ds.Tables[0].Rows[0]["MsgNumber"]);
                        }
                    }
                }
                return newMsgOffset;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Returns the first message number at or after the offset that matches the criteria and lock status.
        /// </summary>
        /// <param name="MsgOffset">The lowest message number to consider.</param>
        /// <param name="Criteria">Additional SQL criteria.</param>
        /// <param name="LockStatus">LOCKED, UNLOCKED, ANY or empty.</param>
        /// <returns>Message number, or 0 if none is found.</returns>
        public static int GetMessageByQuery(int MsgOffset, string Criteria, string LockStatus)
        {
            // Works like the Hashtable overload, except the caller supplies the extra SQL
            // directly.
            DataSet ds = new DataSet();

            string strSQL = "";
            int newMsgOffset = 0;
            int queryLockStatus = -1;

            try
            {
                // Same mapping as the other overload: LOCKED gives -1, UNLOCKED gives 0, ANY or
                // empty removes the filter, and unknown text keeps -1.
                switch (LockStatus.ToUpper())
                {
                    case "LOCKED":
                        queryLockStatus = -1;
                        break;
                    case "UNLOCKED":
                        queryLockStatus = 0;
                        break;
                    case "ANY":
                        queryLockStatus = 1;
                        break;
                    case "":
                        queryLockStatus = 1;
                        break;
                }

                if (queryLockStatus == 1)
                {
                    // Criteria is appended after a single space, so it must start with a connector
                    // such as " AND MsgType = 'EMAIL'". Otherwise the SQL fails to parse and the
                    // catch returns 0.
                    strSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " + MsgOffset + " " + Criteria;
                }
                else
                {
                    strSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " + MsgOffset + " AND MsgLocked =  " + queryLockStatus + " " + Criteria;
                }

                using (ds = LogonInfo.CreateDatabase().ExecuteDataSet(CommandType.Text, strSQL))
                {

                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // As in the other overload, only the first returned row's MsgNumber is
                            // used.
                            newMsgOffset = Convert.ToInt32(ds.Tables[0].Rows[0]["MsgNumber"]);
                        }
                    }
                }
                return newMsgOffset;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return 0;
            }
        }


        /// <summary>
        /// Locks a message from any further modification by other users.
        /// </summary>
        /// <param name="MsgNumber">Message Number.</param>
        public static void LockMessage(string MsgNumber)
        {
            try
            {
                // The connection is opened before the number is parsed. An unparsable number
                // therefore connects and closes without sending anything, and no error is
                // reported.
                ConnectToMessagingService();

                int messageNumber = 0;

                if (int.TryParse(MsgNumber, out messageNumber))
                {
                    try
                    {
                        // The service decides what locking means and returns nothing. Callers
                        // learn of failure only through the error log.
                        proxyMessagingService.LockMessage(messageNumber);
                    }
                    catch (FaultException ex)
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                    catch (CommunicationObjectFaultedException ex)
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                    catch (CommunicationException ex)
                    {
                        // One reconnect and retry. If the retry fails, the outer catch logs it as
                        // an unhandled exception.
                        if (ConnectToMessagingService())
                        {
                            proxyMessagingService.LockMessage(messageNumber);
                        }
                        else
                        {
                            LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }

        /// <summary>
        /// Unlocks a message so that other users can modify it again.
        /// </summary>
        /// <param name="MsgNumber">Message Number.</param>
        public static void UnlockMessage(string MsgNumber)
        {
            // Unlike LockMessage, the number is parsed first. Invalid input skips the connection
            // and the channel close entirely.
            int messageNumber = 0;

            if (int.TryParse(MsgNumber, out messageNumber))
            {
                try
                {
                    // Every exception, communication errors included, goes to the single catch
                    // below. There is no reconnect-and-retry.
                    ConnectToMessagingService();

                    proxyMessagingService.UnlockMessage(messageNumber);
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                }
                finally
                {
                    LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
                }
            }
        }


        /// <summary>
        /// This method updates the Message Status of any message to any new status.
        /// </summary>
        /// <param name="MsgNumber">Message No.</param>
        /// <param name="Status">Message Status</param>
        /// <returns>1 for success, 0 otherwise.</returns>
        public static int UpdateMessageStatus(string MsgNumber, MessageQueue.STATUS Status)
        {
            // Result is 1 only when the first service call returns true. Every other path returns
            // 0.
            int result = 0;

            LWServiceDataContracts.MessageStatus serviceStatus = LWServiceDataContracts.MessageStatus.UNSERVICED;

            int messageNumber = -1;

            // Unparsable input skips the whole try block and falls through to return 0.
            if(int.TryParse(MsgNumber, out messageNumber))
            {

                try
                {
                    ConnectToMessagingService();

                    // Translates the client STATUS enum into the service enum one case at a time.
                    // The initial value of UNSERVICED covers any value outside the three listed.
                    switch (Status)
                    {
                        case MessageQueue.STATUS.PARTIAL:
                            serviceStatus = LWServiceDataContracts.MessageStatus.PARTIAL;
                            break;
                        case MessageQueue.STATUS.SERVICED:
                            serviceStatus = LWServiceDataContracts.MessageStatus.SERVICED;
                            break;
                        case MessageQueue.STATUS.UNSERVICED:
                            serviceStatus = LWServiceDataContracts.MessageStatus.UNSERVICED;
                            break;
                    }

                    if (proxyMessagingService.UpdateMessageStatus(messageNumber, serviceStatus))
                    {
                        result = 1;
                    }

                    // Returning from inside the try still runs the finally block, so the channel
                    // is closed before the caller gets the result.
                    return result;
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    // Reconnects once and resends the same number and status.
                    if (ConnectToMessagingService())
                    {
                        proxyMessagingService.UpdateMessageStatus(messageNumber, serviceStatus);
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }
                catch (Exception ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                    return 0;
                }
                finally
                {
                    LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
                }
            }            
            // Reached for invalid input and after the fault and communication catches, in each
            // case returning 0.
            return result;
        }

        /// <summary>
        /// This method creates a list of messages with message number.
        /// </summary>
        /// <returns>List of Messages.</returns>
        public List<LWServiceDataContracts.LWMessage> GetMessages()
        {
            // Instance method, though it relies on the static proxy and fields like the static
            // members.
            List<LWServiceDataContracts.LWMessage> messages = new List<LWServiceDataContracts.LWMessage>();

            try
            {
                ConnectToMessagingService();

                try
                {
                    messages = new List<LWServiceDataContracts.LWMessage>();

                    // If the service call throws, nothing is added, so the list is still empty
                    // when the retry below fills it. A null reply makes AddRange throw
                    // ArgumentNullException, which the outer catch logs.
                    messages.AddRange(proxyMessagingService.GetMessages());
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        messages.AddRange(proxyMessagingService.GetMessages()); 
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }

            // Never null: callers receive an empty list when the service fails or reconnecting
            // does not help.
            return messages;
        }

        /// <summary>
        /// Passes the criteria text unchanged to the service's GetMessagesFromCriteria. Connection,
        /// retry and logging work the same as in GetMessages.
        /// </summary>
        public List<LWServiceDataContracts.LWMessage> GetMessagesFromCriteria(string criteria)
        {
            List<LWServiceDataContracts.LWMessage> messages = new List<LWServiceDataContracts.LWMessage>();

            try
            {
                ConnectToMessagingService();

                try
                {
                    messages = new List<LWServiceDataContracts.LWMessage>();

                    messages.AddRange(proxyMessagingService.GetMessagesFromCriteria(criteria));
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        messages.AddRange(proxyMessagingService.GetMessagesFromCriteria(criteria));
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }            
            // Returns an empty list rather than null on failure.
            return messages;
        }


        /// <summary>
        /// Purge messages from the message queue.
        /// </summary>
        /// <returns>Integer</returns>
        internal static int Purge()
        {
            string strSQL = "";

            // Deletes every row in BMESSAGEQUEUE directly, with no WHERE clause and without going
            // through the messaging service.
            strSQL = "DELETE FROM BMESSAGEQUEUE";

            try
            {
                // ExecuteNonQuery returns the number of rows affected, so an already empty queue
                // yields 0. That value can be told apart from the -1 error result.
                return LogonInfo.CreateDatabase().ExecuteNonQuery(CommandType.Text, strSQL);
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return -1;
            }
        }


        /// <summary>
        /// This method unlocks dangling messages.
        /// </summary> 
        internal static void UnlockDanglingMessages()
        {
            try
            {
                ConnectToMessagingService();

                try
                {
                    // The service decides which messages count as dangling. This client only
                    // triggers the operation and logs failures.
                    proxyMessagingService.UnlockDanglingMessages();
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        proxyMessagingService.UnlockDanglingMessages();
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }


        /// <summary>
        /// This method removes completed messages that may have been left behind in the cache table.
        /// </summary>
        internal static void RemoveCompletedMessages()
        {
            try
            {
                ConnectToMessagingService();

                try
                {
                    // The service performs the removal. This method only triggers it, with the
                    // same reconnect-once retry pattern as the other service calls.
                    proxyMessagingService.RemoveCompletedMessages();
                }
                catch (FaultException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationObjectFaultedException ex)
                {
                    LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                }
                catch (CommunicationException ex)
                {
                    if (ConnectToMessagingService())
                    {
                        // Exceptions from this retry leave the inner try and are sorted by the
                        // outer catches by type instead of all landing in the generic catch.
                        proxyMessagingService.RemoveCompletedMessages();
                    }
                    else
                    {
                        LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
                    }
                }
            }
            catch (FaultException<LWError> ex)
            {
                // Typed faults from the retry are logged with their detail fields. A null Detail
                // logs nothing.
                var error = ex.Detail;
                if (error != null)
                {
                    LWErrorHandler.LogErrorToDB(error.ErrorMessage, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString(), error.ApplicationName, error.AssemblyName, error.AssemblyVersion, error.ClassName, error.MethodName);
                }
            }
            catch (FaultException ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
            }
            catch (CommunicationObjectFaultedException ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
            }
            catch (CommunicationException ex)
            {
                // A communication failure during the retry is logged at SYSTEM level here, not as
                // an unhandled exception.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.CLIENT.ToString());
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
            }
            finally
            {
                LWClientChannelHelper.CloseClientChannel(proxyMessagingService);
            }
        }


        /// <summary>
        /// Gets the Service Reinterval setting from the SYSMGR table.
        /// </summary>
        /// <returns>int</returns>
        internal static int GetReServiceInterval()
        {
            DataSet ds = new DataSet();
            string strSQL = "";
            int intServiceInterval = 0;

            try
            {
                Database db = LogonInfo.CreateDatabase();

                strSQL = "SELECT SYSMGRLVAL FROM SYSMGR WHERE  SYSMGROPT = 'RESERVICEINTERVAL'";

                // ExecuteScalar returns null when no SYSMGR row matches, which leaves the interval
                // at 0.
                Object storedInterval = db.ExecuteScalar(CommandType.Text, strSQL);

                if (storedInterval != null)
                {
                    // The value is converted through its text, so "30" becomes 30. A NULL column
                    // comes back as DBNull, whose text does not parse, so the catch returns 0.
                    intServiceInterval = Convert.ToInt32(storedInterval.ToString());
                }

                return intServiceInterval;
            }
            catch (Exception ex)
            {
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.NORMAL.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString());
                return 0;
            }
        }


        #region private methods

        /// <summary>
        /// Opens a fresh proxy through ConnectMessageService, which writes it straight into the
        /// static field. It then sends the current logon identity with ConnectToLWService. The
        /// method returns true only when both steps finish without an exception.
        /// </summary>
        static bool ConnectToMessagingService()
        {
            try
            {
                // A new connector object is created on each call, so no connection state is kept
                // between calls apart from the static fields.
                ConnectLWDataService DataService = new ConnectLWDataService();

                if (DataService.ConnectMessageService(LogonInfo.PlatformServerPath, string.Empty, out proxyMessagingService))
                {
                    theLWUser = new PRILETOR.LWServiceDataContracts.LWUser();

                    theLWUser.UserInitials = LogonInfo.UserInitials;
                    theLWUser.Password = LogonInfo.Password;
                    theLWUser.DatabaseName = LogonInfo.DatabaseName;
                    // Any capitalisation of "oracle" selects Oracle. Every other database type
                    // text falls back to SQLServer.
                    theLWUser.DatabaseType = LogonInfo.DatabaseType.ToUpperInvariant().Equals("ORACLE") ? LWServiceDataContracts.LWDatabaseType.Oracle : LWServiceDataContracts.LWDatabaseType.SQLServer;
                    theLWUser.LanguageID = LogonInfo.SelectedLanguageID;
                    theLWUser.WorkstationID = LogonInfo.WorkStationName;
                    // Passes the validation flag, user id and connection string from LogonInfo
                    // along with the user, so the service receives the client's logon data.
                    theLWUser.ValidatedUserData(LogonInfo.IsUserValidated, string.Empty, LogonInfo.UserID, LogonInfo.ConnectionString);

                    // Every service operation in this class runs only after this handshake has
                    // completed in the same connect call.
                    proxyMessagingService.ConnectToLWService(theLWUser);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Connection failures never propagate to callers. They are logged with a localized
                // prefix plus the exception message, and the method returns false.
                LWErrorHandler.LogErrorToDB(Localize.GetLocalText(0, "Unable to connect to the PRILETOR Message service") + ": " + ex.Message, Error.SECURITY_LEVEL.SYSTEM.ToString(), Error.LOG_TYPE.UNHANDLED_EXCEPTION.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                Assembly.GetExecutingAssembly().FullName, "MessageQueue.cs", "ConnectToMessageService");
            }

            // Reached when ConnectMessageService returns false or when any step above throws.
            return false;
        }

        #endregion
    }
}
