/*
 * Turns a stored connection string into an Oracle or SQL Server connection, reshaping the string
 * for the chosen provider. Each read of Connection builds a new, unopened connection object and
 * overwrites the field.
 */
using System.Data;
using CalroTec.Utils;
using Oracle.ManagedDataAccess.Client;

namespace CalroTec.Models
{
    internal class ConnectionInfo
    {
        private IDbConnection _connection;

        public ConnectionInfo(string connectionString, bool isOracle)
        {
            ConnectionString = connectionString;
            IsOracle = isOracle;
        }

        public string ConnectionString { get; private set; }
        public bool IsOracle { get; private set; }
        public IDbConnection Connection
        {
            get
            {
                if (IsOracle)
                    _connection = new OracleConnection(GetOracleConnectionString(ConnectionString)) { TnsAdmin = DatabaseUtils.TnsAdminPath };

                else
                    _connection = new System.Data.SqlClient.SqlConnection(GetMsSqlConnectionString(ConnectionString));

                return _connection;
            }
        }

        private string GetOracleConnectionString(string input)
        {
            // Drops the first semicolon-separated item and keeps the next three verbatim:
            // "x;a;b;c;d" gives "a;b;c;". Fewer than four items throws IndexOutOfRangeException.
            var items = input.Split(';');
            return $"{items[1]};{items[2]};{items[3]};";
        }

        private string GetMsSqlConnectionString(string input)
        {
            // Items 1 to 4 each supply the text after their first '=' as server, database, user
            // and password. Item 0 is ignored, and fewer than five items throws.
            var items = input.Split(';');

            var result = $"data source={items[1].Substring(items[1].IndexOf('=') + 1)};" +
                         $"initial catalog={items[2].Substring(items[2].IndexOf('=') + 1)};" +
                         $"persist security info=True;user id={items[3].Substring(items[3].IndexOf('=') + 1)};" +
                         $"password={items[4].Substring(items[4].IndexOf('=') + 1)};" +
                         $"MultipleActiveResultSets=True;App=EntityFramework";
            return result;
        }
    }
}
