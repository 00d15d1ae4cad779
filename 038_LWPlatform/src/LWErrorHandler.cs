/*
 * Fills the static Error fields with one entry and writes it as a parameterised INSERT into
 * ERRORLOG, appending it as one XML line to LWErrorLog.txt in the program's base folder when that
 * database write fails. Every public method holds syncRoot from SetError through the write, so
 * threads do not interleave on the shared Error fields. The DB overloads go through WriteError,
 * the file overloads skip the database, and WriteErrorFromFileToDB parses the XML lines back into
 * the Error fields and retries each one. A thread-static flag sends a log call made during a
 * database write on the same thread straight to the file.
 */
namespace LWPlatform
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.Practices.EnterpriseLibrary.Data;

    /// <summary>
    /// Logs errors and messages of every platform part. An entry becomes a row of the ERRORLOG
    /// table in the logged-on database (LogonInfo), or, while no database can be reached, a line
    /// of the error file in the program's folder. WriteErrorFromFileToDB moves the file's entries
    /// into the table once a logon has made the database reachable. The entry being written is
    /// held in the Error fields. Logging never throws: a caller logs from its catch block and goes on.
    /// </summary>
    public static class LWErrorHandler
    {
        /// <summary>
        /// Read by WriteErrorFromFileToDB in the folder it is given, and appended to by
        /// AppendErrorToFile in the AppDomain base directory.
        /// </summary>
        private const string ErrorFileName = "LWErrorLog.txt";
        /// <summary>
        /// Entries carry their time as text in this invariant format; WriteErrorToDB parses it back
        /// with ParseExact, so a file line whose ErrorDateTime does not match fails and stays in
        /// the file.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Order is fixed: WriteErrorToDB binds its parameters by index 0 to 13, so a column added
        /// or moved here needs the matching AddInParameter line.
        /// </summary>
        private static readonly string[] columns = { "ERRORDESCRIPTION", "ERRORDATETIME", "ERRORAPPLICATION", "USERID",
            "USERINITIALS", "SECURITYLEVEL", "LOGTYPE", "ERRORCLASS", "ERRORMETHOD", "ERRORASSEMBLY", "ASSEMBLYVERSION",
            "WORKSTATIONID", "DETAIL1", "DETAIL2" };

        /// <summary>
        /// Every public entry point locks this because all share the static Error fields; the lock
        /// is reentrant for the same thread, so a nested log call made inside CreateDatabase does
        /// not block.
        /// </summary>
        private static readonly object syncRoot = new object();

        // Set while this thread writes to the database: LogonInfo.CreateDatabase logs its own
        // failures here, and those go to the file instead of coming back.
        [ThreadStatic]
        private static bool writingToDB;

        /// <summary>
        /// An extension method, so callers can write ex.LogErrorToDB(...); a null exception still
        /// logs, with an empty description. Null passed to WriteError selects the parameterless
        /// CreateDatabase.
        /// </summary>
        public static void LogErrorToDB(this Exception ex, string securityLevel, string logType)
        {
            lock (syncRoot)
            {
                SetError(ex, securityLevel, logType);
                WriteError(null);
            }
        }

        public static void LogErrorToDB(string errorMessage, string securityLevel, string logType, string applicationName,
            string assemblyName, string assemblyVersion, string className, string methodName)
        {
            // Same as the detail overload with both details empty; the lock is taken there.
            LogErrorToDB(errorMessage, securityLevel, logType, applicationName, assemblyName, assemblyVersion, className, methodName,
                string.Empty, string.Empty);
        }

        /// <summary>Logs to the database of the given connection string (the logged-on one when it is empty).</summary>
        public static void LogErrorToDB(string errorMessage, string securityLevel, string logType, string applicationName,
            string assemblyName, string assemblyVersion, string className, string methodName, string connectionString)
        {
            lock (syncRoot)
            {
                SetError(errorMessage, securityLevel, logType, applicationName, assemblyName, assemblyVersion, className, methodName,
                    string.Empty, string.Empty);
                // A null connection string becomes empty, so WriteErrorToDB calls the
                // CreateDatabase overload that takes a string rather than the parameterless one.
                WriteError(connectionString ?? string.Empty);
            }
        }

        public static void LogErrorToDB(string errorMessage, string securityLevel, string logType, string applicationName,
            string assemblyName, string assemblyVersion, string className, string methodName, string detail1, string detail2)
        {
            lock (syncRoot)
            {
                SetError(errorMessage, securityLevel, logType, applicationName, assemblyName, assemblyVersion, className, methodName,
                    detail1, detail2);
                WriteError(null);
            }
        }

        /// <summary>
        /// Writes only the file and never tries the database.
        /// </summary>
        public static void LogErrorToFile(Exception ex, string securityLevel, string logType)
        {
            lock (syncRoot)
            {
                SetError(ex, securityLevel, logType);
                AppendErrorToFile();
            }
        }

        public static void LogErrorToFile(string errorMessage, string securityLevel, string logType, string applicationName,
            string assemblyName, string assemblyVersion, string className, string methodName)
        {
            lock (syncRoot)
            {
                SetError(errorMessage, securityLevel, logType, applicationName, assemblyName, assemblyVersion, className, methodName,
                    string.Empty, string.Empty);
                AppendErrorToFile();
            }
        }

        /// <summary>
        /// Moves the entries of the error file in <paramref name="folder"/> into the database.
        /// Entries that cannot be written stay in the file; the file goes once it is empty.
        /// </summary>
        public static void WriteErrorFromFileToDB(string folder)
        {
            lock (syncRoot)
            {
                try
                {
                    string path = Path.Combine(folder, ErrorFileName);
                    if (!File.Exists(path))
                    {
                        return;
                    }

                    List<string> remaining = new List<string>();
                    foreach (string line in File.ReadAllLines(path))
                    {
                        // Blank lines, such as a trailing newline, carry no entry.
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        // Each line is one Error element as written by AppendErrorToFile; a line
                        // that does not parse throws to the catch below, which ends the pass and
                        // leaves the file as it was.
                        XElement entry = XElement.Parse(line);
                        // A missing attribute casts to null rather than throwing; a null
                        // ErrorDateTime makes ParseExact throw inside WriteErrorToDB, so that line
                        // is kept.
                        Error.ErrorDescription = (string)entry.Attribute("ErrorDescription");
                        Error.ErrorDateTime = (string)entry.Attribute("ErrorDateTime");
                        Error.ApplicationName = (string)entry.Attribute("ApplicationName");
                        Error.UserID = (string)entry.Attribute("UserID");
                        Error.UserInitials = (string)entry.Attribute("UserInitials");
                        Error.SecurityLevel = (string)entry.Attribute("SecurityLevel");
                        Error.LogType = (string)entry.Attribute("LogType");
                        Error.ClassName = (string)entry.Attribute("ClassName");
                        Error.MethodName = (string)entry.Attribute("MethodName");
                        Error.AssemblyName = (string)entry.Attribute("AssemblyName");
                        Error.AssemblyVersion = (string)entry.Attribute("AssemblyVersion");
                        Error.WorkStationID = (string)entry.Attribute("WorkStationID");
                        Error.Detail1 = (string)entry.Attribute("Detail1");
                        Error.Detail2 = (string)entry.Attribute("Detail2");
                        // Null selects the logged-on database; a line that fails is kept with its
                        // original text, while written lines are dropped.
                        if (!WriteErrorToDB(null))
                        {
                            remaining.Add(line);
                        }
                    }

                    // With every line written the file is removed; otherwise it is rewritten with
                    // just the failed lines, in their original order.
                    if (remaining.Count == 0)
                    {
                        File.Delete(path);
                    }
                    else
                    {
                        File.WriteAllLines(path, remaining);
                    }
                }
                catch (Exception)
                {
                    // An unreadable file stays as it is, for a later logon.
                }
            }
        }

        private static void SetError(Exception ex, string securityLevel, string logType)
        {
            // TargetSite is null for an exception that was never thrown, so each step is checked,
            // and the assembly name then falls back to ex.Source.
            MethodBase site = ex == null ? null : ex.TargetSite;
            Type type = site == null ? null : site.DeclaringType;
            AssemblyName assembly = type == null ? null : type.Assembly.GetName();
            // Detail1 receives the text stored under LASTSQL in the exception's Data when it is a
            // string, else the stack trace.
            string lastSql = ex == null ? null : ex.Data["LASTSQL"] as string;
            SetError(ex == null ? string.Empty : ex.Message, securityLevel, logType, AppDomain.CurrentDomain.FriendlyName,
                assembly == null ? (ex == null ? null : ex.Source) : assembly.Name,
                assembly == null ? null : assembly.Version.ToString(),
                type == null ? null : type.FullName,
                site == null ? null : site.Name,
                lastSql ?? (ex == null ? null : ex.StackTrace), string.Empty);
        }

        private static void SetError(string errorMessage, string securityLevel, string logType, string applicationName,
            string assemblyName, string assemblyVersion, string className, string methodName, string detail1, string detail2)
        {
            Error.ErrorDescription = errorMessage ?? string.Empty;
            // Stamped with local time when the entry is logged, not when a file entry later
            // reaches the database.
            Error.ErrorDateTime = DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            Error.ApplicationName = applicationName ?? string.Empty;
            Error.UserID = LogonInfo.UserID.ToString(CultureInfo.InvariantCulture);
            Error.UserInitials = LogonInfo.UserInitials ?? string.Empty;
            Error.SecurityLevel = securityLevel ?? string.Empty;
            Error.LogType = logType ?? string.Empty;
            Error.ClassName = className ?? string.Empty;
            Error.MethodName = methodName ?? string.Empty;
            Error.AssemblyName = assemblyName ?? string.Empty;
            Error.AssemblyVersion = assemblyVersion ?? string.Empty;
            try
            {
                Error.WorkStationID = LogonInfo.WorkStationName;
            }
            catch (Exception)
            {
                // A web logon without a current request has no session id.
                Error.WorkStationID = Environment.MachineName;
            }
            // Detail1 moves any text past 4000 characters into Detail2.
            Error.Detail2 = detail2 ?? string.Empty;
            // Set after Detail2 so that what the Detail1 setter moves into Detail2 is not
            // overwritten by the line above.
            Error.Detail1 = detail1 ?? string.Empty;
        }

        /// <summary>Writes the current entry to the database, or to the file when that fails.</summary>
        private static void WriteError(string connectionString)
        {
            // The entry goes to the file only when the database write returns false; the caller is
            // not told which target was used.
            if (!WriteErrorToDB(connectionString))
            {
                AppendErrorToFile();
            }
        }

        private static bool WriteErrorToDB(string connectionString)
        {
            // True here means an outer call on this thread is still writing; returning false sends
            // the nested entry to the file instead of entering CreateDatabase again.
            if (writingToDB)
            {
                return false;
            }

            writingToDB = true;
            try
            {
                // Null means the logged-on database, and any other string, empty included, goes to
                // the overload taking a connection string; a null result counts as a failed write.
                Database database = connectionString == null ? LogonInfo.CreateDatabase() : LogonInfo.CreateDatabase(connectionString);
                if (database == null)
                {
                    return false;
                }

                string[] placeholders = new string[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    // BuildParameterName adds the provider's parameter prefix, so the INSERT text
                    // suits the database in use, while AddInParameter below is given the bare
                    // column names.
                    placeholders[i] = database.BuildParameterName(columns[i]);
                }
                DbCommand command = database.GetSqlStringCommand("INSERT INTO ERRORLOG (" + string.Join(", ", columns) +
                    ") VALUES (" + string.Join(", ", placeholders) + ")");
                database.AddInParameter(command, columns[0], DbType.String, Error.ErrorDescription);
                // The time travels as text and is parsed back here; a malformed value throws and
                // is caught below as a failed write.
                database.AddInParameter(command, columns[1], DbType.DateTime,
                    DateTime.ParseExact(Error.ErrorDateTime, DateTimeFormat, CultureInfo.InvariantCulture));
                database.AddInParameter(command, columns[2], DbType.String, Error.ApplicationName);
                database.AddInParameter(command, columns[3], DbType.String, Error.UserID);
                database.AddInParameter(command, columns[4], DbType.String, Error.UserInitials);
                database.AddInParameter(command, columns[5], DbType.String, Error.SecurityLevel);
                database.AddInParameter(command, columns[6], DbType.String, Error.LogType);
                database.AddInParameter(command, columns[7], DbType.String, Error.ClassName);
                database.AddInParameter(command, columns[8], DbType.String, Error.MethodName);
                database.AddInParameter(command, columns[9], DbType.String, Error.AssemblyName);
                database.AddInParameter(command, columns[10], DbType.String, Error.AssemblyVersion);
                database.AddInParameter(command, columns[11], DbType.String, Error.WorkStationID);
                database.AddInParameter(command, columns[12], DbType.String, Error.Detail1);
                database.AddInParameter(command, columns[13], DbType.String, Error.Detail2);
                database.ExecuteNonQuery(command);
                return true;
            }
            catch (Exception)
            {
                // Any failure, connection or SQL, returns false so the caller falls back to the
                // file; the exception itself is not logged.
                return false;
            }
            finally
            {
                // Cleared in finally, so one failed write does not route every later entry on this
                // thread to the file.
                writingToDB = false;
            }
        }

        /// <summary>Appends the current entry as one line to the error file of the program's folder.</summary>
        private static void AppendErrorToFile()
        {
            try
            {
                // One element per line with formatting off, so WriteErrorFromFileToDB can read it
                // back line by line; attribute escaping keeps quotes, angle brackets and line
                // breaks in messages from splitting the line.
                XElement entry = new XElement("Error",
                    new XAttribute("ErrorDescription", Error.ErrorDescription),
                    new XAttribute("ErrorDateTime", Error.ErrorDateTime),
                    new XAttribute("ApplicationName", Error.ApplicationName),
                    new XAttribute("UserID", Error.UserID),
                    new XAttribute("UserInitials", Error.UserInitials),
                    new XAttribute("SecurityLevel", Error.SecurityLevel),
                    new XAttribute("LogType", Error.LogType),
                    new XAttribute("ClassName", Error.ClassName),
                    new XAttribute("MethodName", Error.MethodName),
                    new XAttribute("AssemblyName", Error.AssemblyName),
                    new XAttribute("AssemblyVersion", Error.AssemblyVersion),
                    new XAttribute("WorkStationID", Error.WorkStationID),
                    new XAttribute("Detail1", Error.Detail1),
                    new XAttribute("Detail2", Error.Detail2));
                // AppendAllText creates the file when it is missing and opens and closes it on
                // each call.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ErrorFileName),
                    entry.ToString(SaveOptions.DisableFormatting) + Environment.NewLine);
            }
            catch (Exception)
            {
                // A folder that cannot be written, or text XML cannot hold, loses the entry; the
                // caller goes on.
            }
        }
    }
}
