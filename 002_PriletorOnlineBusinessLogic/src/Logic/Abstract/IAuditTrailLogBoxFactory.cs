/*
 * Contract for getting log boxes, with an optional reason, and saving them through a QBulk.
 */
using Priletor.Online.DirectQueryLib.Utils;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IAuditTrailLogBoxFactory
    {
        IAuditTrailLogBox Get(AuditTrailReasonModel reasonModel = null);

        void Save(QBulk qBulk, bool isOracle, int timeZoneInMinutes);
    }
}
