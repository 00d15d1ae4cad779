/*
 * Contract for collecting audit-trail entries and then saving them through a QBulk.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailLog
    {
        /// <summary>
        /// checkOldEmpty and checkForChanges default to true, and skipIfSilent defaults to false.
        /// </summary>
        void Add(AuditTrailValuesModel model, bool checkOldEmpty = true, bool skipIfSilent = false, bool checkForChanges = true);

        void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes);
    }
}
