/*
 * Copies the database and user details that a SIMC command needs out of the application context
 * into one settable object.
 */
using Priletor.Online.Common.Utils;

namespace Priletor.Online.Common.DBConnection
{
    /// <summary>
    /// Database information needed to execute SIMC command.
    /// </summary>
    public class SimcConnectionInfo
    {
        public SimcConnectionInfo() { }
        /// <summary>
        /// Each property reads a chain of nested context members, so a null ConnectionInfo or
        /// DatabaseInfo throws NullReferenceException here.
        /// </summary>
        public SimcConnectionInfo(IApplicationContext applicationContext)
        {
            ConnectionString = applicationContext.ConnectionInfo.DatabaseInfo.ConnectionString;
            DatabaseName = applicationContext.ConnectionInfo.DatabaseInfo.DatabaseName;
            DatabaseType = applicationContext.ConnectionInfo.Provider.GetTitle();
            UserName = applicationContext.UserName;
            // The paths are built by plain string joining, so AppDataPath must end with a
            // separator: "root\" gives "root\data" and "root\data\tmp".
            LogonInfoDataPath = applicationContext.AppDataPath + "data";
            LogonInfoUserPath = applicationContext.AppDataPath + "data\\tmp";
        }

        public string UserName { get; set; }

        public string DatabaseName { get; set; }

        public string DatabaseType { get; set; }

        public string ConnectionString { get; set; }

        public string LogonInfoDataPath { get; set; }

        public string LogonInfoUserPath { get; set; }
    }
}
