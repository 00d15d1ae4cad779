using System.Data.Entity;
using Priletor.Online.License.Data.Entities;

namespace Priletor.Online.License.Data
{
    /// <summary>
    /// The license database: licence types with their seat counts, open sessions, the log of ended
    /// sessions and the expired sessions waiting for the data service. Its connection string is
    /// named "LicenseContext" in the configuration file.
    /// </summary>
    public class LicenseContext : DbContext
    {
        public LicenseContext()
            : base("name=LicenseContext")
        {
        }

        public DbSet<LicenseType> LicenseTypes { get; set; }

        public DbSet<Session> Sessions { get; set; }

        public DbSet<SessionLog> SessionLogs { get; set; }

        public DbSet<ExpiredSession> ExpiredSessions { get; set; }
    }
}
