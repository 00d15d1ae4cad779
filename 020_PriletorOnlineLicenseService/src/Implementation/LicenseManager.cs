/*
 * WCF service implementation that tracks license seats as Session rows, one per user connection
 * and license type. Each method opens its own LicenseContext and saves at most once. CreateSession
 * first checks the license file through LWPlatform, then reuses a matching session or adds one
 * while seats remain. UpdateSession refreshes UpdatedOn, which is the timestamp
 * RemoveOldSessionsJob uses to expire idle sessions. Both logout methods copy sessions to
 * SessionLogs before deleting them. Expired sessions written by that job are read per database
 * with GetExpiredSessionsHsecs and then cleared by Hsec with RemoveExpiredSessionsByHsecs.
 */
using Priletor.Online.License.Data;
using Priletor.Online.License.Data.Entities;
using Priletor.Online.License.Data.Utils;
using Priletor.Online.License.Service.Contracts;
using Priletor.Online.License.Service.Converters;
using LWPlatform;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

namespace Priletor.Online.License.Service.Implementation
{
    public class LicenseManager : ILicenseManager
    {
        #region License Management Methods

        /// <summary>
        /// Returns false for an unknown license type or when no seat is free, and throws a
        /// FaultException when ApplicationSpec.xml or the license file cannot be found. hSec is
        /// stored only when a new session is created.
        /// </summary>
        public bool CreateSession(int userId, Guid? token, string ip, string userAgent, string database, int licenseTypeId, long hSec)
        {
            Log.Verbose("Started: Create session");

            // CodeBase is a URI, so LocalPath converts it to a file path whose directory is
            // searched for ApplicationSpec.xml.
            var location = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
            var assemblyInfo = new FileInfo(location.LocalPath);

            if (File.Exists(assemblyInfo.Directory.FullName + @"\ApplicationSpec.xml")) //Confirm the Application Spec file exists in service directory
            {
                // The spec is read from the service directory before AppSpec.ControlFilePath is
                // used below.
                LWPlatform.AppSpec.ReadAppSpec(assemblyInfo.Directory.FullName); //Override

                if (LWPlatform.LWLicense.LWSerialInfoEx(LWPlatform.AppSpec.ControlFilePath, true) == false) //Read license information 
                {
                    Log.Error("License file in " + LWPlatform.AppSpec.ControlFilePath + " folder doesn't exists");
                    throw new FaultException<FileNotFoundException>(new FileNotFoundException("License file in " + LWPlatform.AppSpec.ControlFilePath + " folder doesn't exists."));
                }
            }
            else
            {
                Log.Error("ApplicationSpec.xml file doesn't exists");
                throw new FaultException<FileNotFoundException>(new FileNotFoundException("ApplicationSpec.xml file doesn't exists."));
            }

            // read license file succeed, check license from DB
            using (LicenseContext context = new LicenseContext())
            {
                LicenseType licenseType = context.LicenseTypes.Find(licenseTypeId);
                if (licenseType == null)
                {
                    Log.Verbose("Finished: Create session failed. License type not found");
                    return false;
                }

                // A session matches only when all five fields are equal, so the same user
                // connecting with another token, IP or database takes a separate seat.
                Session session = context.Sessions.FirstOrDefault(x =>
                    x.UserId == userId &&
                    x.Token == token &&
                    x.IP == ip &&
                    x.Database == database &&
                    x.LicenseTypeId == licenseTypeId);

                // if session exists 
                if (session != null)
                {
                    // A reconnect of an existing session skips the seat check, so it succeeds even
                    // when the pool is full. For example, with CountValue 5 and 5 sessions, a
                    // matching session returns true, while a new one fails because 5 <= 5.
                    session.UpdatedBy = userId;
                    session.UpdatedOn = DateTime.UtcNow;
                }
                else
                {
                    // Counts sessions of this license type across all databases, not just the
                    // requested one.
                    int licenseCountUsed = context.Sessions.Where(x => x.LicenseTypeId == licenseTypeId).Count();
                    // if session doesn't exist, the available license should greater than used license
                    if (licenseType.CountValue <= licenseCountUsed)
                    {
                        Log.Verbose("Finished: Create session failed. No license available");
                        return false;
                    }

                    Session newSession = new Session
                    {
                        CreatedOn = DateTime.UtcNow,
                        CreatedBy = userId,
                        UpdatedOn = DateTime.UtcNow,
                        UpdatedBy = userId,
                        UserId = userId,
                        Database = database,
                        Token = token,
                        IP = ip,
                        UserAgent = userAgent,
                        LicenseTypeId = licenseTypeId,
                        Hsec = hSec
                    };
                    context.Sessions.Add(newSession);
                }
                context.SaveChanges();
                Log.Verbose("Finished: Create session");
                return true;
            }
        }

