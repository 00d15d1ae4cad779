using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using System.Linq;

namespace Priletor.Online.Data.Service.Utils
{
    /// <summary>
    /// Helper for scheduler
    /// </summary>
    public static class ScheduleHelper
    {
        /// <summary>
        /// Get schedule name from job identifier and database info 
        /// </summary>
        /// <param name="jobIdentifier">Job identifier</param>
        /// <param name="databaseInfo">Database info</param>
        /// <returns></returns>
        public static string GetScheduleName(JobIdentifier jobIdentifier, DatabaseInfo databaseInfo)
        {
            // The identifier's title becomes the job-name part, so names match only while the
            // title stays the same.
            return GetScheduleName(jobIdentifier.GetTitle(), databaseInfo);
        }

        /// <summary>
        /// Get schedule name from job identifier and database name
        /// </summary>
        /// <param name="jobIdentifier">Job identifier</param>
        /// <param name="databaseName">Database name</param>
        /// <returns></returns>
        public static string GetScheduleName(JobIdentifier jobIdentifier, string databaseName)
        {
            return GetScheduleName(jobIdentifier.GetTitle(), databaseName);
        }

        /// <summary>
        /// Get schedule name from job name and database info
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="databaseInfo">Database info</param>
        /// <returns></returns>
        public static string GetScheduleName(string jobName, DatabaseInfo databaseInfo)
        {
            // databaseInfo must not be null, because its DatabaseName is read directly.
            return GetScheduleName(jobName, databaseInfo.DatabaseName);
        }

        /// <summary>
        /// Get schedule name from job name and database name
        /// </summary>
        /// <param name="jobName">Job name</param>
        /// <param name="databaseName">Database name</param>
        /// <returns></returns>
        public static string GetScheduleName(string jobName, string databaseName)
        {
            // All overloads end here, so an identifier, its title or a DatabaseInfo all give the
            // same string. For example, job "Sync" and database "LAB" give "Sync_LAB". A null
            // database name adds nothing, giving "Sync_".
            return jobName + "_" + databaseName;
        }
    }
}
