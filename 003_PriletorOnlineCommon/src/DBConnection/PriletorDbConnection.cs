/*
 * Wraps another ADO.NET connection so the rest of the program can use one connection type for
 * either provider. Almost every member passes straight through to the wrapped connection. The
 * wrapper changes two things: commands it creates get a longer timeout, and disposing it also
 * disposes the wrapped connection.
 */
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Priletor.Online.Common.DBConnection
{
    public class PriletorDbConnection : DbConnection
    {
        /// <summary>
        /// The wrapper owns this inner connection. Dispose releases it and then sets the field to
        /// null, so any later member call throws NullReferenceException.
        /// </summary>
        private DbConnection connection;

        public PriletorDbConnection(DbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// This is a plain type test on the inner object, so a connection of any other DbConnection
        /// type, including another PriletorDbConnection around an Oracle one, reports false.
        /// </summary>
        public bool IsOracle 
        { 
            get
            {
                return connection is OracleConnection;
            }
        }

        public override string ConnectionString
        {
            get
            {
                return connection.ConnectionString;
            }
            set
            {
                connection.ConnectionString = value;
            }
        }

        public override string Database
        {
            get
            {
                return connection.Database;
            }
        }

        public override string DataSource
        {
            get
            {
                return connection.DataSource;
            }
        }

        public override string ServerVersion
        {
            get
            {
                return connection.ServerVersion;
            }
        }

        public override ConnectionState State
        {
            get
            {
                return connection.State;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            connection.ChangeDatabase(databaseName);
        }

        public override void Close()
        {
            connection.Close();
        }

        public override void Open()
        {
            connection.Open();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return connection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            var command = connection.CreateCommand();
            // CommandTimeout is in seconds, so each command made through this wrapper may run for
            // up to 10 minutes. Commands created directly on the inner connection keep the
            // provider's default timeout.
            command.CommandTimeout = 600;
            return command;
        }
        protected override void Dispose(bool disposing)
        {
            // The inner connection is disposed only on an explicit Dispose, not from a finalizer.
            // On a second Dispose the field is already null, so the inner call is skipped.
            if (disposing && connection != null)
            {
                connection.Dispose();
            }
            connection = null;

            base.Dispose(disposing);
        }
    }
}
