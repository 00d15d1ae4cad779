/*
 * Keeps one process-wide set of DatabaseInfo entries, one per database name, built from the
 * authentication and session services. GetDatabaseInfo fills the set through GetDatabaseList the
 * first time it finds it empty, then looks the name up. ClearDatabaseInfos empties the set, so the
 * next lookup loads it again. AddDatabaseInfos is the only member that takes the lock.
 */
using Priletor.Online.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Priletor.Online.Common.DBConnection
{
    /// <summary>
    /// A singeton class to store all <see cref="DatabaseInfo"/>.
    /// </summary>
    public sealed class DatabaseInfoStorage
    {
        /// <summary>
        /// Names are unique because AddDatabaseInfos checks DatabaseName before adding, not because
        /// of how the set compares entries.
        /// </summary>
        private readonly HashSet<DatabaseInfo> databaseInfos;

        private readonly object thisLock = new object();

        private DatabaseInfoStorage()
        {
            databaseInfos = new HashSet<DatabaseInfo>();
        }

        /// <summary>
        /// Read from appSettings on every access; it is null when the key is missing.
        /// </summary>
        private string LWServiceServer
        {
            get
            {
                return ConfigurationManager.AppSettings["LWServiceServer"];
            }
        }

        /// <summary>
        /// Lazy builds the single instance on the first read of Instance, and its default mode runs
        /// the factory once even across threads.
        /// </summary>
        private static readonly Lazy<DatabaseInfoStorage> instance =
                new Lazy<DatabaseInfoStorage>(() => new DatabaseInfoStorage());

        public static DatabaseInfoStorage Instance
        {
            get
            {
                return instance.Value;
            }
        }

        /// <summary>
        /// Add <see cref="DatabaseInfo"/> objects.
        /// </summary>
        /// <param name="databases">The <see cref="DatabaseInfo"/> objects to be added.</param>
        public void AddDatabaseInfos(IEnumerable<DatabaseInfo> databases)
        {
            lock (thisLock)
            {
                foreach (var database in databases)
                {
                    // A name already stored is skipped, so the first entry wins, also within one
                    // batch. The comparison is case-sensitive: "Lab" and "LAB" are both kept.
                    if (!databaseInfos.Any(x => x.DatabaseName.Equals(database.DatabaseName, StringComparison.InvariantCulture)))
                    {
                        databaseInfos.Add(database);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all <see cref="DatabaseInfo"/> objects.
        /// </summary>
        /// <returns>All <see cref="DatabaseInfo"/> objects.</returns>
        public List<DatabaseInfo> GetAllDatabaseInfos()
        {
            // Returns a new list, so changes to it leave the stored set as it is.
            return databaseInfos.ToList();
        }

        /// <summary>
        /// Gets <see cref="DatabaseInfo"/> by the given databaseName.
        /// </summary>
        /// <param name="databaseName">The name of the database.</param>
        /// <returns>The matched <see cref="DatabaseInfo"/>.</returns>
        public DatabaseInfo GetDatabaseInfo(string databaseName)
        {
            // Only an empty set triggers loading, so a name missing from a filled set returns null
            // without asking the services again. Any loading failure reaches the caller as
            // AuthenticationServiceException.
            if (databaseInfos.Count == 0)
            {
                AddDatabaseInfos(GetDatabaseList());
            }

            return databaseInfos.FirstOrDefault(d => d.DatabaseName.Equals(databaseName, StringComparison.InvariantCulture));
        }

        /// <summary>
        /// Determine whether <see cref="DatabaseInfo"/> storage is empty.
        /// </summary>
        /// <returns>True if is empty.</returns>
        public bool DatabaseInfosIsEmpty()
        {
            return databaseInfos.Count == 0;
        }

        /// <summary>
        /// Clear the <see cref="DatabaseInfo"/> storage.
        /// </summary>
        public void ClearDatabaseInfos()
        {
            // After this call, the next GetDatabaseInfo reloads the list from the services.
            databaseInfos.Clear();
        }

        /// <summary>
        /// Gets all Databases and its connection information.
        /// <returns>Database list</returns>
        /// </summary>
        public List<DatabaseInfo> GetDatabaseList()
        {
            PRILETOR.LWALSContract.ILWAuthentication authenticationProxy;
            PRILETOR.LWALSContract.ILWSession sessionProxy;
            var databases = new List<DatabaseInfo>();

            try
            {
                LWPlatform.ConnectPlatformService svc = LWPlatform.ConnectPlatformService.CreateInstance();

                // get all database list from authentication service
                if (svc.ConnectAuthenticationService(LWServiceServer, string.Empty, out authenticationProxy))
                {
                    var dbNames = authenticationProxy.GetDatabaseList();
                    // If the session service cannot be reached, the method returns an empty list
                    // and raises no error.
                    if (svc.ConnectSessionService(out sessionProxy))
                    {
                        // AddRange runs the Select, so each database name costs one registry
                        // lookup and one connection-string call.
                        databases.AddRange(
                            dbNames.Select(database =>
                            {
                                var info = authenticationProxy.GetRegistryDetail(database);
                                // An Oracle database type maps to DbProvider.Oracle, and every
                                // other type maps to MsSql.
                                return new DatabaseInfo()
                                {
                                    DatabaseName = database,
                                    ConnectionString = sessionProxy.GetConnectionString(database),
                                    LWExePath = info.ExePath,
                                    LWDataPath = info.DataPath,
                                    DbProvider = info.DatabaseType == PRILETOR.LWServiceDataContracts.LWDatabaseType.Oracle ? DbProvider.Oracle : DbProvider.MsSql,
                                    AuthenticationType = info.AuthenticationType,
                                    AuthenticationGroup = info.AuthenticationGroup
                                };
                            })
                        );
                    }
                }
                else
                {
                    throw new Exceptions.AuthenticationServiceException(new Utils.ErrorMessage { Error = "communication_error", Description = "Unable to connect to the authentication service." });
                }
            }
            catch
            {
                // Every failure in the try block, including the one thrown in the else branch,
                // becomes this one exception, so callers get the same error whichever step failed.
                throw new Exceptions.AuthenticationServiceException(new Utils.ErrorMessage { Error = "communication_error", Description = "Unable to connect to the authentication service." });
            }

            return databases;
        }
    }
}
