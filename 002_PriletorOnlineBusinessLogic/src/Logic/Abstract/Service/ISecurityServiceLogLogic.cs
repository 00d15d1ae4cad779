/*
 * Declares one synchronous call that saves expired logout events for a sequence of long hsecs
 * values on a given connection.
 */
using Priletor.Online.Common.DBConnection;
using System.Collections.Generic;

namespace Priletor.Online.BusinessLogic.Logic.Abstract.Service
{
    public interface ISecurityServiceLogLogic
    {
        void SaveExpiredLogoutEvents(ConnectionInfo connectionInfo, IEnumerable<long> hsecs);
    }
}
