/*
 * Stores, reads and uses SMTP mail settings kept as rows in the SYSMGR table, and sends e-mail
 * through a remote e-mail service. Configuration writes and sending each first check a privilege
 * row for the logged-on user in URESOURCE. Outcomes are reported by queuing a notice message for
 * that user through SendMessage. GetServerConfig copies the stored rows into the instance fields,
 * and SendEMail reads SenderAddress from them when no From address is given, so without that load
 * the sender stays unset. SendEMail builds one message in the shared theMailMessage field, fills
 * it through SplitValidateEmails, and hands it to the service proxy.
 */
namespace LWPlatform
{
    using PRILETOR.LWServiceContracts;
    using PRILETOR.LWServiceDataContracts;
    using LWServiceConnector;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.IO;
    using System.Net.Mail;
    using System.Reflection;
    using System.ServiceModel;
    using System.Windows.Forms;

    public class EmailServer
    {
        /// <summary>
        /// The message being built by the current SendEMail call; it is replaced at the start of
        /// each call, and SplitValidateEmails writes into whatever instance it holds at that
        /// moment, so overlapping calls on one EmailServer would share it.
        /// </summary>
        private LWMailMessage theMailMessage;
        /// <summary>
        /// Filled through the out parameter of ConnectEmailService in SendEMail; it stays null
        /// until then.
        /// </summary>
        private ILWEmailService theEmailServiceProxy = null;
        private String strServerName = String.Empty;
        private String strSenderAddress = String.Empty;
        /// <summary>
        /// Holds the decrypted password once GetServerConfig has run; the database row holds the
        /// encrypted form.
        /// </summary>
        private String strSenderPassword = String.Empty;
        /// <summary>
        /// Set only by the connection-string constructor; SendMessage uses its emptiness to choose
        /// between the COM wrapper, which needs this string, and the plain MessageQueue call.
        /// </summary>
        private String strConnectionString = String.Empty;
        private Database theConnection = null;
        /// <summary>
        /// Defaults that stay in force until GetServerConfig finds stored rows: port 25 and no SSL.
        /// </summary>
        private Int32 iServerPort = 25;
        private bool isUseSSL = false;

        ///<summary>Using this constructor will not send any message to inbox</summary>
        public EmailServer(String strConString)
        {
            //Create database connection.
            this.strConnectionString = strConString;
            // Uses the OLE DB provider factory, so the '?' placeholders in the statements below
            // are bound by position, not by name.
            this.theConnection = new GenericDatabase(strConString, OleDbFactory.Instance);
        }

        ///<summary>Uses the database of the logged on user</summary>
        public EmailServer()
        {
            // Takes the database from the logon context; strConnectionString stays empty here, so
            // SendMessage goes through MessageQueue.CreateNewMessage.
            theConnection = LogonInfo.CreateDatabase();
        }

        ///<summary>Gets the SMTP Server name</summary>
        public String ServerName
        {
            get
            {
                return strServerName;
            }
            set
            {
                strServerName = value;
            }
        }

        /// <summary>Gets the senders e-mail address</summary>
        public String SenderAddress
        {
            get
            {
                return strSenderAddress;
            }
            set
            {
                strSenderAddress = value;
            }
        }

        /// <summary>Gets the senders e-mail account password</summary>
        internal String SenderPassword
        {
            get
            {
                return strSenderPassword;
            }
            set
            {
                strSenderPassword = value;
            }
        }

        /// <summary>Gets the SMTP Server Port</summary>
        public Int32 ServerPort
        {
            get { return this.iServerPort; }
            set { this.iServerPort = value; }
        }

        /// <summary> Gets the value to indicate if Client should connect to mail server via SSL or not</summary>
        public Boolean IsUseSSL
        {
            get { return this.isUseSSL; }
            set { this.isUseSSL = value; }
        }

