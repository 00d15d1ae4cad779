// Stand-in for the Oracle .NET client (Oracle.ManagedDataAccess): OracleConnection. It lets the
// repository's code compile and build connection objects, but there is no Oracle server here, so
// opening the connection (or anything else that needs one) throws an OracleException saying so.
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        private string connectionString;

        public OracleConnection(string connectionString)
        {
            this.connectionString = connectionString ?? string.Empty;
        }

        /// <summary>The folder where tnsnames.ora would be looked up; only kept here.</summary>
        public string TnsAdmin { get; set; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        /// <summary>The "Data Source" entry of the connection string, or empty.</summary>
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
            get { throw NoServer(); }
        }

        /// <summary>Always Closed: the stand-in never gets a connection open.</summary>
        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        public override void Open()
        {
            throw NoServer();
        }

        public override void Close()
        {
            // Never open, so there is nothing to close.
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw NoServer();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw NoServer();
        }

        protected override DbCommand CreateDbCommand()
        {
            throw NoServer();
        }

        private OracleException NoServer()
        {
            string source = DataSource;
            return new OracleException(
                "Oracle.ManagedDataAccess here is only a stand-in for the Oracle .NET client, not the real driver: "
                + "no Oracle server is available, so the connection"
                + (source.Length > 0 ? " to '" + source + "'" : string.Empty)
                + " cannot be opened or used.");
        }
    }
}
