// Stand-in for SQL Server Compact (System.Data.SqlServerCe): SqlCeConnection. SQL Server Compact is
// a Windows-only embedded engine that no package registry here serves, so this stand-in only lets
// its callers build the connection: opening it, or anything else that needs the engine, throws a
// NotSupportedException saying so.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString;

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString ?? string.Empty;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        /// <summary>The "Data Source" entry of the connection string (the .sdf file), or empty.</summary>
        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                object value;
                return builder.TryGetValue("data source", out value) ? (string)value : string.Empty;
            }
        }

        public override string ServerVersion
        {
            get { throw NoEngine(); }
        }

        /// <summary>Always Closed: the stand-in never gets a connection open.</summary>
        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        public override void Open()
        {
            throw NoEngine();
        }

        public override void Close()
        {
            // Never open, so there is nothing to close.
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw NoEngine();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw NoEngine();
        }

        protected override DbCommand CreateDbCommand()
        {
            throw NoEngine();
        }

        /// <summary>Entity Framework asks for this first, before it opens the connection.</summary>
        protected override DbProviderFactory DbProviderFactory
        {
            get { throw NoEngine(); }
        }

        private NotSupportedException NoEngine()
        {
            string source = DataSource;
            return new NotSupportedException(
                "System.Data.SqlServerCe here is only a stand-in for SQL Server Compact, not the real engine: "
                + "SQL Server Compact is not available on this machine, so the database"
                + (source.Length > 0 ? " '" + source + "'" : string.Empty)
                + " cannot be opened or used.");
        }
    }
}
