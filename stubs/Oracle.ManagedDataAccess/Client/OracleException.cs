// Stand-in for the Oracle .NET client (Oracle.ManagedDataAccess): OracleException, the error the
// stand-in OracleConnection throws when asked to reach a server it does not have.
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        internal OracleException(string message)
            : base(message)
        {
        }
    }
}
