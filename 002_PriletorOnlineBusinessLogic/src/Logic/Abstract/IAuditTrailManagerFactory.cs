/*
 * Contract that asynchronously creates an audit manager for an entity type, with optional reason.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailManagerFactory
    {
        Task<IAuditTrailManager> Create(string entityType, AuditTrailReasonModel reasonModel = null, bool isNewEntity = false);
    }
}