        ///<summary>Check if user has permission to change the SMTP mail server configuration information</summary>
        public bool ChkServerConfigPriv()
        {
            try
            {
                String strQry = String.Empty;

                // Builds the privilege lookup for the current user; Convert.ToInt16 throws if the
                // user ID does not fit in Int16 (above 32767), which lands in the catch and yields
                // false.
                strQry = "SELECT COUNT(*) FROM URESOURCE WHERE UNUMBER=" + Convert.ToInt16(LogonInfo.UserID).ToString() + " AND URTYPE='PRIV' AND UPPER(URVALUE)='SET_EMAIL_SERVER'";
                // Grants the privilege only when exactly one matching row exists: a count of 0, or
                // of 2 or more, returns false.
                if (Convert.ToInt16(theConnection.ExecuteScalar(CommandType.Text, strQry)) == 1)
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
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
                // Any failure, including a database error, is logged and treated as no privilege.
                return false;
            }
        }

        ///<summary>Used for setting the SMTP Server Name and Password to sender (will send confirmation e-mail to inbox)</summary>
        public bool SetServerConfig(String strServerNm, String strSenderAddr, String strSenderPassword)
        {
            try
            {
                // The privilege check gates every write; without it nothing is written and the
                // user only receives a queued notice.
                if (ChkServerConfigPriv() == true)
                {
                    String strQry = String.Empty;
                    //Insert or Update SMTP Server name.
                    strQry = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SERVER_NAME'";
                    // ExecuteScalar returns null when no SYSMGR row exists for the option, which
                    // selects INSERT. An existing row, even one whose value is NULL, returns
                    // DBNull instead and selects UPDATE, so each option keeps a single row.
                    if (theConnection.ExecuteScalar(CommandType.Text, strQry) == null) //Insert
                    {
                        strQry = "INSERT INTO SYSMGR (SYSMGROPT,SYSMGRVAL,SYSFIELDTYPE) " +
                            "VALUES('EMAIL_SERVER_NAME',?,'IT')";
                        // Passes the server name as the value for the lone '?' placeholder.
                        if (ExecuteWithValue(strQry, DbType.String, strServerNm) > 0)
                        {
                        }
                    }
                    else
                    {
                        strQry = "UPDATE SYSMGR SET SYSMGRVAL =? WHERE SYSMGROPT='EMAIL_SERVER_NAME'";
                        ExecuteWithValue(strQry, DbType.String, strServerNm);
                    }
                    //Insert or Update Senders E-Mail Address.
                    strQry = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SENDER_ADDR'";
                    // Same insert-or-update pattern as the server name, keyed on
                    // EMAIL_SENDER_ADDR.
                    if (theConnection.ExecuteScalar(CommandType.Text, strQry) == null) //Insert
                    {
                        strQry = "INSERT INTO SYSMGR (SYSMGROPT,SYSMGRVAL,SYSFIELDTYPE) " +
                            "VALUES('EMAIL_SENDER_ADDR',?,'IT')";
                        if (ExecuteWithValue(strQry, DbType.String, strSenderAddr) > 0)
                        {
                        }
                    }
                    else
                    {
                        strQry = "UPDATE SYSMGR SET SYSMGRVAL=? WHERE SYSMGROPT='EMAIL_SENDER_ADDR'";
                        ExecuteWithValue(strQry, DbType.String, strSenderAddr);
                    }
                    //Insert or Update e-mail account password.
                    strQry = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SENDER_PWD'";
                    if (theConnection.ExecuteScalar(CommandType.Text, strQry) == null) //Insert
                    {
                        strQry = "INSERT INTO SYSMGR (SYSMGROPT,SYSMGRVAL,SYSFIELDTYPE) " +
                            "VALUES('EMAIL_SENDER_PWD',?,'IT')";
                        // The password passes through EncryptPW.EncryptPassword before storage;
                        // GetServerConfig reverses this with DecryptPassword using the same true
                        // flag.
                        if (ExecuteWithValue(strQry, DbType.String, EncryptPW.EncryptPassword(strSenderPassword, true)) > 0)
                        {
                        }
                    }
                    else
                    {
                        strQry = "UPDATE SYSMGR SET SYSMGRVAL=? " +
                            "WHERE SYSMGROPT='EMAIL_SENDER_PWD'";
                        ExecuteWithValue(strQry, DbType.String, EncryptPW.EncryptPassword(strSenderPassword, true));
                    }
                    //Send e-mail to notify SMTP information saved.
                    SendMessage("SMTP server configuration saved");
                    return true;
                }
                else
                {
                    // A user without the privilege receives a queued notice and false, and no row
                    // is written.
                    SendMessage("No privilege for saving SMTP mail server configuration");
                    return false;
                }
            }
            catch (Exception ex)
            {
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
                // Writes already done in this method are not rolled back, so a failure partway can
                // leave some options updated and others not.
                SendMessage("Error in saving SMTP server configuration");
                return false;
            }
        }

