using System.Data.SqlClient;
namespace LWPlatform
{
    /// <summary>
    /// This Class is for all Error and Log Variables
    /// </summary>
    public static class Error
    {
        /// <summary>
        /// This Enum defines the default types
        /// Message_Type.Append - Append Message.
        /// Message_Type.OverWrite - Just Write Last Message to the DB
        /// </summary>
        public enum Message_Type
        {
            Append, OverWrite
        }

        /// <summary>
        /// Defines the Security Levels Allowed
        /// </summary>
        public enum SECURITY_LEVEL
        {
            LOW, MEDIUM, HIGH,
            ADMIN, AUDIT, C, CRITICAL, Critical, DB, ERROR, FACILITY, FINALUSER, GENERAL, H, High, IMPORTANT,
            INFORMATION, INTERNAL_USER, L, LOW_WARNING, Level1, Level2, Low, LowPriority, M, MAJOR, MED, MINIMAL,
            Medium, MediumPriority, NORMAL, None, PUBLIC, SECURITY_HIGH, SEC_INFORMATION, SYSADMIN, SYSTEM,
            TopLevel, USER, WARNING, Warning, confidential
        }

        /// <summary>
        /// Defines the Log Types
        /// </summary>
        public enum LOG_TYPE
        {
            SECURITY, DATABASE, APPLICATION, PLATFORM, LICENSE, LEGACY_APPLICATION, LEGACY_MIDDLETIER, DEBUG_MODE,
            APP, App, Application, BOTH, CAUTION, CLIENT, CONFIG_INFO_POINT, CRITICAL, Configuration, Crash, DAL,
            DB, Database, Debug, ENV_CLT, ERR, ERROR, ERROR_FILE, EXCEPTION, Error, External, F, FATAL, FATAL_ERROR,
            FILE, FILEANDDB, Fatal, File, GENERAL, General, HIGH, INFO, INFORMATION, Information, Internal, LOG,
            LOGICERROR, LOGS, LOW, LW_ERROR, Log, MEDIUM, MEM, NL, NONE, NORMAL, PROGRAMMING, Page, Platform, ROLLING_FILE,
            SECURITY_ERROR, SERVER, SYSTEM, Transact, UNHANDLED_EXCEPTION, USER, WRITETOFILE, Warning, error, info,
            warning
        }

        /// <summary>
        /// Text ids for Localize.GetLocalText; MESSAGE (0) looks a string up by its default text.
        /// </summary>
        public enum LANG
        {
            MESSAGE
        }
        
        /// <summary>
        /// Error.ErrorDescription - Error Description.
        /// </summary>
        public static string ErrorDescription { get { return Error_Description; } set { Error_Description = value; } }

        /// <summary>
        /// Error.ErrorDateTime - Error Date Time.
        /// </summary>
        public static string ErrorDateTime { get { return Error_DateTime; } set { Error_DateTime = value; } }

        /// <summary>
        /// Error.ApplicationName - Application Name causing Error/Log.
        /// </summary>
        public static string ApplicationName { get { return Application_Name; } set { Application_Name = value; } }

        /// <summary>
        /// Error.UserID - User ID of user executing the request.
        /// </summary>
        public static string UserID { get { return userID; } set { userID = value; } }

        /// <summary>
        /// Error.SecurityLevel - Security Level of the User.
        /// </summary>
        public static string SecurityLevel { get { return Security_Level; } set { Security_Level = value; } }

        /// <summary>
        /// Error.UserInitials - User Short Name causing Error
        /// </summary>
        public static string UserInitials { get { return User_Initials; } set { User_Initials = value.Trim().ToUpperInvariant(); } }

        /// <summary>
        /// Error.AssemblyVersion - Assembly Version of the Assembly logging an Error.
        /// </summary>
        public static string AssemblyVersion { get { return Assembly_Version; } set { Assembly_Version = value; } }

        /// <summary>
        /// Error.ClassName - Class Name of the Assembly logging an Error
        /// </summary>
        public static string ClassName { get { return Class_Name; } set { Class_Name = value; } }

        /// <summary>
        /// Error.MethodName - Method Name of Assembly logging an Error
        /// </summary>
        public static string MethodName { get { return Method_Name; } set { Method_Name = value; } }

        /// <summary>
        /// Error.AssemblyName - Assembly Name of Assembly logging an Error
        /// </summary>
        public static string AssemblyName { get { return Assembly_Name; } set { Assembly_Name = value; } }

        /// <summary>
        /// Error.LogType - Log Type of log item
        /// </summary>
        public static string LogType { get { return Log_Type; } set { Log_Type = value; } }

        /// <summary>
        /// Error.WorkStationID - Work Station ID of computer causing error.
        /// </summary>
        public static string WorkStationID { get { return WorkStation_ID; } set { WorkStation_ID = value; } }

        ///<summary>
        ///Error.Detail1 - Detail of error(for SQL exceptions this is query1)
        ///</summary>
        public static string Detail1 
        { 
            get { return detail1; } 
            set 
            {
                // Values over 4000 characters are split: the first 4000 stay here and the next
                // part goes to Detail2. A null value throws here, since Length is read before any
                // check.
                if (value.Length > 4000)
                {
                    detail1 = (value.Substring(0, 4000));
                    // Only up to 4000 more characters move to Detail2, so text past 8000 is
                    // dropped. Example: 9000 characters give len 4000 (characters 4000 to 7999
                    // kept); 5000 characters give len 1000.
                    int len= value.Length > 8000 ? 4000 : value.Length - 4000;
                    // This goes through the Detail2 setter, so the 4000 limit there applies again.
                    // A value of 4000 characters or fewer does not touch Detail2, so an earlier
                    // overflow stays in place.
                    Detail2 = (value.Substring(4000, len));
                }
                else
                    detail1 = (value); 
            } 
        }

        ///<summary>
        ///Error.Detail2 - Detail of error(for SQL exceptions this is query2)
        ///</summary>
        public static string Detail2
        {
            get
            {
                return detail2;
            }
            set
            {
                // Cut to 4000 characters to match Detail1. Setting Detail2 directly after Detail1
                // replaces any overflow that Detail1 wrote here.
                if (value.Length > 4000)
                    detail2 = (value.Substring(0, 4000));
                else
                    detail2 = (value);
            }
        }
    
        /// <summary>
        /// Every field starts as an empty string, so the getters return "" rather than null until a
        /// value is set. All fields are static and shared by the whole process, so the last value
        /// written wins.
        /// </summary>
        private static string Error_Description = "";
        private static string Error_DateTime = "";
        private static string Application_Name = "";
        private static string userID = "";
        /// <summary>
        /// Holds text rather than a SECURITY_LEVEL value, so any string is accepted.
        /// </summary>
        private static string Security_Level = "";
        /// <summary>
        /// Kept trimmed and upper-cased by the UserInitials setter, so "  ab " is stored as "AB". A
        /// null value throws there.
        /// </summary>
        private static string User_Initials = "";
        private static string Assembly_Name = "";
        private static string Assembly_Version = "";
        private static string Class_Name = "";
        private static string Method_Name = "";
        /// <summary>
        /// Holds text rather than a LOG_TYPE value, so callers convert the enum to a string before
        /// setting it.
        /// </summary>
        private static string Log_Type = "";
        private static string WorkStation_ID = "";
        private static string detail1 = "";
        private static string detail2 = "";
    } 
}
