// Stand-in for the Enterprise Library Data Access Application Block: DatabaseFactory, which makes
// a Database from a connection string of the application's configuration file
// (<connectionStrings>), using the ADO.NET provider named by that entry's providerName.
using System.Configuration;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// The Database for the connection string called <paramref name="name"/>; a null or empty
        /// name means the default one, the entry named by the appSetting "defaultDatabase".
        /// An entry without providerName is taken as SQL Server (System.Data.SqlClient).
        /// </summary>
        public static Database CreateDatabase(string name)
        {
            if (string.IsNullOrEmpty(name))
                name = DefaultDatabaseName();
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null)
                throw new ConfigurationErrorsException("No connection string named '" + name + "' was found in the application's configuration file.");
            string providerName = string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName;
            DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);
            return new GenericDatabase(settings.ConnectionString, factory);
        }

        private static string DefaultDatabaseName()
        {
            string name = ConfigurationManager.AppSettings["defaultDatabase"];
            if (string.IsNullOrEmpty(name))
                throw new ConfigurationErrorsException("No database name was given and no default database is configured (appSetting defaultDatabase).");
            return name;
        }
    }
}