        /// <summary>
        /// Used for setting the SMTP Server Name and Password to sender (will send confirmation e-mail to inbox).
        /// </summary>
        /// <param name="strServerNm"> Name of the server.</param>
        /// <param name="strSenderAddr"> Email address of the sender.</param>
        /// <param name="strSenderPassword"> Password of an email account.</param>
        ///<param name="strServerPort"> Port number to access the STMP mail server.</param>
        ///<param name="isUseSSL"> SSL/TLS setting for encrypting SMTP communications.</param>
        /// <returns> Returns True indicating success otherwise False.</returns>
        public bool SetServerConfig(String strServerNm, String strSenderAddr, String strSenderPassword, String strServerPort, bool isUseSSL)
        {
            try
            {
                // This overload checks the privilege itself and writes the port and SSL rows
                // before passing the other three values to the three-value overload.
                if (ChkServerConfigPriv() == true)
                {
                    String strQry = String.Empty;
                    //Insert or Update SMTP Server Port.
                    strQry = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SERVER_PORT'";
                    if (theConnection.ExecuteScalar(CommandType.Text, strQry) == null) //Insert
                    {
                        // The port is stored in SYSMGRLVAL with field type 'IL', unlike the text
                        // options in SYSMGRVAL; GetServerConfig reads it back from that same
                        // column.
                        strQry = "INSERT INTO SYSMGR (SYSMGROPT,SYSMGRLVAL,SYSFIELDTYPE) " +
                            "VALUES('EMAIL_SERVER_PORT',?,'IL')";
                        if (ExecuteWithValue(strQry, DbType.Int32, strServerPort) > 0)
                        {
                        }
                    }
                    else
                    {
                        strQry = "UPDATE SYSMGR SET SYSMGRLVAL =? WHERE SYSMGROPT='EMAIL_SERVER_PORT'";
                        ExecuteWithValue(strQry, DbType.Int32, strServerPort);
                    }

                    //Insert or Update SMTP Server flag SSL/TLS for secure communications.
                    strQry = "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_USE_SSL'";
                    if (theConnection.ExecuteScalar(CommandType.Text, strQry) == null) //Insert
                    {
                        // The SSL flag goes into SYSMGRBVAL as -1 for true and 0 for false,
                        // written into the statement text rather than bound as a parameter;
                        // GetServerConfig treats only the text "-1" as true.
                        strQry = "INSERT INTO SYSMGR (SYSMGROPT,SYSMGRBVAL,SYSFIELDTYPE) " +
                            "VALUES('EMAIL_USE_SSL'," + ((isUseSSL == true) ? "-1" : "0") + ",'IB')";
                        if (theConnection.ExecuteNonQuery(CommandType.Text, strQry) > 0)
                        {
                        }
                    }
                    else
                    {
                        strQry = "UPDATE SYSMGR SET SYSMGRBVAL=" + ((isUseSSL == true) ? "-1" : "0") + " WHERE SYSMGROPT='EMAIL_USE_SSL'";
                        theConnection.ExecuteNonQuery(CommandType.Text, strQry);
                    }

                    // This call repeats the privilege check, writes the three remaining values and
                    // queues the success or error notice. Its return value is discarded, so this
                    // overload returns true whenever the port and SSL writes did not throw.
                    SetServerConfig(strServerNm, strSenderAddr, strSenderPassword);
                    return true;
                }
                else
                {
                    SendMessage("No privilege for saving SMTP mail server configuration");
                    return false;
                }
            }
            catch (Exception ex)
            {
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
                SendMessage("Error in saving SMTP server configuration");
                return false;
            }
        }

