/*
 * Audit log that can save itself asynchronously without a QBulk argument.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailManager : IAuditTrailLog
    {
        Task Save();
    }
}
