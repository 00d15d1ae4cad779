/*
 * Turns a stored DatabaseInfo into a provider-specific connection string. On demand, it also asks
 * the database for two values: its local offset from UTC in minutes, and its checksum version.
 * Each value is read over a short-lived connection, kept in an instance field and written to a
 * process-wide store keyed by database name; only the time zone is also read back from its store
 * before querying. Failures are swallowed and fall back to 0 minutes or version 1, and these
 * fallbacks are not cached, so the next read queries again. Oracle connections use a TNS_ADMIN
 * path that is found by searching the registry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using Microsoft.Win32;
using Oracle.ManagedDataAccess.Client;

namespace Priletor.Online.Common.DBConnection
{
    public class ConnectionInfo
    {
        /// <summary>
        /// Cached offset in minutes; it stays null until the shared store or a query supplies a
        /// value.
        /// </summary>
        private int? timeZone;
        /// <summary>
        /// Cached checksum version; it stays null until a query returns a non-null value.
        /// </summary>
        private int? _checkSumVersion;

        public string RawConnectionString { get; set; }

        public string ConnectionString { get; set; }
        
        public DbProvider Provider { get; set; }
        
        public DatabaseInfo DatabaseInfo { get; set; }
        
        public bool IsOracle => Provider == DbProvider.Oracle;

        /// <summary>
        /// Both properties run their getter on every read, but after the first successful lookup
        /// each read returns the cached field.
        /// </summary>
        public int TimeZoneInMinutes => GetTimeZoneInMinutes();

        public int ChecksumVersion => GetChecksumVersion();

        /// <summary>
        /// Returns the cached version if there is one; otherwise it reads CHECKSUMVERSION from
        /// SYSMGR. Dapper's QuerySingle throws unless exactly one row comes back. That exception, a
        /// failed open and a null value all lead to returning 1 without caching it.
        /// CheckSumVersionStore is written here but never read, so each new ConnectionInfo queries
        /// once.
        /// </summary>
        private int GetChecksumVersion()
        {
            if (_checkSumVersion != null)
            {
                return _checkSumVersion.Value;
            }
            try
            {
                // When Provider is Oracle, the connection gets the registry-derived TnsAdmin path;
                // every other provider goes through SqlClient.
                using (var conn = IsOracle ? new PriletorDbConnection(new OracleConnection(ConnectionString) { TnsAdmin = TnsAdminPath }) : new PriletorDbConnection(new SqlConnection(ConnectionString)))
                {
                    conn.Open();
                    var checksumString = "SELECT SYSMGRLVAL FROM SYSMGR WHERE SYSMGROPT='CHECKSUMVERSION' ";
                    var checksum = conn.QuerySingle<int?>(checksumString);
                    if (checksum != null)
                    {
                        _checkSumVersion = checksum;
                        CheckSumVersionStore.Instance.Databases[DatabaseInfo.DatabaseName] = checksum.Value;
                        return _checkSumVersion.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            return 1;
        }

        /// <summary>
        /// Resolves in this order: the instance cache; then 0, with no query, when there is no
        /// database name; then the shared TimeZoneInfoStore; then a database query. A store hit or
        /// a successful query is cached in the instance field.
        /// </summary>
        private int GetTimeZoneInMinutes()
        {
            if (timeZone != null)
            {
                return timeZone.Value;
            }
            if (DatabaseInfo == null || string.IsNullOrEmpty(DatabaseInfo.DatabaseName))
            {
                return 0;
            }
            if (TimeZoneInfoStore.Instance.Databases.ContainsKey(DatabaseInfo.DatabaseName))
            {
                timeZone = TimeZoneInfoStore.Instance.Databases[DatabaseInfo.DatabaseName];
                return timeZone.Value;
            }
            try
            {
                using (var conn = IsOracle ? new PriletorDbConnection(new OracleConnection(ConnectionString) { TnsAdmin = TnsAdminPath }) : new PriletorDbConnection(new SqlConnection(ConnectionString)))
                {
                    conn.Open();
                    // Both queries give local time minus UTC in minutes, using the database's own
                    // GETLOCALDATE function. On Oracle, subtracting two DATE values gives days,
                    // which 24*60 turns into minutes: a database two hours ahead gives 2/24 × 1440
                    // = 120. SQL Server gets the same 120 from DATEDIFF in MINUTE units.
                    var tzString = IsOracle ? "SELECT (CAST(GETLOCALDATE() AS DATE) - CAST(SYS_EXTRACT_UTC(SYSTIMESTAMP) AS DATE))*24*60 AS x FROM DUAL" : "SELECT DATEDIFF(MINUTE, GETUTCDATE(), dbo.GETLOCALDATE())";
                    var tz = conn.QuerySingle<int?>(tzString);
                    if (tz != null)
                    {
                        // Writing the store lets other instances for the same database skip this
                        // query.
                        TimeZoneInfoStore.Instance.Databases[DatabaseInfo.DatabaseName] = tz.Value;
                        timeZone = tz.Value;
                        return tz.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions and a null result both fall back to 0, meaning UTC, without caching, so
            // the next read tries again.
            return 0;
        }

        /// <summary>
        /// Leaves all properties unset, so the time zone reads as 0 until DatabaseInfo is assigned.
        /// </summary>
        public ConnectionInfo()
        {
        }

        /// <summary>
        /// Keeps the original string in RawConnectionString and builds ConnectionString for the
        /// provider. Only Oracle is tested for; every other DbProvider value is treated as MsSql. A
        /// null databaseInfo throws NullReferenceException.
        /// </summary>
        public ConnectionInfo(DatabaseInfo databaseInfo)
        {
            
            DatabaseInfo = databaseInfo;
            RawConnectionString = databaseInfo.ConnectionString;
            if (databaseInfo.DbProvider == DbProvider.Oracle)
            {
                ConnectionString = GetOracleConnectionString(databaseInfo.ConnectionString);
                Provider = DbProvider.Oracle;
            }
            else
            {
                ConnectionString = GetMsSqlConnectionString(databaseInfo.ConnectionString);
                Provider = DbProvider.MsSql;
            }
        }

        /// <summary>
        /// Splits on ';' and keeps parts 1 to 3 with a trailing ';', dropping part 0 and anything
        /// after part 3. For example, "x;Data Source=db;User Id=u;Password=p" gives "Data
        /// Source=db;User Id=u;Password=p;". Fewer than four parts throws IndexOutOfRangeException.
        /// </summary>
        private static string GetOracleConnectionString(string input)
        {
            string[] parts = input.Split(';');
            return $"{parts[1]};{parts[2]};{parts[3]};";
        }

        /// <summary>
        /// Splits on ';' and reads parts 1 to 4 as server, database, user and password, keeping
        /// only the text after each part's first '='. A part with no '=' is kept whole, because
        /// IndexOf returns -1 and Substring(0) follows. For example, "x;server=s;db=d;uid=u;pwd=p"
        /// yields data source=s, initial catalog=d, user id=u and password=p, plus the fixed
        /// options. Fewer than five parts throws IndexOutOfRangeException.
        /// </summary>
        private static string GetMsSqlConnectionString(string input)
        {
            string[] parts = input.Split(';');
            return $"data source={parts[1].Substring(parts[1].IndexOf('=') + 1)};initial catalog={parts[2].Substring(parts[2].IndexOf('=') + 1)};persist security info=True;user id={parts[3].Substring(parts[3].IndexOf('=') + 1)};password={parts[4].Substring(parts[4].IndexOf('=') + 1)};MultipleActiveResultSets=True;App=EntityFramework";
        }

        /// <summary>
        /// Process-wide cache shared by all instances; an empty result from a completed search is
        /// cached just like a real path.
        /// </summary>
        private static bool _tnsAdminChecked;
        private static string _tnsAdminPath;
        /// <summary>
        /// If the search throws, this returns an empty string without setting _tnsAdminChecked, so
        /// the registry is searched again on the next read.
        /// </summary>
        public static string TnsAdminPath
        {
            get
            {
                if (_tnsAdminChecked)
                {
                    return _tnsAdminPath;
                }
                try
                {
                    _tnsAdminPath = GetTnsAdminPath();
                    _tnsAdminChecked = true;
                    return _tnsAdminPath;
                }
                catch (Exception)
                {
                }
                return string.Empty;
            }

        }

        /// <summary>
        /// Searches breadth-first under HKEY_LOCAL_MACHINE\SOFTWARE\Oracle. Each key's values are
        /// checked before its subkeys are queued, so the shallowest TNS_ADMIN wins. A missing
        /// Oracle key comes back as null and is skipped, which leads to an empty string. Registry
        /// exceptions propagate to TnsAdminPath.
        /// </summary>
        private static string GetTnsAdminPath()
        {
            var oracleKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Oracle");
            const string parameterToFind = "TNS_ADMIN";
            var toSearch = new LinkedList<RegistryKey>();
            toSearch.AddLast(oracleKey);
            while (toSearch.Count > 0)
            {
                oracleKey = toSearch.First.Value;
                toSearch.RemoveFirst();
                if (oracleKey != null)
                {
                    foreach (var valueName in oracleKey.GetValueNames())
                    {
                        // Only plain string values count; a TNS_ADMIN stored as an expandable
                        // string has a different kind and is skipped.
                        if (oracleKey.GetValueKind(valueName) == RegistryValueKind.String)
                        {
                            if (valueName == parameterToFind)
                            {
                                return (string)oracleKey.GetValue(valueName);
                            }
                        }
                    }
                    foreach (var subKey in oracleKey.GetSubKeyNames())
                    {
                        toSearch.AddLast(oracleKey.OpenSubKey(subKey));
                    }
                }
            }
            return string.Empty;
        }
    }
}