        ///<summary>Used for getting information about SMTP Server</summary>
        public void GetServerConfig()
        {
            try
            {
                // Reads all five options first, then applies only those whose row exists; a
                // missing row leaves the field at its current value, such as the port default of
                // 25.
                Object objServerName = theConnection.ExecuteScalar(CommandType.Text, "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SERVER_NAME'");
                Object objSenderAddr = theConnection.ExecuteScalar(CommandType.Text, "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SENDER_ADDR'");
                Object objSenderPwd = theConnection.ExecuteScalar(CommandType.Text, "SELECT SYSMGRVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SENDER_PWD'");
                Object objServerPort = theConnection.ExecuteScalar(CommandType.Text, "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_SERVER_PORT'");
                Object objUseSSL = theConnection.ExecuteScalar(CommandType.Text, "SELECT SYSMGRBVAL FROM SYSMGR WHERE SYSMGROPT='EMAIL_USE_SSL'");
                // Assignments start only after all five reads succeed, so a failed read leaves
                // every field unchanged; a decryption failure instead leaves the name and address
                // already updated and the port and SSL untouched.
                if (objServerName != null)
                {
                    ServerName = Convert.ToString(objServerName);
                }
                if (objSenderAddr != null)
                {
                    SenderAddress = Convert.ToString(objSenderAddr);
                }
                if (objSenderPwd != null)
                {
                    // DecryptPassword reverses the encryption applied in SetServerConfig.
                    SenderPassword = EncryptPW.DecryptPassword(Convert.ToString(objSenderPwd), true);
                }
                if (objServerPort != null)
                {
                    // TryParse writes the field directly: "587" gives 587, while text that does
                    // not parse, such as the empty string from a NULL column, sets the port to 0
                    // instead of keeping 25.
                    Int32.TryParse(Convert.ToString(objServerPort), out iServerPort);
                }
                if (objUseSSL != null)
                {
                    // Only the text "-1" counts as true, matching what SetServerConfig writes; a
                    // stored 0 or any other text yields false.
                    IsUseSSL = Convert.ToString(objUseSSL).Equals("-1") ? true : false;
                }
            }
            catch (Exception ex)
            {
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
            }
        }

        ///<summary>Check if user has permission to send e-mail to users inbox</summary>
        public bool ChkSendMailPriv()
        {
            try
            {
                String strQry = String.Empty;

                // Same lookup as ChkServerConfigPriv, but for the SEND_EMAIL privilege, with the
                // same Int16 conversion and exactly-one-row rule.
                strQry = "SELECT COUNT(*) FROM URESOURCE WHERE UNUMBER=" + Convert.ToInt16(LogonInfo.UserID).ToString() +
                    " AND URTYPE='PRIV' AND UPPER(URVALUE)='SEND_EMAIL'";
                if (Convert.ToInt16(theConnection.ExecuteScalar(CommandType.Text, strQry)) == 1)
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
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
                return false;
            }
        }

        /// <summary>
        /// Builds the credentials object that ConnectToLWService receives from the static logon
        /// context. The database type is Oracle when the logon type reads "oracle" in any letter
        /// case, and SQL Server for any other value.
        /// </summary>
        private static LWUser GetLWUser()
        {
            LWUser loLWUser = new LWUser
            {
                UserInitials = LogonInfo.UserInitials,
                Password = LogonInfo.Password,
                DatabaseName = LogonInfo.DatabaseName,
                DatabaseType = (LogonInfo.DatabaseType.ToUpperInvariant().Equals("ORACLE") ? LWDatabaseType.Oracle : LWDatabaseType.SQLServer),
                LanguageID = LogonInfo.SelectedLanguageID,
                WorkstationID = LogonInfo.WorkStationName
            };

            loLWUser.ValidatedUserData(true, String.Empty, LogonInfo.UserID, LogonInfo.ConnectionString);
            return loLWUser;
        }