        /// <summary>
        /// Returns false when no matching session exists, for example after the cleanup job removed
        /// it. When duplicates exist, the first row the query returns is kept and the rest are
        /// marked for removal.
        /// </summary>
        public bool UpdateSession(int userId, Guid token, string ip, string database, bool refreshSession)
        {
            using (LicenseContext context = new LicenseContext())
            {
                List<Session> sessions = context.Sessions.Where(x => x.UserId == userId && x.Database == database && x.Token == token && x.IP == ip).ToList();
                if (sessions.Count == 0)
                {
                    Log.Verbose($"Session expired: UserId={userId}, Token={token}, IP={ip}, Database={database}, RefreshSession={refreshSession}]");
                    return false;
                }
                if (sessions.Count > 1)
                {
                    Log.Debug("Duplicate sessions found: " + string.Join(", ", (sessions.Select(x => x.ToLogString()))));
                    context.Sessions.RemoveRange(sessions.Skip(1));
                }
                // With refreshSession false the call only checks that the session exists and
                // leaves UpdatedOn untouched, so the session can still age out.
                if (refreshSession)
                {
                    Session session = sessions.First();
                    session.UpdatedBy = userId;
                    session.UpdatedOn = DateTime.UtcNow;
                    context.SaveChanges();
                }
                Log.Verbose($"Session updated: UserId={userId}, Token={token}, IP={ip}, Database={database}, RefreshSession={refreshSession}]");
                return true;
            }
        }

        public IEnumerable<LicenseInfoModel> GetLicenseInfo()
        {
            Log.Verbose("Started: Get license info");
            using (LicenseContext context = new LicenseContext())
            {
                // ToList loads the license types first, so ToModel runs in memory. Each type's
                // Used value is its Sessions count, read while the context is still open.
                var licensesUsed = context.LicenseTypes.ToList()
                    .Select(x => x.ToModel(x.Sessions.Count)).ToList();
                Log.Verbose("Finished: Get license info");
                return licensesUsed;
            }
        }

        public IEnumerable<SessionModel> GetSessions()
        {
            Log.Verbose("Started: Get sessions");
            using (LicenseContext context = new LicenseContext())
            {
                // Include loads each session's LicenseType in the same query, before the context
                // is disposed.
                var sessions = context.Sessions.Include(x => x.LicenseType).ToList().Select(x => x.ToModel()).ToList();
                Log.Verbose($"Finished: Get sessions. Found {sessions.Count} sessions");
                return sessions;
            }
        }

        /// <summary>
        /// Removes every session carrying this token, whatever its user or database. Each log entry
        /// records the session's creator as the one who ended it.
        /// </summary>
        public void LogoutByToken(Guid token)
        {
            Log.Verbose($"Started: Logout, Token={token}");
            using (LicenseContext context = new LicenseContext())
            {
                var sessions = context.Sessions.Where(x => x.Token == token).ToList();
                context.SessionLogs.AddRange(sessions.Select(x => x.ToLog(x.CreatedBy)).ToList());
                context.Sessions.RemoveRange(sessions);
                context.SaveChanges();
                Log.Verbose($"Finished: Logout, Token={token}");
            }
        }

        /// <summary>
        /// An unknown id changes nothing and returns null. Otherwise endedBy is written to the log
        /// entry, and the removed entity is still converted from memory.
        /// </summary>
        public SessionModel LogoutBySessionId(int id, int? endedBy)
        {
            Log.Verbose($"Started: Logout, id={id}, endedBy={endedBy}");
            using (LicenseContext context = new LicenseContext())
            {
                Session session = context.Sessions.Find(id);
                if (session != null)
                {
                    context.SessionLogs.Add(session.ToLog(endedBy));
                    context.Sessions.Remove(session);
                    context.SaveChanges();
                }
                Log.Verbose($"Finished: Logout, id={id}, endedBy={endedBy}");
                return session != null ? session.ToModel() : null;
            }
        }

        /// <summary>
        /// Only reads: the rows stay until RemoveExpiredSessionsByHsecs is called with the returned
        /// values. The projection runs over an already loaded list, so it stays usable after the
        /// context is disposed.
        /// </summary>
        public IEnumerable<long> GetExpiredSessionsHsecs(string database)
        {
            Log.Verbose("Getting expired sessions");
            using (LicenseContext context = new LicenseContext())
            {
                var expiredSessions = context.ExpiredSessions.Where(x => x.Database == database).ToList();
                context.SaveChanges();
                Log.Verbose($"Extracted {expiredSessions.Count()} expired sessions");
                return expiredSessions.Select(x => x.Hsec);
            }
        }

        /// <summary>
        /// Matches on Hsec alone, across all databases. Because the cleanup job stores a missing
        /// Hsec as 0, passing 0 clears every such row.
        /// </summary>
        public void RemoveExpiredSessionsByHsecs(IEnumerable<long> hsecs)
        {
            Log.Verbose("Removing expired sessions");
            using (LicenseContext context = new LicenseContext())
            {
                context.ExpiredSessions.RemoveRange(context.ExpiredSessions.Where(x => hsecs.Contains(x.Hsec)).ToList());
                Log.Verbose($"Removed {hsecs.Count()} expired sessions");
                context.SaveChanges();
            }
        }
        #endregion
    }
}
