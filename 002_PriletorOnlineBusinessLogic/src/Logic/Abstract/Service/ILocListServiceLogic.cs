/*
 * Declares a synchronous update taking a connection, an update date and an optional last update
 * date defaulting to null.
 */
using Priletor.Online.Common.DBConnection;
using System;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Service
{
    public interface ILocListServiceLogic
    {
        void Update(ConnectionInfo connectionInfo, DateTime updateDate, DateTime? lastUpdateDate = null);
    }
}