        ///<summary>Used for sending e-mail to users inbox</summary>
        public int SendEMail(String strTo, String strCC, String strBCC, String strFrom, String strSubject, String strMsgBody, String strAttchments, String strReplyTo = null)
        {
            // Result codes: 6 when the service connection fails, 7 when the privilege is missing,
            // otherwise the value returned by the service's SendEmail, and 0 if an exception is
            // caught or the proxy is null.
            int returnIndicator = 0;
            try
            {
                // A fresh message on each call keeps recipients from an earlier call from carrying
                // over, since SplitValidateEmails adds to the field's lists.
                theMailMessage = new LWMailMessage();
                LWServiceConnector.ConnectLWDataService lwDataService = new ConnectLWDataService();
                // The connection check runs before the privilege check, so a user without the
                // privilege still gets 6 if the service cannot be reached.
                Boolean isValidWCF = lwDataService.ConnectEmailService(LogonInfo.PlatformServerPath, String.Empty, out theEmailServiceProxy);
                if (!isValidWCF)
                {
                    // The notice text goes through Localize.GetLocalText before queuing, and the
                    // same text is logged to file rather than to the database.
                    SendMessage(Localize.GetLocalText(0, "Unable to connect to the email service"));
                    LWErrorHandler.LogErrorToFile(Localize.GetLocalText(0, "Unable to connect to the email service"), Error.SECURITY_LEVEL.Critical.ToString(),
                        Error.LOG_TYPE.Platform.ToString(), Application.ProductName, Assembly.GetExecutingAssembly().FullName,
                        Assembly.GetExecutingAssembly().FullName, "SendEMail.cs", "SendEMail");
                    return 6;
                }
                // Check if user has permission to send email
                if (ChkSendMailPriv())
                {
                    // Build the email to send.
                    if (String.IsNullOrEmpty(strFrom))
                    {
                        // Falls back to the address loaded by GetServerConfig; if that never ran,
                        // the address is empty and no From is set.
                        strFrom = this.SenderAddress;
                    }
                    // Each list is split on ';' and added to the message. For From, each part
                    // overwrites the one before it, so "a@x;b@x" ends with b@x as the sender.
                    SplitValidateEmails(strFrom, "From");
                    SplitValidateEmails(strTo, "To");
                    SplitValidateEmails(strCC, "CC");
                    SplitValidateEmails(strBCC, "BCC");
                    theMailMessage.Subject = strSubject;
                    theMailMessage.Body = strMsgBody;

                    if (!String.IsNullOrEmpty(strReplyTo))
                    {
                        theMailMessage.ReplyTo = new LWMailAddress
                        {
                            Address = strReplyTo
                        };
                    }

                    // Add the necessary attachments 
                    if (!String.IsNullOrEmpty(strAttchments))
                    {
                        // Attachment paths are ';'-separated; a path that does not exist,
                        // including the empty segment after a trailing ';', is skipped without
                        // notice.
                        String[] strFiles = strAttchments.Split(new Char[] { ';' });

                        foreach (String strPath in strFiles)
                        {
                            if (System.IO.File.Exists(strPath))
                            {
                                using (Stream inputStream = System.IO.File.OpenRead(strPath))
                                {
                                    using (MemoryStream memoryStream = new MemoryStream())
                                    {
                                        // The whole file is copied into memory and sent as a byte
                                        // array, so each attachment's full size is held in memory
                                        // at once.
                                        inputStream.CopyTo(memoryStream);

                                        theMailMessage.Attachments.Add(new LWAttachment
                                        {
                                            Name = System.IO.Path.GetFileName(strPath),
                                            Content = memoryStream.ToArray()
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // Send the email Message
                    if (theEmailServiceProxy != null)
                    {
                        // The user's credentials are sent to the service right before the message,
                        // on every call.
                        theEmailServiceProxy.ConnectToLWService(GetLWUser());
                        returnIndicator = theEmailServiceProxy.SendEmail(theMailMessage);
                    }
                }
                else
                {
                    // User doesn't have rights to send email.
                    SendMessage("No privilege for sending e-mail");
                    return 7;
                }
            }
            catch (FaultException<LWError> custException)
            {
                // A typed service fault is logged with the application, assembly, class and method
                // names it carries; a fault with no detail is not logged.
                LWError lwError = custException.Detail;
                if (lwError != null)
                {
                    LWErrorHandler.LogErrorToDB(lwError.ErrorMessage, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Application.ToString(),
                        lwError.ApplicationName, lwError.AssemblyName, lwError.AssemblyVersion, lwError.ClassName, lwError.MethodName);
                }
            }
            catch (FaultException faultException)
            {
                // This catch must stay after the typed FaultException<LWError> one and before
                // CommunicationException, because FaultException derives from
                // CommunicationException and a broader catch placed earlier would take it first.
                LWErrorHandler.LogErrorToDB(faultException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Application.ToString());
            }
            catch (CommunicationObjectFaultedException communicationFaultException)
            {
                LWErrorHandler.LogErrorToDB(communicationFaultException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Application.ToString());
            }
            catch (CommunicationException communicationException)
            {
                LWErrorHandler.LogErrorToDB(communicationException, Error.SECURITY_LEVEL.Critical.ToString(), Error.LOG_TYPE.Application.ToString());
            }
            catch (Exception ex)
            {
                //Log error to DB.
                LWErrorHandler.LogErrorToDB(ex, Error.SECURITY_LEVEL.High.ToString(), Error.LOG_TYPE.Platform.ToString());
            }
            // Every caught exception falls through to here with the initial 0, because the service
            // result is assigned only as the last step.
            return returnIndicator;
        }

        #region Helper Methods
        ///<summary>Runs a statement with a single positional parameter</summary>
        private int ExecuteWithValue(String strQry, DbType valueType, Object value)
        {
            // The command is disposed after one execution; the statement must contain exactly one
            // '?' placeholder, since only one parameter is added.
            using (DbCommand command = theConnection.GetSqlStringCommand(strQry))
            {
                // With OLE DB the "@value" name is not used for matching; the parameter fills the
                // placeholder by position.
                theConnection.AddInParameter(command, "@value", valueType, value);
                return theConnection.ExecuteNonQuery(command);
            }
        }

        ///<summary>Used for sending e-mail using DB method</summary>
        private void SendMessage(String strMessage)
        {
            // A connection string from the first constructor routes the notice through the COM
            // wrapper with that string; otherwise MessageQueue is called with the logged-on user's
            // context. In both paths the user's initials fill the first two user arguments.
            if (!String.IsNullOrEmpty(strConnectionString))
            {
                MessageQueueCOMWrapper.CreateNewMessage(MessageQueue.MESSAGE_TYPE.EMAIL.ToString(), LogonInfo.UserInitials, LogonInfo.UserInitials,
                strMessage, "", "", "", System.Convert.ToString(LogonInfo.UserID), strConnectionString);
            }
            else
            {
                MessageQueue.CreateNewMessage(MessageQueue.MESSAGE_TYPE.EMAIL.ToString(), LogonInfo.UserInitials, LogonInfo.UserInitials,
                strMessage, "", "", "", System.Convert.ToString(LogonInfo.UserID));
            }
        }

        /// <summary>
        /// Used to split  the email addresses(with semi-colon) to individual email addresses.
        /// Also, Valid the Email address.
        /// </summary>
        /// <param name="emails">Email Addresses (One or more mail addresses seperated by semi-colon).</param>
        /// <param name="type"> Send mail options - FROM, TO, CC or BCC</param>
        private void SplitValidateEmails(String emails, String type)
        {
            try
            {
                // Null or empty input adds nothing to the message.
                if (!String.IsNullOrEmpty(emails))
                {
                    String[] strMails = emails.Split(new Char[] { ';' });
                    foreach (String strAddr in strMails)
                    {
                        // The type is compared in upper case, so "To" and "to" both match; any
                        // other type string adds nothing.
                        switch (type.ToUpperInvariant())
                        {
                            case "FROM":
                                theMailMessage.From = new LWMailAddress
                                {
                                    Address = strAddr
                                };
                                break;
                            case "TO":
                                // Each part is added as it stands, without trimming, so "a@x; b@x"
                                // adds " b@x" with its leading space.
                                theMailMessage.To.Add(new LWMailAddress
                                {
                                    Address = strAddr
                                });
                                break;
                            case "CC":
                                theMailMessage.CC.Add(new LWMailAddress
                                {
                                    Address = strAddr
                                });
                                break;
                            case "BCC":
                                theMailMessage.Bcc.Add(new LWMailAddress
                                {
                                    Address = strAddr
                                });
                                break;
                        }
                    }
                }
            }
            catch { throw; }
        }
        #endregion
    }
}
