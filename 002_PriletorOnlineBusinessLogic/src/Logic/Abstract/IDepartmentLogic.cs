/*
 * Declares a synchronous department update against a given connection, with an optional
 * last-update date.
 */
using System;
using Priletor.Online.Common.DBConnection;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface IDepartmentLogic
    {
        void Update(ConnectionInfo connectionInfo, DateTime updatedDate, DateTime? lastUpdateDate = null);
    }
}
