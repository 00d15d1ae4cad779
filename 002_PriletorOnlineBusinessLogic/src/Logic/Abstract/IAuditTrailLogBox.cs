/*
 * Contract for a container of audit logs, each created from an object configuration.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailLogBox
    {
        /// <summary>
        /// Returns the IAuditTrailLog to which entries for that object are added.
        /// </summary>
        IAuditTrailLog Add(AuditTrailFullObjectConfigurationModel configModel, bool isNewEntity = false);

        void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes);
    }
}
