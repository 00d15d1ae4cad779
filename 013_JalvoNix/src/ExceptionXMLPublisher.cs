/*
 * Records an exception described by an XML document either as a row in an ERRORLOG table or as a
 * line of XML appended to a file. Publish first works out a file path from ApplicationPath and
 * ApplicationName and lets a fileName setting replace it. It then branches on whether
 * TheConnection has been set: with a connection it reads attributes from the document and hands
 * them to a database logger, and without one it appends the document's OuterXml to the path.
 * ApplicationPath, ApplicationName and TheConnection must therefore be assigned before Publish for
 * the database or default-file routes to apply.
 */
using System; 
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Text;
using System.Data;
using System.Collections.Specialized;
using System.Xml;
using LWPlatform;

namespace JalvoNix
{
    /// <summary>
    /// This class will write the error to the database using Enterprise library data provider.
    /// </summary>
    public class ExceptionXMLPublisher : IExceptionXmlPublisher
    {
        /// <summary>
        /// Null until TheConnection is set; its presence alone selects the database branch in
        /// Publish.
        /// </summary>
        private Database theConnection = null;
        private string strApplicationPath = null;
        private string strApplicationName = null;
        #region impementation of IExceptionPublisher interface

        /// <summary>
        /// Database connection
        /// </summary>
        public Database TheConnection
        {
            get
            {
                return theConnection;
            }
            set
            {
                theConnection = value;
            }
        }

        public ExceptionXMLPublisher()
        { }

        /// <summary>
        /// Builds a timestamp usable in a file name by turning slashes into dashes and colons into
        /// dots; the exact text depends on the current culture's date format.
        /// </summary>
        private static string CurentDateAndTimeInFileFormat()
        {
            string ret = DateTime.Now.ToString();
            ret = ret.Replace('/', '-').Replace(':', '.');
            return ret;
        }

        public void Publish(XmlDocument exceptionInfo,
                            NameValueCollection configSettings)
        {
            // Stays empty when either application property is missing; ApplicationPath "C:\Logs"
            // and ApplicationName "Billing" give "C:\Logs\Billing.xml".
            string strPath = "";
            if (!string.IsNullOrEmpty(strApplicationPath) && !string.IsNullOrEmpty(strApplicationName))
                strPath = strApplicationPath  + @"\" + strApplicationName + ".xml";

            // Store exception information to the XML file
            if (configSettings != null && configSettings["fileName"] != null)
            {
                // A fileName key replaces the derived path whenever it is present, even with an
                // empty value, because only null is checked here.
                strPath = configSettings["fileName"];
            }

            // write on to the db
            if (theConnection != null)
            {
                #region Write to db

                // The document is read by position: the first child's second child carries the
                // exception attributes (Message, Source, ErrorAssembly and so on), and the first
                // child's first child carries ISWEBAPPLICATION. A missing node or attribute throws
                // at the first access.
                string message = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["Message"].Value;
                // Both outcomes of this comparison equal ApplicationName, so appName ends up as
                // the configured name whatever Source holds.
                string appName = (this.ApplicationName == exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["Source"].Value) ? exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["Source"].Value : this.ApplicationName;
                // OLE DB exceptions take the name from the field behind ApplicationName, which
                // holds the same value.
                if (exceptionInfo.SelectSingleNode("ExceptionInformation/Exception").Attributes["ExceptionType"].Value == "System.Data.OleDb.OleDbException")
                {
                    appName = strApplicationName;
                }
                string assemblyName = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["ErrorAssembly"].Value;
                string assemblyVersion = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["AssemblyVersion"].Value;
                string className = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["ErrorClass"].Value;

                string methodName = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["TargetSite"].Value;
                // The LastSQL attribute is passed on as the first detail column.
                string detail1 = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["LastSQL"].Value;
                string detail2 = exceptionInfo.ChildNodes[0].ChildNodes[1].Attributes["Detail2"].Value;

                // ISWEBAPPLICATION must parse as a boolean string such as True or False. Non-web
                // applications log through LWErrorHandler, while web applications use this class's
                // own insert over TheConnection, both with LOW security and NORMAL log type.
                if (System.Convert.ToBoolean(exceptionInfo.ChildNodes[0].ChildNodes[0].Attributes["ISWEBAPPLICATION"].Value) == false)
                {
                    LWErrorHandler.LogErrorToDB(message, LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(),
                        LWPlatform.Error.LOG_TYPE.NORMAL.ToString(), appName, assemblyName, assemblyVersion, className,
                        methodName, detail1, detail2);
                }
                else
                {
                    this.LogErrorToDB(message, LWPlatform.Error.SECURITY_LEVEL.LOW.ToString(),
                        LWPlatform.Error.LOG_TYPE.NORMAL.ToString(), appName, assemblyName, assemblyVersion, className,
                        methodName, detail1, detail2);
                }
                #endregion
            }
            else
            {
                #region Write to file
                // Each call appends the whole document as one line of XML; with an empty path (no
                // application properties and no fileName), File.AppendText throws.
                using (StreamWriter sw = File.AppendText(strPath))
                {
                    sw.WriteLine(exceptionInfo.OuterXml);
                }
                #endregion
            }
        }

