using System;
using System.Collections.Concurrent;

namespace Priletor.Online.Common.DBConnection
{
    /// <summary>
    /// A singleton class to share timezone info version for each database.
    /// </summary>
    public class TimeZoneInfoStore
    {
        /// <summary>
        /// Mapping <see cref="DatabaseInfo.DatabaseName"/> to the timezone info version.
        /// </summary>
        public ConcurrentDictionary<string, int> Databases { get; private set; }

        private static readonly Lazy<TimeZoneInfoStore> instance =
                new Lazy<TimeZoneInfoStore>(() => new TimeZoneInfoStore());

        /// <summary>
        /// Like CheckSumVersionStore, the empty name is seeded with version 0.
        /// </summary>
        private TimeZoneInfoStore()
        {
            Databases = new ConcurrentDictionary<string, int>();
            // Dummy connection info
            Databases[""] = 0;
        }

        /// <summary>
        /// One shared instance, created lazily on first access.
        /// </summary>
        public static TimeZoneInfoStore Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
