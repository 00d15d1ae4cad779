using Priletor.Online.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Priletor.Online.Common.DBConnection
{
    /// <summary>
    /// Database information.
    /// </summary>
    public class DatabaseInfo
    {
        /// <summary>
        /// A database provider, Oracle (Default) or SqlServer.
        /// </summary>
        public DbProvider DbProvider { get; set; }

        /// <summary>
        /// A database name showed in Priletor.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// A connecting string information. The same format to those defined in web.config
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// A path saving Priletor execution path defined in Authentication.
        /// </summary>
        public string LWExePath { get; set; }

        /// <summary>
        /// A path saving Priletor data path defined in Authentication.
        /// </summary>
        public string LWDataPath { get; set; }

        /// <summary>
        /// The authentication type defined in Authentication.
        /// </summary>
        public string AuthenticationType { get; set; }

        /// <summary>
        /// The authentication group defined in Authentication.
        /// </summary>
        public string AuthenticationGroup { get; set; }
    }

    /// <summary>
    /// The <see cref="DatabaseInfo"/> equality comparer.
    /// </summary>
    public class DatabaseInfoComparer : IEqualityComparer<DatabaseInfo>
    {
        /// <summary>
        /// Determine whether the specified <see cref="DatabaseInfo"/> objects is equal.
        /// </summary>
        public bool Equals(DatabaseInfo x, DatabaseInfo y)
        {
            // Also covers both being null.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // DatabaseName and ConnectionString must be non-null on x, or Equals throws. The
            // comparison is ordinal and case-sensitive.
            return x != null && y != null &&
                   x.DatabaseName.Equals(y.DatabaseName) &&
                   x.ConnectionString.Equals(y.ConnectionString);
        }

        /// <summary>
        /// Gets the specified <see cref="DatabaseInfo"/> hash code.
        /// </summary>
        public int GetHashCode(DatabaseInfo obj)
        {
            // A null DatabaseName hashes as 0, but a null ConnectionString throws.
            var name = obj.DatabaseName == null ? 0 : obj.DatabaseName.GetHashCode();
            var connection = obj.ConnectionString.GetHashCode();

            // XOR hash: two objects with equal name and connection give the same value, as Equals
            // requires.
            return name ^ connection;
        }
    }
}
