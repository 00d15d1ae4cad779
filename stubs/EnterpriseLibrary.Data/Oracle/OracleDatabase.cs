// Stand-in for the Enterprise Library Data Access Application Block: OracleDatabase, a Database
// over the .NET Framework's own Oracle provider (System.Data.OracleClient).
using System.Data.OracleClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Oracle
{
    public class OracleDatabase : Database
    {
        /// <summary>Takes an Oracle client connection string (no "Provider=" entry).</summary>
        public OracleDatabase(string connectionString)
            : base(connectionString, OracleClientFactory.Instance)
        {
        }
    }
}
