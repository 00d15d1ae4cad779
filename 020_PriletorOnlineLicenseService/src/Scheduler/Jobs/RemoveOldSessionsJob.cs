/*
 * Job that expires sessions whose UpdatedOn is older than a configured timeout. Each one is copied
 * to SessionLogs, deleted, and recorded as an ExpiredSession keyed by database and Hsec, which
 * LicenseManager later reports and clears.
 */
using FluentScheduler;
using Priletor.Online.License.Data;
using Priletor.Online.License.Data.Entities;
using Priletor.Online.License.Data.Utils;
using Priletor.Online.License.Service.Converters;
using Serilog;
using System;
using System.Linq;
using Priletor.Online.License.Service.Properties;

namespace Priletor.Online.License.Service.Scheduler.Jobs
{
    public class RemoveOldSessionsJob : IJob
    {
        public void Execute()
        {
            // remove old sessions from sessions table, save all of them into SessionsLog table
            using (var context = new LicenseContext())
            {
                // For example, a timeout of 600 at 12:00:00 UTC gives 11:50:00, and sessions last
                // refreshed before then expire.
                var minDateTime = DateTime.UtcNow.AddSeconds(-1 * Settings.Default.RemoveOldSessionsTimeoutInSeconds);
                var sessions = context.Sessions.Where(x => x.UpdatedOn < minDateTime).ToList();
                context.SessionLogs.AddRange(sessions.Select(x => x.ToLog()).ToList());
                Log.Verbose($"Found {sessions.Count} old sessions");
                foreach (Session session in sessions)
                {
                    Log.Verbose($"Remove session: {session.ToLogString()}");
                }
                context.Sessions.RemoveRange(sessions);
                // A missing Hsec is stored as 0. A single SaveChanges commits the log, removal and
                // expired rows together.
                context.ExpiredSessions.AddRange(sessions.Select(x => new ExpiredSession { SessionId = x.Id, Database = x.Database, Hsec = x.Hsec ?? 0 }));
                context.SaveChanges();
            }
        }
    }
}
