/*
 * Saves a security log entry, which yields a long, and reads an entry by a long hSec. Both methods
 * take an optional ConnectionInfo that defaults to null.
 */
using System.Threading.Tasks;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Models;

namespace Priletor.Online.DirectQuery.DirectQueries.Abstract
{
    public interface ISecurityLogQueries
    {
        Task<long> SaveSecurityLog(SecurityLogModel model, ConnectionInfo connectionInfo = null);

        Task<SecurityLogModel> GetByHsec(long hSec, ConnectionInfo connectionInfo = null);
    }
}
