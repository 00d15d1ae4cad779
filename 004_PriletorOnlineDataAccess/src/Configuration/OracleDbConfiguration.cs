/*
 * Registers an Oracle command interceptor in Entity Framework's code-based configuration, so
 * database commands issued under this configuration pass through it.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using Priletor.Online.DataAccess.Interceptors;
namespace Priletor.Online.DataAccess.Configuration
{
    public class OracleDbConfiguration : DbConfiguration
    {
        public OracleDbConfiguration()
        {
            AddInterceptor(new OracleCommandInterceptor());
        }
    }
}