        /// <summary>
        /// Builds one INSERT statement as text and runs it on theConnection, relying on Publish
        /// having chosen this route only when the connection is set.
        /// </summary>
        private void LogErrorToDB(string errorMessage, string securityLevel, string logType, string appName,
                                  string assemblyName, string assemblyVersion, string className, string methodName,
                                  string detail1, string detail2)
        {
            try
            {
                // User and workstation values come from static ExceptionManager state, so they
                // reflect whatever was stored there before the error is logged.
                int intUserID = ExceptionManager.UserID;
                string strUserInitials = ExceptionManager.UserInitials;
                string strWorkstationID = ExceptionManager.WorkStationID;

                // Details are cut to their first 4000 characters, so a 5000-character SQL text
                // keeps characters 0 to 3999. A null detail throws here because these two values
                // are not passed through EscapeQuotes.
                detail1 = (detail1.Length > 4000) ? detail1.Substring(0, 4000) : detail1;
                detail2 = (detail2.Length > 4000) ? detail2.Substring(0, 4000) : detail2;

                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("INSERT INTO ERRORLOG (ERRORDESCRIPTION,ERRORDATETIME,ERRORAPPLICATION,USERID,USERINITIALS,SECURITYLEVEL,LOGTYPE, ERRORCLASS, ERRORMETHOD, ERRORASSEMBLY,ASSEMBLYVERSION,WORKSTATIONID,DETAIL1,DETAIL2) VALUES ( ");
                // Single quotes are doubled so that text such as it's becomes it''s inside the
                // quoted literal.
                strSQL.Append("'" + errorMessage.Replace("'", "''") + "', ");
                // CommonFunctions formats the date literal for the configured database type, so it
                // is appended without surrounding quotes.
                strSQL.Append(CommonFunctions.QueryDateTime(DateTime.Now,ExceptionManager.DatabaseType) + ", ");
                strSQL.Append("'" + EscapeQuotes(appName) + "', ");
                // The numeric user ID is written inside quotes like the text values.
                strSQL.Append("'" + intUserID + "', ");
                strSQL.Append("'" + EscapeQuotes(strUserInitials.ToUpperInvariant()) + "', ");
                strSQL.Append("'" + EscapeQuotes(securityLevel) + "', ");
                strSQL.Append("'" + EscapeQuotes(logType) + "', ");
                strSQL.Append("'" + EscapeQuotes(className) + "', ");
                strSQL.Append("'" + EscapeQuotes(methodName) + "', ");
                strSQL.Append("'" + EscapeQuotes(assemblyName) + "', ");
                strSQL.Append("'" + EscapeQuotes(assemblyVersion) + "', ");
                strSQL.Append("'" + EscapeQuotes(strWorkstationID) + "', ");
                strSQL.Append("'" + detail1.Replace("'", "''") + "', ");
                strSQL.Append("'" + detail2.Replace("'", "''") + "'");
                strSQL.Append(")");
                theConnection.ExecuteNonQuery(CommandType.Text, strSQL.ToString());
            }
            catch
            {
                // A bare throw keeps the original stack trace, so any failure in building or
                // running the insert reaches the caller of Publish unchanged.
                throw;
            }
        }

        /// <summary>
        /// Treats null as empty, so an optional value becomes '' in the statement instead of
        /// throwing.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        #endregion // End of Implementation of IExceptionPublisher

        #region Public Properites

        /// <summary>
        /// Together with ApplicationName, forms the default XML file path; both must be non-empty
        /// for that path to be used.
        /// </summary>
        public string ApplicationPath
        {
            get { return strApplicationPath; }
            set { strApplicationPath = value; }
        }

        public string ApplicationName
        {
            get { return strApplicationName; }
            set { strApplicationName = value; }
        }
        #endregion
    }
}
