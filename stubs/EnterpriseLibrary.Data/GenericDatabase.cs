// Stand-in for the Enterprise Library Data Access Application Block: GenericDatabase, a Database
// over whatever ADO.NET provider factory the caller hands in (in this repository, OLE DB).
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class GenericDatabase : Database
    {
        public GenericDatabase(string connectionString, DbProviderFactory dbProviderFactory)
            : base(connectionString, dbProviderFactory)
        {
        }
    }
}
