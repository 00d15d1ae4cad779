/*
 * Stores, finds, locks, ages and archives rows of the BMESSAGEQUEUE table through OLE DB, using
 * only static methods. Each method takes a connection string, puts a new connection in the
 * per-thread Conn field when that string is non-empty, runs its SQL and closes Conn in a finally
 * block. Any exception is logged through LWErrorHandler, and the caller gets a status code, 0, an
 * empty array or a DataSet instead of an exception. Creation checks the message type, stores the
 * fields both as columns and as a Message XML element, and inserts them with status UNSERVICED.
 * The maintenance routines walk the queue by calling GetMessageByQuery with a rising offset, load
 * each hit as an LWMessage, and then unlock, delete or copy it into OLDMESSAGEQUEUE according to
 * intervals read from SYSMGR.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Xml;
using System.Collections;
using System.Runtime.Remoting;
using System.Windows.Forms;
using LWPlatform;
using static LWPlatform.Error;


namespace LWPlatform
{
	/// <summary>
	/// Has no instance state: every method and field is static, and each call works only from its
	/// arguments plus the per-thread Conn and Cmd.
	/// </summary>
	public class MessageQueueCOMWrapper
	{
		/// <summary>
		/// Each thread has its own slot, which starts as null. Every method overwrites it when
		/// given a non-empty connection string. Nested calls, such as MoveMessageToArchive calling
		/// DeleteMessage, replace the connection the caller was holding.
		/// </summary>
		[ThreadStatic]
		private static OleDbConnection Conn;
		/// <summary>
		/// Per-thread command slot that the insert, update and delete methods reuse. Each of them
		/// assigns a new OleDbCommand before executing.
		/// </summary>
		[ThreadStatic]
		private static OleDbCommand Cmd;

		#region Enums
		/// <summary>
		/// CreateNewMessage compares the names of these values as exact, case-sensitive strings
		/// against MsgType. For example, "EMAIL" is accepted and "Email" is rejected with -1.
		/// </summary>
		public enum MESSAGE_TYPE {EMAIL, DESKTOP, REPORT_REQUEST, TRANSITION_NOTIFICATION, SCANDAEMON};
		/// <summary>
		/// Their ToString names are what the Status column holds. New messages start as UNSERVICED,
		/// UpdateMessageStatus writes any of the three, and RemoveCompletedMessages purges only
		/// SERVICED rows.
		/// </summary>
		public enum STATUS {SERVICED, UNSERVICED, PARTIAL};



		#endregion

		#region Message Creation

		/// <summary>
		/// Returns 0 for an empty type, -1 for a type outside MESSAGE_TYPE, 1 when a row was
		/// inserted, and -2 when no row was inserted or an exception was caught. This overload also
		/// records exeProgram and exeProgramArg, but only as MessageProgram and MessageProgramArgs
		/// attributes inside the XML; the insert has no columns for them.
		/// </summary>
		public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, 
										   string CreateUserID, string exeProgram, string exeProgramArg, string connectionString)
		{
			string strConn					 = "";
			string strStatus				 = "";
			string strMsgObject			     = "";
			string strDateTimeCreated        = "";


			// The local time is formatted with the current culture's default pattern, which drops
			// fractional seconds. The same string goes into the XML attribute and into the
			// CreateDateTime parameter.
			strStatus						 = STATUS.UNSERVICED.ToString();	
			strDateTimeCreated				 = System.DateTime.Now.ToString();

			try
			{
				strConn = connectionString;
				// An empty string leaves Conn as whatever connection this thread last created.
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				// A null MsgType does not match "" here. It then fails every name comparison
				// below, so null returns -1 and empty returns 0.
				if (MsgType =="")
					return 0;						//Parameters encountered problem
						
				// Each nested test falls through only on a mismatch. The -1 is reached only when
				// MsgType equals none of the five names, so "REPORT_REQUEST" passes and "REPORT"
				// returns -1.
				if (MsgType != MESSAGE_TYPE.DESKTOP.ToString().Trim())	
				{
					if(MsgType != MESSAGE_TYPE.EMAIL.ToString().Trim()) 
					{
						if (MsgType != MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim())
						{
							if (MsgType != MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim())
							{
								if (MsgType != MESSAGE_TYPE.SCANDAEMON.ToString().Trim())
								{
									return -1;     //Message Type not in List of Acceptable MsgTypes
								}
							}									
						}
					}
				}	

				// The element is never appended to doc. It exists only so that OuterXml can
				// serialise its attributes, with XML escaping applied to their values.
				XmlDocument doc = new XmlDocument ();
				XmlNode node = doc.CreateNode(XmlNodeType.Element, "Message","");

				XmlAttribute xa;

				xa = doc.CreateAttribute("MsgType");
				xa.Value = MsgType;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Sender");
				xa.Value = Sender;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Destination");
				xa.Value = Destination;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("MessageBody");
				xa.Value = MessageBody;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Detail1");
				xa.Value = Detail1;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Detail2");
				xa.Value = Detail2;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Detail3");
				xa.Value = Detail3;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateDateTime");
				xa.Value = strDateTimeCreated;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateUserID");
				xa.Value = CreateUserID;
				node.Attributes.SetNamedItem(xa);                           

                xa = doc.CreateAttribute("MessageProgram");
                xa.Value = exeProgram;
                node.Attributes.SetNamedItem(xa);                           

                xa = doc.CreateAttribute("MessageProgramArgs");
                xa.Value = exeProgramArg;
                node.Attributes.SetNamedItem(xa);                           
           
				// Attributes appear in the order they were set, giving something like <Message
				// MsgType="EMAIL" Sender="s" ... MessageProgramArgs="a" />.
				strMsgObject = node.OuterXml;

				// OLE DB placeholders are positional. The eleven AddWithValue calls below must
				// follow this column list exactly, or the values land in the wrong columns.
				string stSQL = "INSERT INTO BMESSAGEQUEUE (MsgType, " + 
						"Sender,Destination, MessageBody, MessageObject, " + 
						"Status, Detail1, Detail2, Detail3, " + 
						"CreateDateTime, " + 
						"CreateUserID) " +
						"VALUES (?,?,?,?,?,?,?,?,?,?,?)";

				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				Cmd.Parameters.AddWithValue("?", MsgType);
				// Null optional text becomes "" so that no parameter carries a null. MsgType needs
				// no such guard, because null was already turned away with -1.
				Cmd.Parameters.AddWithValue("?", Sender ?? "");
				Cmd.Parameters.AddWithValue("?", Destination ?? "");
				// Both texts get one leading space before storage. A body of "Hi" is stored as "
				// Hi", and the XML string is stored with a space in front of "<Message".
				Cmd.Parameters.AddWithValue("?", " " + MessageBody);
				Cmd.Parameters.AddWithValue("?", " " + strMsgObject);
				Cmd.Parameters.AddWithValue("?", strStatus);
				Cmd.Parameters.AddWithValue("?", Detail1 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail2 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail3 ?? "");
				Cmd.Parameters.AddWithValue("?", strDateTimeCreated);
				Cmd.Parameters.AddWithValue("?", CreateUserID ?? "");
				// The row count reports how many rows the single INSERT added. Anything above zero
				// counts as success.
				int intRet = Cmd.ExecuteNonQuery();

				if (intRet > 0)
				{
					return 1;
				}
				else
				{
					return -2;	//System Insert Error
				}
			}

			catch (Exception exc)
			{
				// The log entry carries the exception text, LOW severity, the ERROR type, the
				// product name, the assembly name twice, this class and method name, and the
				// connection string.
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "CreateNewMessage", strConn);

				return -2;				
			}
			finally
			{
				// This runs on every path, including the early returns of 0 and -1, so the
				// connection opened for the insert is closed before the result reaches the caller.
				Conn.Close();
			}
		}
        
		/// <summary>
		/// Same validation, XML building and return codes as the overload above, without the
		/// program fields. MoveToArchive is stored both as an XML attribute and in its own column.
		/// RemoveCompletedMessages reads that column: 0 means delete when purged, 1 means archive,
		/// and -1 means follow the SYSMGR MOVETOARCHIVE setting.
		/// </summary>
		public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, 
			                               string CreateUserID, int MoveToArchive, string connectionString)
		{
			string strConn					 = "";
			string strStatus				 = "";
			string strMsgObject			     = "";
			string strDateTimeCreated        = "";
			

			strStatus						 = STATUS.UNSERVICED.ToString();	
			strDateTimeCreated				 = System.DateTime.Now.ToString();

			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				if (MsgType =="")
					return 0;						//Parameters encountered problem
						
				if (MsgType != MESSAGE_TYPE.DESKTOP.ToString().Trim())	
				{
					if(MsgType != MESSAGE_TYPE.EMAIL.ToString().Trim()) 
					{
						if (MsgType != MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim())
						{
							if (MsgType != MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim())
							{
								if (MsgType != MESSAGE_TYPE.SCANDAEMON.ToString().Trim())
								{
									return -1;     //Message Type not in List of Acceptable MsgTypes
								}
							}									
						}
					}
				}	

				XmlDocument doc = new XmlDocument ();
				XmlNode node = doc.CreateNode(XmlNodeType.Element, "Message","");

				XmlAttribute xa;

				xa = doc.CreateAttribute("MsgType");
				xa.Value = MsgType;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Sender");
				xa.Value = Sender;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Destination");
				xa.Value = Destination;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("MessageBody");
				xa.Value = MessageBody;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Detail1");
				xa.Value = Detail1;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Detail2");
				xa.Value = Detail2;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Detail3");
				xa.Value = Detail3;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateDateTime");
				xa.Value = strDateTimeCreated;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateUserID");
				xa.Value = CreateUserID;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("MoveToArchive");
				xa.Value = MoveToArchive.ToString();
				node.Attributes.SetNamedItem(xa);                           

				strMsgObject = node.OuterXml;

				// The twelfth value is the integer's text written into the SQL rather than a
				// parameter. MoveToArchive = -1 ends the statement with "?,?,-1)", while the
				// eleven parameters still fill the eleven placeholders.
				string stSQL = "INSERT INTO BMESSAGEQUEUE (MsgType, " + 
					"Sender,Destination, MessageBody, MessageObject, " + 
					"Status, Detail1, Detail2, Detail3, " + 
					"CreateDateTime, " + 
					"CreateUserID, MoveToArchive) " +
					"VALUES (?,?,?,?,?,?,?,?,?,?,?," + MoveToArchive.ToString() +  ")";

				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				Cmd.Parameters.AddWithValue("?", MsgType);
				Cmd.Parameters.AddWithValue("?", Sender ?? "");
				Cmd.Parameters.AddWithValue("?", Destination ?? "");
				Cmd.Parameters.AddWithValue("?", " " + MessageBody);
				Cmd.Parameters.AddWithValue("?", " " + strMsgObject);
				Cmd.Parameters.AddWithValue("?", strStatus);
				Cmd.Parameters.AddWithValue("?", Detail1 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail2 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail3 ?? "");
				Cmd.Parameters.AddWithValue("?", strDateTimeCreated);
				Cmd.Parameters.AddWithValue("?", CreateUserID ?? "");
				int intRet = Cmd.ExecuteNonQuery();

				if (intRet > 0)
				{
					return 1;
				}
				else
				{
					return -2;	//System Insert Error
				}
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "CreateNewMessage", strConn);

				return -2;				
			}
			finally
			{
				Conn.Close();
			}
		}

		/// <summary>
		/// Same validation, XML and return codes, with no program or archive fields. CreateDateTime
		/// is written into the SQL as a database-specific literal instead of being bound as a
		/// parameter.
		/// </summary>
		public static int CreateNewMessage(string MsgType, string Sender, string Destination, string MessageBody, string Detail1, string Detail2, string Detail3, 
										   string CreateUserID, string connectionString)
		{
			string strConn					 = "";
			string strStatus				 = "";
			string strMsgObject			     = "";
			string strDateTimeCreated        = "";
			

			strStatus						 = STATUS.UNSERVICED.ToString();	
			strDateTimeCreated				 = System.DateTime.Now.ToString();

			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				if (MsgType =="")
					return 0;						//Parameters encountered problem
						
				if (MsgType != MESSAGE_TYPE.DESKTOP.ToString().Trim())	
				{
					if(MsgType != MESSAGE_TYPE.EMAIL.ToString().Trim()) 
					{
						if (MsgType != MESSAGE_TYPE.REPORT_REQUEST.ToString().Trim())
						{
							if (MsgType != MESSAGE_TYPE.TRANSITION_NOTIFICATION.ToString().Trim())
							{
								if (MsgType != MESSAGE_TYPE.SCANDAEMON.ToString().Trim())
								{
									return -1;     //Message Type not in List of Acceptable MsgTypes
								}
							}									
						}
					}
				}	

				XmlDocument doc = new XmlDocument ();
				XmlNode node = doc.CreateNode(XmlNodeType.Element, "Message","");

				XmlAttribute xa;

				xa = doc.CreateAttribute("MsgType");
				xa.Value = MsgType;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Sender");
				xa.Value = Sender;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Destination");
				xa.Value = Destination;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("MessageBody");
				xa.Value = MessageBody;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Detail1");
				xa.Value = Detail1;
				node.Attributes.SetNamedItem(xa);                           

				xa = doc.CreateAttribute("Detail2");
				xa.Value = Detail2;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("Detail3");
				xa.Value = Detail3;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateDateTime");
				xa.Value = strDateTimeCreated;
				node.Attributes.SetNamedItem(xa);                           
                
				xa = doc.CreateAttribute("CreateUserID");
				xa.Value = CreateUserID;
				node.Attributes.SetNamedItem(xa);                           
				
				strMsgObject = node.OuterXml;

				// The creation time is parsed back from its culture-formatted string and rendered
				// by LWAuthenticateUtility.QueryDateTime for LogonInfo.DatabaseType, then wrapped
				// in single quotes. That leaves ten placeholders instead of eleven.
				string stSQL = "INSERT INTO BMESSAGEQUEUE (MsgType, " + 
						"Sender,Destination, MessageBody, MessageObject, " + 
						"Status, Detail1, Detail2, Detail3, " + 
						"CreateDateTime, " + 
						"CreateUserID) " +
						"VALUES (?,?,?,?,?,?,?,?,?,'" + 
						LWAuthenticateUtility.QueryDateTime(System.DateTime.Parse(strDateTimeCreated),LogonInfo.DatabaseType) + "',?)";

				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				Cmd.Parameters.AddWithValue("?", MsgType);
				Cmd.Parameters.AddWithValue("?", Sender ?? "");
				Cmd.Parameters.AddWithValue("?", Destination ?? "");
				Cmd.Parameters.AddWithValue("?", " " + MessageBody);
				Cmd.Parameters.AddWithValue("?", " " + strMsgObject);
				Cmd.Parameters.AddWithValue("?", strStatus);
				Cmd.Parameters.AddWithValue("?", Detail1 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail2 ?? "");
				Cmd.Parameters.AddWithValue("?", Detail3 ?? "");
				// With CreateDateTime written as a literal, CreateUserID is the tenth parameter
				// and fills the last placeholder after the literal.
				Cmd.Parameters.AddWithValue("?", CreateUserID ?? "");
				int intRet = Cmd.ExecuteNonQuery();

				if (intRet > 0)
				{
					return 1;
				}
				else
				{
					return -2;	//System Insert Error
				}
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "CreateNewMessage", strConn);

				return -2;				
			}
			finally
			{
				Conn.Close();
			}
		}
		#endregion

		#region Message Retrieval

		/// <summary>
		/// Retrieves a list of message ids, returning a int[] object if
		/// successful.
		/// </summary>
		/// <param name="MsgType"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public static int[] GetMessageNumbers(string MsgType, string connectionString)
		{
			// Starts empty, so a blank type or a caught exception returns an array of length 0
			// rather than null.
			int[] intMsgNumbers = new int[0];
			string strConn = "";
			DataSet dstMessageCol = new DataSet();
			
			
			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}

				// A whitespace-only type skips the query and returns the empty array. A null type
				// throws here, is logged, and also yields the empty array.
				if (MsgType.Trim().Length != 0)
				{
					// Matches only messages created by the signed-in user in LogonInfo.UserID. The
					// type is trimmed and upper-cased first, so " email " finds EMAIL rows.
					string stSQL = "SELECT MSGNUMBER FROM BMESSAGEQUEUE WHERE CreateUserID = ? AND MSGTYPE = ?";

					Conn.Open();
					OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
					da.SelectCommand.Parameters.AddWithValue("?", LogonInfo.UserID.ToString());
					da.SelectCommand.Parameters.AddWithValue("?", MsgType.Trim().ToUpper());
					da.Fill(dstMessageCol);

					if (dstMessageCol != null)
					{
						DataTable dtb = dstMessageCol.Tables[0];
						intMsgNumbers = new int[dtb.Rows.Count];

						for (int i = 0; i < dtb.Rows.Count; i++)
						{
							// Each MSGNUMBER goes through its string form into an int. The array
							// follows the row order the database returns, since the query has no
							// ORDER BY.
							intMsgNumbers[i] = Convert.ToInt32(dtb.Rows[i][0].ToString());
						}
					}
				}
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessageIds", strConn);
			}
			finally
			{
				Conn.Close();
			}

			return intMsgNumbers;
		}

		/// <summary>
		/// Returns 1 when a row was deleted, and 0 when the number was "0", no unlocked row
		/// matched, or an exception was caught. A non-numeric string fails in Convert.ToInt32 and
		/// is logged.
		/// </summary>
		public static int DeleteMessage(string MsgNumber, string connectionString)
		{
			string strConn = "";

			DataSet dstMessageCol = new DataSet();
			
			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}

				// Only the exact text "0" skips the delete. "00" still runs it and converts to 0.
				if (MsgNumber != "0")
				{
					// The MsgLocked = 0 condition leaves locked rows in place, so deleting a
					// locked message returns 0.
					string stSQL = "DELETE FROM BMESSAGEQUEUE WHERE MsgNumber = ? AND MsgLocked = 0";
                             
					Conn.Open();                              
					Cmd = new OleDbCommand(stSQL, Conn);
					Cmd.CommandType = CommandType.Text;
					Cmd.Parameters.AddWithValue("?", Convert.ToInt32(MsgNumber));
					int intRet = Cmd.ExecuteNonQuery();					

					if (intRet > 0)
					{
						return 1;
					}
				}

				return 0;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "DeleteMessage", strConn);

				return 0;
			}
			finally
			{
				Conn.Close();
			}
		}

		static public LWMessage GetMessage(string MsgNumber,string connectionString)		
		{
			// Stays null if the LWMessage constructor throws. Callers such as the maintenance
			// loops then hold a null message.
			LWMessage objMsg = null;

			try 
			{
				objMsg = new LWMessage(MsgNumber,connectionString);
				return objMsg;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessage", connectionString);

				return objMsg;
			}
		}
	

		/// <summary>
		/// Uses a hash table with name/value pairs to query the message queue.  Returns the 
		/// message id to the caller.
		/// </summary>
		/// <param name="MsgOffset"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public static int GetMessageByQuery(int MsgOffset, Hashtable MsgQuery, string LockStatus, string connectionString) 
		{
			DataSet dstMessageCol = new DataSet();
			string stSQL = "";
			string strMsgQuery = "";
			ArrayList queryValues = new ArrayList();
			string strConn  = "";
			int intMsgNumber = 0;
			// Starts at -1, so an unrecognised LockStatus such as "OPEN" falls through the switch
			// and filters as if LOCKED had been passed.
			int intLockStatus  = -1;

			try
			{	
				// Upper-casing makes the match case-insensitive. LOCKED maps to MsgLocked = -1,
				// UNLOCKED to 0, and ANY or "" to 1, which below means no lock filter at all. A
				// null LockStatus throws, is logged, and returns 0.
				switch (LockStatus.ToUpper()) 
				{
					case "LOCKED":
						intLockStatus = -1;
						break;
					case "UNLOCKED":
						intLockStatus = 0;
						break;
					case "ANY":
						intLockStatus = 1;
						break;
					case "":
						intLockStatus = 1;
						break;
				}

				// Each recognised key appends " AND column = ?" and queues its value as a string
				// in the same step. Placeholders and values therefore stay aligned whatever order
				// the Hashtable yields, and keys outside this list are ignored.
				IDictionaryEnumerator mEnumerator = MsgQuery.GetEnumerator();
				while (mEnumerator.MoveNext()) 
				{
					switch (mEnumerator.Key.ToString()) 
					{
						case "MsgType":
							strMsgQuery = strMsgQuery 
							+ " AND  MsgType = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Sender":
							strMsgQuery = strMsgQuery 
							+ " AND  Sender = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Destination":
							strMsgQuery = strMsgQuery 
							+ " AND  Destination = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "MessageBody":
							strMsgQuery = strMsgQuery 
							+ " AND  MessageBody = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Status":
							strMsgQuery = strMsgQuery 
							+ " AND  Status = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Detail1":
							strMsgQuery = strMsgQuery 
							+ " AND  Detail1 = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Detail2":
							strMsgQuery = strMsgQuery 
							+ " AND  Detail2 = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "Detail3":
							strMsgQuery = strMsgQuery 
							+ " AND  Detail3 = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "StatusUpdateDateTime":
							strMsgQuery = strMsgQuery 
							+ " AND  StatusUpdateDateTime = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						// This value becomes an integer literal with no queued parameter. A value
						// of -1 appends " AND  MsgLocked = -1", and the placeholder count still
						// matches queryValues.
						case "MsgLocked":
							strMsgQuery = strMsgQuery 
							+ " AND  MsgLocked = " + Convert.ToInt32(mEnumerator.Value).ToString();
							break;
						case "MsgLockDateTime":
							strMsgQuery = strMsgQuery 
							+ " AND  MsgLockDateTime = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "CreateDateTime":
							strMsgQuery = strMsgQuery 
							+ " AND  CreateDateTime = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "CreateUserID":
							strMsgQuery = strMsgQuery 
							+ " AND  CreateUserID = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "ModDateTime":
							strMsgQuery = strMsgQuery 
							+ " AND  ModDateTime = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "ModUserID":
							strMsgQuery = strMsgQuery 
							+ " AND  ModUserID = ?";
							queryValues.Add(mEnumerator.Value.ToString());
							break;
						case "MoveToArchive":
							strMsgQuery = strMsgQuery 
								+ " AND  MoveToArchive = " + Convert.ToInt32(mEnumerator.Value).ToString();
							break;
					}
					
				}

				// Offset 5, "UNLOCKED" and {Status = SERVICED} produce "... Where MsgNumber >= 5
				// AND MsgLocked =  0  AND  Status = ?" with one bound value.
				if (intLockStatus == 1) 
				{
					stSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " 
						+ MsgOffset.ToString() 
						+ " " 
						+ strMsgQuery;
				}
				else 
				{
					stSQL =  "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= "
						+ MsgOffset.ToString()
						+	" AND MsgLocked =  " 
						+ intLockStatus.ToString()  
						+ " " 
						+ strMsgQuery;
				}

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				// Fill opens a closed connection itself and closes it again afterwards, so no
				// explicit Open is needed here.
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				foreach (object queryValue in queryValues)
				{
					da.SelectCommand.Parameters.AddWithValue("?", queryValue);
				}
				da.Fill(dstMessageCol);

				// 0 doubles as "nothing found" and "error", and the maintenance loops stop on it.
				if (dstMessageCol.Tables[0].Rows.Count == 0)
				{
					return 0;
				}

				if (dstMessageCol.Tables[0].Rows.Count > 0)
				{
					// Takes the first row in the order the database returns it, since the
					// statement has no ORDER BY.
					intMsgNumber = Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["MsgNumber"]);
				}
				
				return intMsgNumber;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessageByQuery", strConn);

				return 0;				
			}
			finally
			{
				Conn.Close();
			}
		

		}

		/// <summary>
		/// Same lock mapping and 0-means-none result as the Hashtable overload. Criteria is
		/// appended verbatim after a space, so it must start with a connective, as in "AND Sender =
		/// 'x'". No parameters are bound.
		/// </summary>
		public static int GetMessageByQuery(int MsgOffset, string Criteria, string LockStatus, string connectionString) 
		{
			DataSet dstMessageCol = new DataSet();
			string stSQL = "";
			string strConn  = "";
			int intMsgNumber = 0;
			int intLockStatus  = -1;

			try
			{	
				switch (LockStatus.ToUpper()) 
				{
					case "LOCKED":
						intLockStatus = -1;
						break;
					case "UNLOCKED":
						intLockStatus = 0;
						break;
					case "ANY":
						intLockStatus = 1;
						break;
					case "":
						intLockStatus = 1;
						break;
				}

				if (intLockStatus == 1) 
				{
					stSQL = "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= " 
						+ MsgOffset.ToString() 
						+ " " 
						+ Criteria;
				}
				else 
				{
					stSQL =  "SELECT MsgNumber FROM BMESSAGEQUEUE Where MsgNumber >= "
						+ MsgOffset.ToString()
						+	" AND MsgLocked =  " 
						+ intLockStatus.ToString()  
						+ " " 
						+ Criteria;
				}

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				if (dstMessageCol.Tables[0].Rows.Count == 0)
				{
					return 0;
				}

				if (dstMessageCol.Tables[0].Rows.Count > 0)
				{
					intMsgNumber = Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["MsgNumber"]);
				}
				
				return intMsgNumber;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessageByQuery", strConn);

				return 0;				
			}
			finally
			{
				Conn.Close();
			}
		}

		/// <summary>
		/// Criteria is the body of a WHERE clause without the keyword, and "" returns every row. A
		/// null Criteria leaves a bare "Where ", which fails, is logged, and returns an empty
		/// DataSet.
		/// </summary>
		public static DataSet GetMessages(string Criteria, string connectionString)
		{
			DataSet dstMessageCol	 = new DataSet();
			string stSQL			 = "";
			string strConn			 = "";

			try
			{
				if (Criteria != "")
				{
					stSQL = "SELECT * FROM BMESSAGEQUEUE Where " + Criteria;
				}
				else
				{
					stSQL = "SELECT * FROM BMESSAGEQUEUE";
				}

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				// On success the DataSet holds one table with the full column set of
				// BMESSAGEQUEUE.
				return dstMessageCol;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessages", strConn);

				return dstMessageCol;				
			}
			finally
			{
				Conn.Close();
			}
		}

		/// <summary>
		/// Loads every queue row unfiltered. On failure it returns a DataSet with no tables, so
		/// callers should check Tables.Count before indexing.
		/// </summary>
		public static DataSet GetMessages(string connectionString)
		{
			DataSet dstMessageCol	 = new DataSet();
			string stSQL			 = "";
			string strConn			 = "";

			try
			{
				stSQL = "SELECT * FROM BMESSAGEQUEUE";

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				return dstMessageCol;
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetMessages", strConn);

				return dstMessageCol;				
			}
			finally
			{
				Conn.Close();
			}
		}
		#endregion 

		#region Message Administration Methods

		/// <summary>
		/// Simply locks/protects a message by placing it in a 'Locked'
		/// state.
		/// </summary>
		/// <param name="MsgNumber"></param>
		/// <param name="connectionString"></param>
		public static void LockMessage(string MsgNumber, string connectionString)
		{
			DataSet dstMessageCol = new DataSet();
			string stSQL = "";
			string strConn = "";
			
			DateTime DateTimeNow = System.DateTime.Now;
		
			// Sets the locked flag and stamps MsgLockDateTime with the current local time. No
			// check is made for an existing lock, so locking again refreshes the stamp that
			// UnlockDanglingMessages measures age from.
			stSQL = "UPDATE BMESSAGEQUEUE SET MsgLocked = -1, " +
				"MsgLockDateTime = ? " +
				"WHERE MsgNumber = ?";

			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				// Binding as OleDbType.Date sends a real date instead of culture-formatted text.
				// The two parameters follow the order of their placeholders: time first, then
				// number.
				Cmd.Parameters.Add("?", OleDbType.Date).Value = DateTimeNow;
				Cmd.Parameters.AddWithValue("?", Convert.ToInt32(MsgNumber));
				// The affected-row count is discarded, so an unknown number is indistinguishable
				// from success. Failures appear only in the error log.
				Cmd.ExecuteNonQuery();
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "LockMessage", strConn);
			}
			finally
			{
				Conn.Close();
			}
		}


		/// <summary>
		/// Simply unlocks/unprotects a message by placing it in an 'Unlocked'
		/// state.
		/// </summary>
		/// <param name="MsgNumber"></param>
		/// <param name="connectionString"></param>
		public static void UnlockMessage(string MsgNumber, string connectionString)
		{
			string strConn = "";

			DataSet dstMessageCol = new DataSet();
			string stSQL = "";
			
			string DateTimeNow = System.DateTime.Now.ToString();
		
			// Only the flag is cleared. MsgLockDateTime keeps its last value.
			stSQL = "UPDATE BMESSAGEQUEUE SET MsgLocked = 0 " +
				" WHERE MsgNumber = ?";

			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				Cmd.Parameters.AddWithValue("?", Convert.ToInt32(MsgNumber));
				Cmd.ExecuteNonQuery();
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "UnLockMessage", strConn);
			}
			finally
			{
				Conn.Close();
			}
		}

		/// <summary>
		/// Updates a message with the current time of most recent status.
		/// </summary>
		/// <param name="MsgNumber"></param>
		/// <param name="Status"></param>
		/// <param name="connectionString"></param>
		public static int UpdateMessageStatus(string MsgNumber, STATUS Status, string connectionString)
		{
			DataSet dstMessageCol	 = new DataSet();
			string stSQL			 = "";
			DateTime DateTimeNow = DateTime.Now;
			string strConn		 = "";
		
			// The status name is written into the SQL as a quoted literal, so STATUS.PARTIAL gives
			// "Status = 'PARTIAL'". StatusUpdateDateTime becomes now, which
			// RemoveCompletedMessages later measures the purge age from.
			stSQL = "UPDATE BMESSAGEQUEUE SET Status = '" + Status.ToString() + 
				"', StatusUpdateDateTime = ?" +
				"  WHERE MsgNumber = ?";

			try
			{
				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				Conn.Open();                              
				Cmd = new OleDbCommand(stSQL, Conn);
				Cmd.CommandType = CommandType.Text;
				Cmd.Parameters.Add("?", OleDbType.Date).Value = DateTimeNow;
				Cmd.Parameters.AddWithValue("?", Convert.ToInt32(MsgNumber));
				// Returns 1 when the number matched a row, and 0 when it matched none or an
				// exception was caught.
				if (Cmd.ExecuteNonQuery() > 0)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "UpdateMessageStatus", strConn);

				return 0;				
			}
			finally
			{
				Conn.Close();
			}
		}
		
		/// <summary>
		/// Unlocks all locked messages that have been sitting in the queue
		/// for a interval that exceeds the UnLockMessageInterval present in
		/// the SYSMGR table.
		/// </summary>
		/// <param name="connectionString"></param>
		internal static void UnlockDanglingMessages(string connectionString)
		{
			string strConn					 = "";
			DataSet dstMessageCol			 = new DataSet();
			// Stays 0 if SYSMGR has no UNLOCKMESSAGEINTERVAL row. Every locked message then counts
			// as old enough and is unlocked.
			int intUnLockMessageInterval	 = 0;
			// Message numbers are searched from 1 upward, and each pass moves the offset past the
			// last hit.
			int MsgOffset					 = 1;
			DateTime DateMsgLocked;
			// An empty query means only the lock filter applies to each search.
			Hashtable Query			         = new Hashtable();
			// Captured once, so all messages in one run are aged against the same instant.
			DateTime DateNow			     = System.DateTime.Now;

			LWMessage objMessage;

			try
			{
				string stSQL = "SELECT SYSMGRLVAL FROM SYSMGR"
					+ " " +
					"WHERE  SYSMGROPT = 'UNLOCKMESSAGEINTERVAL'";

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				if (dstMessageCol.Tables[0].Rows.Count > 0)
				{
					intUnLockMessageInterval = Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["SYSMGRLVAL"]);
				}
			
				do 
				{
					// Finds the next locked message whose number is at least the offset, or
					// returns 0 when none is left or the search failed.
					MsgOffset = GetMessageByQuery(MsgOffset, Query, "LOCKED", connectionString);
			
					if (MsgOffset == 0)
					{
						break;
					}
					objMessage = GetMessage(Convert.ToString(MsgOffset),connectionString);
					// GetMessage returns null if loading fails. The property read then throws, and
					// the catch ends the whole walk.
					DateMsgLocked = objMessage.pMsgLockDateTime;  

					// Age is the tick difference in fractional minutes. A message locked 45
					// minutes ago with an interval of 30 gives 45 >= 30, so it is unlocked.
					if (new TimeSpan(DateNow.Ticks - DateMsgLocked.Ticks).TotalMinutes >= intUnLockMessageInterval)
					{
						UnlockMessage(Convert.ToString(MsgOffset), connectionString);
					}
					// Moving one past the hit prevents finding the same message again. With locked
					// numbers 3 and 7 the walk checks 3, then 7, and then gets 0 from offset 8.
					MsgOffset++; 
				}
				while (MsgOffset != 0);
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "UnlockDanglingMessages", strConn);
			}
			finally
			{
				// Closes whichever connection this thread holds last, which nested calls will have
				// replaced.
				Conn.Close();
			}
		}

		/// <summary>
		/// Yet another queue-administration method, this method is designed to cull out all
		/// messages that were serviced longer ago than the 'RemoveInterval' setting.
		/// </summary>
		/// <param name="connectionString"></param>
		internal static void RemoveCompletedMessages(string connectionString)
		{		
			string strConn					 = "";
			DataSet dstMessageCol			 = new DataSet();
			// Stays 0 when REMOVEINTERVAL is absent, so every serviced message qualifies at once.
			int intRemoveInterval			 = 0;
			int MsgOffset					 = 1;
			DateTime DateMsgServiced;
			Hashtable Query					 = new Hashtable();
			DateTime DateNow			     = System.DateTime.Now;

			// Defaults to -1 when MOVETOARCHIVE is absent. Messages that defer to the system
			// setting are then archived.
			int intMoveToArchive			= -1;
			int intMsgServiceType;

			LWMessage objMessage;
            
			try
			{
				string stSQL = "SELECT SYSMGRLVAL FROM SYSMGR"
					+ " " +
					"WHERE  SYSMGROPT = 'REMOVEINTERVAL'";

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				if (dstMessageCol.Tables[0].Rows.Count > 0)
				{
					intRemoveInterval = Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["SYSMGRLVAL"]);
				}

				//****************Get the message archive status
				stSQL = "SELECT SYSMGRBVAL FROM SYSMGR"
					+ " " +
					"WHERE  SYSMGROPT = 'MOVETOARCHIVE'";

				// A fresh DataSet makes Tables[0] the MOVETOARCHIVE result. Filling the old one
				// would leave the REMOVEINTERVAL table at index 0.
				dstMessageCol = new DataSet();
				da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				if (dstMessageCol.Tables[0].Rows.Count > 0)
				{
					intMoveToArchive = Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["SYSMGRBVAL"]);
				}

				// Only serviced, unlocked messages are walked. The unlocked filter also matters
				// because DeleteMessage refuses locked rows.
				Query.Add("Status", STATUS.SERVICED.ToString());
				do 
				{
					MsgOffset = GetMessageByQuery(MsgOffset, Query, "UNLOCKED", connectionString);

					if (MsgOffset == 0)
					{	
						break;
					}

					objMessage = GetMessage(Convert.ToString(MsgOffset),connectionString);
					// Age counts from the last status update, not from creation.
					DateMsgServiced = objMessage.pStatusUpdateDateTime;
					intMsgServiceType = objMessage.pMoveToArchive;

					if (new TimeSpan(DateNow.Ticks - DateMsgServiced.Ticks).TotalMinutes >= intRemoveInterval)
					{ 
						// The message's own flag decides first. -1 defers to the system value (0
						// deletes), and 0 always deletes. Values outside these cases, such as a
						// message flag of -1 with a system value of 1, leave the row untouched.
						if ((((intMsgServiceType == -1) && (intMoveToArchive == 0)) || (intMsgServiceType == 0)))  
						{
							DeleteMessage(Convert.ToString(MsgOffset), connectionString);
						}

						// Archives when the message defers and the system value is -1, or when the
						// message flag is 1. The two conditions never both hold, so a row is
						// deleted or archived, not both.
						if ((((intMsgServiceType == -1) && (intMoveToArchive == -1)) || (intMsgServiceType == 1))) 
						{
							MoveMessageToArchive(Convert.ToInt32(objMessage.pMsgNumber), connectionString);
						}
					}

					MsgOffset++; 
				}
				while (MsgOffset != 0);
			}

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "RemoveCompletedMessages", strConn);
			}
			finally
			{
				Conn.Close();
			}
		}

		/// <summary>
		/// Copies one queue row into OLDMESSAGEQUEUE under the same MsgNumber, then deletes the
		/// original only if the insert added a row. MessageObject is not part of the copy, and a
		/// missing row does nothing.
		/// </summary>
		internal static void MoveMessageToArchive(int intMsgNumber, string connectionString)
		{		
			DataSet dstMessageCol			 = new DataSet();
			string MsgInsStmt				 = "";
			string MsgValuesStmt			 = "";

			string strMsgType			 = "";
			string strStatus			 = "";
			string strSender			 = "";
			string strDestination		 = "";
			string strMessageBody		 = "";
			string strDetail1			 = "";
			string strDetail2			 = "";
			string strDetail3			 = "";
			int intMsgLocked			 = 0;
			string strMsgLockDateTime	 = "";
			string strStatusUpdateDateTime		 = "";
			string strCreateDateTime	 = "";
			string strCreateUserID	     = "";
			string strModUserID	         = "";
			string strModDateTime		 = "";
			int intMoveToArchive		 = 0;
            string strConn               = "";



			try
			{
				// The number is an int, so its text is only digits and an optional sign.
				string stSQL = "SELECT * FROM BMESSAGEQUEUE Where MsgNumber = " + intMsgNumber.ToString();

				strConn = connectionString;
				if (strConn != "")
				{
					Conn = new OleDbConnection(strConn);
				}
				
				OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
				da.Fill(dstMessageCol);

				if (dstMessageCol.Tables[0].Rows.Count != 0)
				{

					strSender = (dstMessageCol.Tables[0].Rows[0]["Sender"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Sender"].ToString() : "";
					strMessageBody = (dstMessageCol.Tables[0].Rows[0]["MessageBody"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["MessageBody"].ToString() : "";
					strDestination = (dstMessageCol.Tables[0].Rows[0]["Destination"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Destination"].ToString() : "";
					strMsgType = (dstMessageCol.Tables[0].Rows[0]["MsgType"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["MsgType"].ToString() : "";
							
					strStatus = (dstMessageCol.Tables[0].Rows[0]["Status"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Status"].ToString() : "";
					strDetail1 = (dstMessageCol.Tables[0].Rows[0]["Detail1"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Detail1"].ToString() : "";
					strDetail2 = (dstMessageCol.Tables[0].Rows[0]["Detail2"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Detail2"].ToString() : "";
					strDetail3 = (dstMessageCol.Tables[0].Rows[0]["Detail3"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["Detail3"].ToString() : "";
					// Null flags become 0 and null texts become "". Null date columns stay "" so
					// that their columns are left out of the insert below.
					intMsgLocked = (dstMessageCol.Tables[0].Rows[0]["MsgLocked"] != System.DBNull.Value) ? Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["MsgLocked"]) : 0;
					if (dstMessageCol.Tables[0].Rows[0]["MsgLockDateTime"] != System.DBNull.Value) 
					{
						// Dates are turned into strings with the current culture and bound as text
						// when inserted.
						strMsgLockDateTime = Convert.ToString(dstMessageCol.Tables[0].Rows[0]["MsgLockDateTime"]);
					}
					if (dstMessageCol.Tables[0].Rows[0]["StatusUpdateDateTime"] != System.DBNull.Value)
					{
						strStatusUpdateDateTime = Convert.ToString(dstMessageCol.Tables[0].Rows[0]["StatusUpdateDateTime"]);
					}						
					if (dstMessageCol.Tables[0].Rows[0]["CreateDateTime"] != System.DBNull.Value)
					{
						strCreateDateTime = Convert.ToString(dstMessageCol.Tables[0].Rows[0]["CreateDateTime"]);
					}
					strCreateUserID = (dstMessageCol.Tables[0].Rows[0]["CreateUserID"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["CreateUserID"].ToString() : "";
					if (dstMessageCol.Tables[0].Rows[0]["ModDateTime"] != System.DBNull.Value) 
					{
						strModDateTime = Convert.ToString(dstMessageCol.Tables[0].Rows[0]["ModDateTime"]);
					}
					strModUserID = (dstMessageCol.Tables[0].Rows[0]["ModUserID"] != System.DBNull.Value) ? dstMessageCol.Tables[0].Rows[0]["ModUserID"].ToString() : "";
					intMoveToArchive = (dstMessageCol.Tables[0].Rows[0]["MoveToArchive"] != System.DBNull.Value) ? Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["MoveToArchive"]) : 0;

					// The list is closed further down, after any optional date columns have been
					// appended.
					MsgInsStmt = "INSERT INTO OLDMESSAGEQUEUE (MsgNumber, MsgType, " + 
									"Sender,Destination, MessageBody, " + 
									"Status, Detail1, Detail2, Detail3, " + 
									"MsgLocked, " + 
									"CreateDateTime, " + 
									"CreateUserID, ModUserID, MoveToArchive";

					// MsgNumber, MsgLocked and MoveToArchive go in as integer literals. The eleven
					// placeholders take MsgType to Detail3, then CreateDateTime, CreateUserID and
					// ModUserID, in that order.
					MsgValuesStmt = "VALUES (" + intMsgNumber.ToString() + ",?,?,?,?,?,?,?,?," +
						intMsgLocked.ToString() + ",?,?,?," + 
						intMoveToArchive.ToString();

					Cmd = new OleDbCommand();
					Cmd.Parameters.AddWithValue("?", strMsgType);
					Cmd.Parameters.AddWithValue("?", strSender);
					Cmd.Parameters.AddWithValue("?", strDestination);
					// A body read back from the queue already starts with the space
					// CreateNewMessage added, so " Hi" is archived as "  Hi".
					Cmd.Parameters.AddWithValue("?", " " + strMessageBody);
					Cmd.Parameters.AddWithValue("?", strStatus);
					Cmd.Parameters.AddWithValue("?", strDetail1);
					Cmd.Parameters.AddWithValue("?", strDetail2);
					Cmd.Parameters.AddWithValue("?", strDetail3);
					Cmd.Parameters.AddWithValue("?", strCreateDateTime);
					Cmd.Parameters.AddWithValue("?", strCreateUserID);
					Cmd.Parameters.AddWithValue("?", strModUserID);

					// Each optional date adds its column, a placeholder and a parameter together,
					// in the order ModDateTime, MsgLockDateTime, StatusUpdateDateTime. With only
					// StatusUpdateDateTime set, one column and one parameter are added.
					if (strModDateTime != "") 
					{
						MsgInsStmt = MsgInsStmt + ", ModDateTime";
						MsgValuesStmt = MsgValuesStmt + ", ?";
						Cmd.Parameters.AddWithValue("?", strModDateTime);
					}
					if (strMsgLockDateTime != "") 
					{
						MsgInsStmt = MsgInsStmt + ", MsgLockDateTime";
						MsgValuesStmt = MsgValuesStmt + ", ?";
						Cmd.Parameters.AddWithValue("?", strMsgLockDateTime);
					}
					if (strStatusUpdateDateTime != "") 
					{
						MsgInsStmt = MsgInsStmt + ", StatusUpdateDateTime";
						MsgValuesStmt = MsgValuesStmt + ", ?";
						Cmd.Parameters.AddWithValue("?", strStatusUpdateDateTime);
					}
					MsgInsStmt = MsgInsStmt + ")";
					MsgValuesStmt = MsgValuesStmt + ")";

					// Fill left the connection closed, so it must be opened for ExecuteNonQuery.
					Conn.Open();
					Cmd.CommandText = MsgInsStmt + MsgValuesStmt;
					Cmd.Connection = Conn;
					Cmd.CommandType = CommandType.Text;
					if (Cmd.ExecuteNonQuery() > 0)
					{
						// Closes before DeleteMessage, which puts its own connection into Conn and
						// closes it. A locked original is not deleted and then stays in both
						// tables.
						Conn.Close();
						MessageQueueCOMWrapper.DeleteMessage((intMsgNumber.ToString()), connectionString);
					}						
				}
			}
			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, 
					System.Reflection.Assembly.GetExecutingAssembly().FullName, 
					"MessageQueueCOMWrapper", "MoveMessageToArchive",strConn);
			}
			finally
			{
				Conn.Close();
			}
		}

        /// <summary>
        /// Returns the SYSMGR RESERVICEINTERVAL value, or 0 when the row is absent or the read
        /// fails. A stored 0 looks the same as either case.
        /// </summary>
        internal static int GetReServiceInterval(string connectionString)
        {
            DataSet dstMessageCol = new DataSet();
            string strConn = "";
            try
            {
                string stSQL = "SELECT SYSMGRLVAL FROM SYSMGR" + " " + "WHERE  SYSMGROPT = 'RESERVICEINTERVAL'";

                strConn = connectionString;
                if (strConn != "")
                {
                    Conn = new OleDbConnection(strConn);
                }

                OleDbDataAdapter da = new OleDbDataAdapter(stSQL, Conn);
                da.Fill(dstMessageCol);

                // With no matching row, Rows[0] throws IndexOutOfRangeException, which the catch
                // turns into 0.
                return Convert.ToInt32(dstMessageCol.Tables[0].Rows[0]["SYSMGRLVAL"]);				
            }

			catch (Exception exc)
			{
				LWErrorHandler.LogErrorToDB(exc.Message.ToString(), SECURITY_LEVEL.LOW.ToString(),
					LOG_TYPE.ERROR.ToString(), Application.ProductName, System.Reflection.Assembly.GetExecutingAssembly().FullName, System.Reflection.Assembly.GetExecutingAssembly().FullName, "MessageQueueCOMWrapper", "GetReServiceInterval", strConn);

				return 0;				
			}
			finally
			{
				Conn.Close();
			}
		}
        #endregion
    }
}
