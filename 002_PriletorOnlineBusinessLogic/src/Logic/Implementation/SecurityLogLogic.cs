/*
 * Saves security log entries and records a logout by rewriting the log entry found for the
 * session's Hsec.
 */
using System;
using System.Threading.Tasks;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Utils;
using Priletor.Online.DirectQuery.DirectQueries.Abstract;
using Priletor.Online.Models;

namespace Priletor.Online.BusinessLogic.Logic.Implementation
{
    public class SecurityLogLogic : ISecurityLogLogic
    {
        private readonly ISecurityLogQueries _securityLogQueries;
        private readonly IApplicationContext _applicationContext;

        public SecurityLogLogic(ISecurityLogQueries securityLogQueries, IApplicationContext applicationContext)
        {
            _securityLogQueries = securityLogQueries;
            _applicationContext = applicationContext;
        }

        public async Task<long> SaveSecurityLog(SecurityLogModel model)
        {
            return await _securityLogQueries.SaveSecurityLog(model);
        }

        /// <summary>
        /// connectionInfo goes to both the lookup and the save, and null is allowed.
        /// </summary>
        public async Task SaveLogoutEvent(long hSec, ConnectionInfo? connectionInfo = null)
        {
            await SaveLogoutEventAsync(hSec, connectionInfo);
        }

        /// <summary>
        /// Logs out the current session, using the Hsec from the application context and no
        /// explicit connection.
        /// </summary>
        public async Task SaveLogoutEvent()
        {
            await SaveLogoutEvent(_applicationContext.Hsec);
        }

        private async Task SaveLogoutEventAsync(long hSec, ConnectionInfo? connectionInfo = null)
        {
            var item = await _securityLogQueries.GetByHsec(hSec, connectionInfo);

            // A missing entry for the Hsec raises ArgumentException, so logout fails when no login
            // event was recorded.
            if (item == null)
            {
                throw new ArgumentException("There was no log in event");
            }

            // The found entry is turned into a LOGOFF event with the current UTC time and zero
            // active sessions, then saved through the same SaveSecurityLog query used for new
            // entries.
            item.EventType = "LOGOFF";
            item.EventDate = DateTime.UtcNow;
            item.ActiveSessions = 0;
            item.DetailFirst = "Ending Session";
            item.DetailSecondary = string.Empty;
            await _securityLogQueries.SaveSecurityLog(item, connectionInfo);
        }
    }
}
