/*
 * Builds Enterprise Library Database objects, either from a name looked up by the factory or from
 * a raw OLE DB connection string.
 */
using System;

namespace LWSIMCServer.LWDueDateEngine
{
    class LWConnection
    {
        public static Microsoft.Practices.EnterpriseLibrary.Data.Database GetConnection(String databaseName)
        {
            return Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(databaseName);
        }

        public static Microsoft.Practices.EnterpriseLibrary.Data.Database GetConnection(String connString, bool compatibility)
        {

            // The connection string must use OLE DB syntax, because the OleDb provider factory
            // opens the connections.
            return new Microsoft.Practices.EnterpriseLibrary.Data.GenericDatabase(connString, System.Data.OleDb.OleDbFactory.Instance);

        }
    }
}
