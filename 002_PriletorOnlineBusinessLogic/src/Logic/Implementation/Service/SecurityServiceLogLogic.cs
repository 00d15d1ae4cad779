/*
 * Records logoff events for a batch of session ids. SaveExpiredLogoutEvents starts one
 * SaveLogoutEventAsync per id and blocks until all finish. Each task reads that session's security
 * log by id, rewrites it as a logoff stamped with UTC time and zero active sessions, and saves it
 * through the same query object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation.Service
{
    public class SecurityServiceLogLogic : ISecurityServiceLogLogic
    {
        private readonly ISecurityLogQueries _securityLogQueries;

        public SecurityServiceLogLogic(ISecurityLogQueries securityLogQueries)
        {
            _securityLogQueries = securityLogQueries;
        }

        public void SaveExpiredLogoutEvents(ConnectionInfo connectionInfo, IEnumerable<long> hsecs)
        {
            // The per-id tasks run concurrently. WaitAll waits for all of them to end and then
            // throws an AggregateException if any failed, so one missing log does not stop the
            // other saves. An empty id list returns at once.
            Task.WaitAll(hsecs.Select(x => SaveLogoutEventAsync(x, connectionInfo)).ToArray());
        }

        private async Task SaveLogoutEventAsync(long hSec, ConnectionInfo connectionInfo = null)
        {
            var securityLog = await _securityLogQueries.GetByHsec(hSec, connectionInfo);
            // No stored log for this id means there was no log-in event to close, so the task
            // fails with ArgumentException, which reaches the caller inside the aggregate
            // exception.
            if (securityLog == null)
            {
                throw new ArgumentException("There was no log in event");
            }

            securityLog.EventType = "LOGOFF";
            securityLog.EventDate = DateTime.UtcNow;
            securityLog.ActiveSessions = 0;
            securityLog.DetailFirst = "Ending Session";
            securityLog.DetailSecondary = string.Empty;

            await _securityLogQueries.SaveSecurityLog(securityLog, connectionInfo);
        }
    }
}
