/*
 * Builds database contexts for SQL Server or Oracle from a ConnectionInfo, picking the connection
 * type by its Provider. GetContext makes a fresh context on every call, while GetContextOnce keeps
 * one per connection string in a shared dictionary. Dispose releases only those cached contexts.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Priletor.Online.Common.DBConnection;
using Oracle.ManagedDataAccess.Client;
using OracleConnection = Oracle.ManagedDataAccess.Client.OracleConnection;

namespace Priletor.Online.DataAccess.Entities
{
    public class ContextFactory : IContextFactory, IDisposable
    {
        /// <summary>
        /// Filled only by GetContextOnce and keyed by the raw connection string, so the provider
        /// plays no part in lookup.
        /// </summary>
        private readonly IDictionary<string,IPriletorDB > contexts = new Dictionary<string, IPriletorDB >();

        public IPriletorDB GetContext(ConnectionInfo connectionInfo)
        {
            switch (connectionInfo.Provider)
            {
                case DbProvider.MsSql:
                    return CreateMsSqlContext(connectionInfo.ConnectionString);
                case DbProvider.Oracle:
                    return CreateOracleContext(connectionInfo.ConnectionString);

                default: throw new ArgumentOutOfRangeException();	
            }
        }

        public IPriletorDB GetContextOnce(ConnectionInfo connectionInfo)
        {
            if (!contexts.ContainsKey(connectionInfo.ConnectionString))
            {
                // The assignment stores and returns the new context in one step; a later call with
                // the same string gets this instance even if its Provider differs.
                return contexts[connectionInfo.ConnectionString] = GetContext(connectionInfo);
            }

            return contexts[connectionInfo.ConnectionString];
        }

        private OraclePriletorDB CreateOracleContext(string connectionString)
        {
            // TnsAdmin comes from the static ConnectionInfo.TnsAdminPath, so every Oracle context
            // made here shares that path.
            return new OraclePriletorDB(new OracleConnection(connectionString) { TnsAdmin = ConnectionInfo.TnsAdminPath }, true);
        }

        private MsSqlPriletorDB CreateMsSqlContext(string connectionString)
        {
            return new MsSqlPriletorDB(new SqlConnection(connectionString), true);
        }

        public void Dispose()
        {
            foreach (var kvp in contexts)
            {
                // Contexts returned by GetContext are not tracked, so their callers must dispose
                // them.
                kvp.Value.Dispose();
            }
        }
    }
}
