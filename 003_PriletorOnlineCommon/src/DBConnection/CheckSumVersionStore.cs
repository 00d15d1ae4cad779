using System;
using System.Collections.Concurrent;

namespace Priletor.Online.Common.DBConnection
{
    /// <summary>
    /// A singleton class to share checksum version for each database.
    /// </summary>
    public class CheckSumVersionStore
    {
        /// <summary>
        /// Mapping <see cref="DatabaseInfo.DatabaseName"/> to the checksum version.
        /// </summary>
        public ConcurrentDictionary<string, int> Databases { get; private set; }

        /// <summary>
        /// Lazy gives a single instance that is created on first use and is thread-safe by default.
        /// </summary>
        private static readonly Lazy<CheckSumVersionStore> instance =
                new Lazy<CheckSumVersionStore>(() => new CheckSumVersionStore());

        private CheckSumVersionStore()
        {
            // The empty name is seeded with version 0, so the map is never empty and a lookup with
            // an empty database name finds an entry.
            Databases = new ConcurrentDictionary<string, int>();
            // Dummy connection info
            Databases[""] = 0;
        }

        public static CheckSumVersionStore Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
