/*
 * Captures a snapshot of the host process when it is constructed: OS, runtime version, machine,
 * user and working directory, plus the database name. The setters are private, so the values stay
 * fixed afterwards.
 */
using Priletor.Online.Common.DBConnection;
using System;

namespace Priletor.Online.Data.Service.Models
{
    public class EnvironmentInfo
    {
        public string OSVersion { get; private set; }
        public string Version { get; private set; }
        public string MachineName { get; private set; }
        public string UserName { get; private set; }
        public string CurrentDirectory { get; private set; }
        public string DatabaseName { get; private set; }

        public EnvironmentInfo(DatabaseInfo databaseInfo)
        {
            // The null-conditional operator gives null instead of throwing if there is no version
            // object.
            OSVersion = Environment.OSVersion?.ToString();
            Version = Environment.Version?.ToString();
            MachineName = Environment.MachineName;
            UserName = Environment.UserName;
            CurrentDirectory = Environment.CurrentDirectory;
            // databaseInfo must not be null, or the constructor throws.
            DatabaseName = databaseInfo.DatabaseName;
        }
    }
}
