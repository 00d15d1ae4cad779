using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;

namespace LWSIMCServer.LWPricingEngine
{
    /// <summary>
    /// This is a wrapper class
    /// </summary>
    class LWConnection
    {
        /// <summary>
        /// Creates a connection to the specified database
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public static Database GetConnection(string databaseName)
        {
            // The name must match a connection entry in the application configuration, or the
            // factory throws.
            return DatabaseFactory.CreateDatabase(databaseName);
        }

        /// <summary>
        /// Creates a connection to the database given by the connection string
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="compatibility"></param>
        /// <returns></returns>
        public static Database GetConnection(string connString, bool compatibility)
        {
            //Since we dont have Ms access installed on app servers
            //we need to use connection factory to create an unknown db connection type
            //in this case MS Access
            DbProviderFactory factory = OleDbFactory.Instance;

            // The OLE DB provider factory lets Enterprise Library open a database it has no
            // built-in provider for; the compatibility flag is not read, so the only thing
            // choosing this overload is the argument count.
            return new GenericDatabase(connString, factory);
        }
    }
}
