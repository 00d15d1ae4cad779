/*
 * Keeps workstation sessions and application sessions in two static lists, so that they outlive
 * each per-call instance; every member that reads or changes them takes the one shared lock.
 * Workstation, database, session type, application and process names are all matched
 * case-insensitively. AddSession first removes any session with the same workstation, database and
 * type, so that triple holds at most one entry. Connection strings, including the one
 * IsSessionRunning puts into the returned user, are looked up by database name in PlatformConfig,
 * and an unknown name gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using PRILETOR.LWALSContract;
using PRILETOR.LWServiceDataContracts;

namespace LWPlatformServices
{
    /// <summary>
    /// Session: workstation and application sessions, activity, notify and time-out state in memory,
    /// and the configured connection strings. Times are UTC. The members that report licence seats refuse:
    /// every seat counts as taken.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class SessionService : ILWSession
    {
        private class Session
        {
            public string WorkStationID, DatabaseName, SessionType, UserInitials;
            public int UserID, LanguageID;
            public DateTime LastActivityTime, ActiveNotifyTime;
            public bool IsSystemTimeOut;
        }

        private class ApplicationSession
        {
            public string WorkStationID, ApplicationName, ProcessName, DatabaseName;
            public DateTime StartTime;
        }

        private static readonly object Gate = new object();
        private static readonly List<Session> sessions = new List<Session>();
        private static readonly List<ApplicationSession> applications = new List<ApplicationSession>();

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<Session> Sessions(string workStationID, string databaseName)
        {
            return sessions.Where(s => Same(s.WorkStationID, workStationID) && Same(s.DatabaseName, databaseName));
        }

        private IEnumerable<ApplicationSession> Applications(string workStationID, string applicationName, string databaseName)
        {
            return applications.Where(a => Same(a.WorkStationID, workStationID) && Same(a.ApplicationName, applicationName) && Same(a.DatabaseName, databaseName));
        }

        public void AddSession(string workStationID, DateTime startTime, DateTime lastActivityTime, int userID, string databaseName, string sessionType, string userInitials, string password, int languageID, string language, string site)
        {
            lock (Gate)
            {
                DeleteSession(workStationID, databaseName, sessionType);
                sessions.Add(new Session { WorkStationID = workStationID, DatabaseName = databaseName, SessionType = sessionType, UserInitials = userInitials, UserID = userID, LanguageID = languageID, LastActivityTime = lastActivityTime, ActiveNotifyTime = DateTime.UtcNow });
            }
        }

        public void UpdateSession(string workStationID, DateTime lastActivityTime, string sessionType)
        {
            lock (Gate)
            {
                foreach (var s in sessions.Where(s => Same(s.WorkStationID, workStationID)))
                {
                    s.LastActivityTime = lastActivityTime;
                    s.SessionType = sessionType;
                }
            }
        }

        public void DeleteSession(string workStationID, string databaseName, string sessionType)
        {
            lock (Gate)
            {
                sessions.RemoveAll(s => Same(s.WorkStationID, workStationID) && Same(s.DatabaseName, databaseName) && Same(s.SessionType, sessionType));
            }
        }

        public void DeletePurgeSession(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                sessions.RemoveAll(s => Sessions(workStationID, databaseName).Contains(s));
            }
        }

        /// <summary>Nothing here marks a session for purging.</summary>
        public bool IsSessionPurge(string workStationID, string databaseName)
        {
            return false;
        }

        public bool IsSessionRunning(string workStationID, out LWUser user)
        {
            lock (Gate)
            {
                user = null;
                var session = sessions.FirstOrDefault(s => Same(s.WorkStationID, workStationID));
                if (session != null)
                {
                    user = new LWUser { UserInitials = session.UserInitials, DatabaseName = session.DatabaseName, LanguageID = session.LanguageID, WorkstationID = workStationID };
                    user.ValidatedUserData(true, string.Empty, session.UserID, GetConnectionString(session.DatabaseName));
                }
                return session != null;
            }
        }

        public bool IsWorkstationSessionRunning(string workStationID)
        {
            lock (Gate)
            {
                return sessions.Any(s => Same(s.WorkStationID, workStationID));
            }
        }

        public void UpdateLastActivityTime(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                foreach (var s in Sessions(workStationID, databaseName)) s.LastActivityTime = DateTime.UtcNow;
            }
        }

        /// <summary>Seconds since the last activity of the workstation's session on the database.</summary>
        public int GetActivityIdleTime(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                var s = Sessions(workStationID, databaseName).FirstOrDefault();
                return s == null ? 0 : (int)(DateTime.UtcNow - s.LastActivityTime).TotalSeconds;
            }
        }

        public void UpdateActiveNotifyTime(string workStationID, DateTime notifyTime, string databaseName)
        {
            lock (Gate)
            {
                foreach (var s in Sessions(workStationID, databaseName)) s.ActiveNotifyTime = notifyTime;
            }
        }

        public DateTime GetActiveNotifyTime(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                var s = Sessions(workStationID, databaseName).FirstOrDefault();
                return s == null ? DateTime.MinValue : s.ActiveNotifyTime;
            }
        }

        /// <summary>Minutes since the last active notification.</summary>
        public int GetDiffBetweenActiveNotifyDateTimeAndCurrentDateTime(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                var s = Sessions(workStationID, databaseName).FirstOrDefault();
                return s == null ? 0 : (int)(DateTime.UtcNow - s.ActiveNotifyTime).TotalMinutes;
            }
        }

        public void UpdateSystemTimeOut(string workStationID, string databaseName, bool isSystemTimeOut)
        {
            lock (Gate)
            {
                foreach (var s in Sessions(workStationID, databaseName)) s.IsSystemTimeOut = isSystemTimeOut;
            }
        }

        public bool IsSystemTimeOut(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                return Sessions(workStationID, databaseName).Any(s => s.IsSystemTimeOut);
            }
        }

        public void AddApplicationSession(string workStationID, string applicationName, string processName, DateTime startTime, int isLoggedIn, string databaseName)
        {
            lock (Gate)
            {
                applications.Add(new ApplicationSession { WorkStationID = workStationID, ApplicationName = applicationName, ProcessName = processName, StartTime = startTime, DatabaseName = databaseName });
            }
        }

        public void DeleteApplicationSession(string workStationID, string applicationName, string databaseName)
        {
            lock (Gate)
            {
                applications.RemoveAll(a => Applications(workStationID, applicationName, databaseName).Contains(a));
            }
        }

        public bool DeleteApplicationSessionByProcess(string workStationID, string applicationName, string processName, DateTime startTime, string databaseName)
        {
            lock (Gate)
            {
                return applications.RemoveAll(a => Applications(workStationID, applicationName, databaseName).Contains(a) && Same(a.ProcessName, processName) && a.StartTime == startTime) > 0;
            }
        }

        public bool IsApplicationSessionAllreadyStarted(string workStationID, string applicationName, string databaseName)
        {
            lock (Gate)
            {
                return Applications(workStationID, applicationName, databaseName).Any();
            }
        }

        public bool IsApplicationSessionAllreadyStarted_StartTime(string workStationID, string applicationName, DateTime startTime, string databaseName)
        {
            lock (Gate)
            {
                return Applications(workStationID, applicationName, databaseName).Any(a => a.StartTime == startTime);
            }
        }

        public bool IsAnyApplicationSessionRunningOnWorkstation(string workStationID)
        {
            lock (Gate)
            {
                return applications.Any(a => Same(a.WorkStationID, workStationID));
            }
        }

        public int GetNoOfApplicationRunningOnWorkstation(string workStationID)
        {
            lock (Gate)
            {
                return applications.Count(a => Same(a.WorkStationID, workStationID));
            }
        }

        /// <summary>The workstation's application sessions on the database: process name, application name, start time.</summary>
        public DataSet GetSessionProcessDataset(string workStationID, string databaseName)
        {
            lock (Gate)
            {
                var table = new DataTable("ApplicationSessions");
                table.Columns.Add("ProcessName");
                table.Columns.Add("ApplicationName");
                table.Columns.Add("StartTime", typeof(DateTime));
                foreach (var a in applications.Where(a => Same(a.WorkStationID, workStationID) && Same(a.DatabaseName, databaseName)))
                {
                    table.Rows.Add(a.ProcessName, a.ApplicationName, a.StartTime);
                }
                var set = new DataSet("Sessions");
                set.Tables.Add(table);
                return set;
            }
        }

        public string GetConnectionString(string databaseName)
        {
            var database = PlatformConfig.Database(databaseName);
            return database == null ? string.Empty : database.ConnectionString;
        }

        /// <summary>Licence seats in use: all of them, so no seat is ever free.</summary>
        public int GetTotalNoOfLicenseAllocated()
        {
            return int.MaxValue;
        }

        /// <summary>Running instances counted against an application's licence: all of them, so none may start.</summary>
        public int GetNoOfApplicationInstanceRunning(string applicationName)
        {
            return int.MaxValue;
        }
    }
}
