// Stand-in for the Enterprise Library Data Access Application Block: Database, the base class
// the repository's code talks to. Every member does its work through plain ADO.NET, with the
// connections, commands, parameters and adapters made by the DbProviderFactory it was given.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory dbProviderFactory;

        /// <summary>
        /// A null factory is accepted here (on Mono, System.Data.OleDb.OleDbFactory.Instance is null)
        /// so that the connection string can still be read; anything that needs the factory then
        /// throws an InvalidOperationException saying so.
        /// </summary>
        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("The connection string must not be empty.", "connectionString");
            this.connectionString = connectionString;
            this.dbProviderFactory = dbProviderFactory;
        }

        /// <summary>The connection string this database was made with, credentials included.</summary>
        public string ConnectionString
        {
            get { return connectionString; }
        }

        /// <summary>The connection string with any user id and password entries left out.</summary>
        public string ConnectionStringWithoutCredentials
        {
            get
            {
                var builder = new DbConnectionStringBuilder();
                builder.ConnectionString = connectionString;
                foreach (string key in new[] { "user id", "uid", "user", "username", "password", "pwd" })
                    builder.Remove(key);
                return builder.ConnectionString;
            }
        }

        public DbProviderFactory DbProviderFactory
        {
            get
            {
                if (dbProviderFactory == null)
                    throw new InvalidOperationException("This Database was given no ADO.NET provider factory (null), so it cannot make connections or commands. "
                        + "On Mono, System.Data.OleDb.OleDbFactory.Instance is null because OLE DB is not available there.");
                return dbProviderFactory;
            }
        }

        /// <summary>A new, closed connection for this database; the caller owns it.</summary>
        public DbConnection CreateConnection()
        {
            DbConnection connection = DbProviderFactory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            if (string.IsNullOrEmpty(query))
                throw new ArgumentException("The query must not be empty.", "query");
            DbCommand command = DbProviderFactory.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = query;
            return command;
        }

        public DbDataAdapter GetDataAdapter()
        {
            return DbProviderFactory.CreateDataAdapter();
        }

        /// <summary>
        /// The placeholder to write in SQL text for the parameter that AddInParameter adds under
        /// <paramref name="name"/>: "@name" for SQL Server, ":name" for Oracle, and "?" for OLE DB
        /// and ODBC, whose placeholders are positional (parameters must then be added in the order
        /// their placeholders appear).
        /// </summary>
        public string BuildParameterName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (IsPositional)
                return "?";
            char token = ParameterToken;
            return name.Length > 0 && name[0] == token ? name : token + name;
        }

        private bool IsPositional
        {
            get { return dbProviderFactory is OleDbFactory || dbProviderFactory is OdbcFactory; }
        }

        private char ParameterToken
        {
            get { return dbProviderFactory is OracleClientFactory ? ':' : '@'; }
        }

        /// <summary>Adds an input parameter; a null value is sent as DBNull.</summary>
        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            DbParameter parameter = command.CreateParameter();
            // SQL Server wants the '@' in the parameter's own name as well; the Oracle client takes
            // the bare name, and OLE DB and ODBC ignore it (they bind by position).
            parameter.ParameterName = dbProviderFactory is SqlClientFactory ? BuildParameterName(name) : name.TrimStart(':');
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            var dataSet = new DataSet();
            dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
            using (DbConnection connection = CreateConnection())
            {
                command.Connection = connection;
                Fill(command, dataSet);
            }
            return dataSet;
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            using (DbCommand command = CreateCommand(commandType, commandText))
                return ExecuteDataSet(command);
        }

        /// <summary>Fills a data set on the transaction's connection, inside the transaction.</summary>
        public DataSet ExecuteDataSet(DbTransaction transaction, CommandType commandType, string commandText)
        {
            var dataSet = new DataSet();
            dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
            using (DbCommand command = CreateCommand(commandType, commandText))
            {
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                Fill(command, dataSet);
            }
            return dataSet;
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = CreateConnection())
            {
                command.Connection = connection;
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            using (DbCommand command = CreateCommand(commandType, commandText))
                return ExecuteScalar(command);
        }

        /// <summary>Runs <paramref name="query"/> as SQL text and returns the first column of the first row.</summary>
        public object ExecuteScalar(string query)
        {
            return ExecuteScalar(CommandType.Text, query);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (DbConnection connection = CreateConnection())
            {
                command.Connection = connection;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the command on the transaction's connection, inside the transaction.</summary>
        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
            return command.ExecuteNonQuery();
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            using (DbCommand command = CreateCommand(commandType, commandText))
                return ExecuteNonQuery(command);
        }

        public int ExecuteNonQuery(DbTransaction transaction, CommandType commandType, string commandText)
        {
            using (DbCommand command = CreateCommand(commandType, commandText))
                return ExecuteNonQuery(command, transaction);
        }

        /// <summary>
        /// Opens a connection of its own and returns a reader over it; disposing the reader closes
        /// that connection.
        /// </summary>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            // The command is not disposed here: the reader returned still reads through it.
            DbCommand command = CreateCommand(commandType, commandText);
            DbConnection connection = CreateConnection();
            try
            {
                command.Connection = connection;
                connection.Open();
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = DbProviderFactory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        private void Fill(DbCommand command, DataSet dataSet)
        {
            using (DbDataAdapter adapter = GetDataAdapter())
            {
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
            }
        }
    }
}
