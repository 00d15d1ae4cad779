/*
 * Every configured interval, asks the license manager for the expired sessions of one database,
 * passes them to SaveExpiredLogoutEvents for that database, then has the license manager remove
 * them. It is a plain IJob, so it writes no monitoring rows.
 */
using System;
using System.Linq;
using FluentScheduler;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.LicenseManagerServiceReference;

namespace Priletor.Online.Data.Service.Jobs
{
    public class ExpiredSessionsJob : IJob
    {
        private readonly DatabaseInfo _databaseInfo;

        public ExpiredSessionsJob(DatabaseInfo databaseInfo)
        {
            _databaseInfo = databaseInfo;
        }

        public void Execute()
        {
            Serilog.Log.Debug("ExpiredSessionsJob started.");

            using (var client = new LicenseManagerClient())
            {
                client.Open();
                var hsecs = client.GetExpiredSessionsHsecs(_databaseInfo.DatabaseName);

                var securityServiceLogLogic = NinjectKernel.Get<ISecurityServiceLogLogic>();
                var connectionInfo = new ConnectionInfo(_databaseInfo);
                try
                {
                    // A failure to save the events is only logged at Verbose level, and the
                    // sessions are removed from the license manager anyway.
                    securityServiceLogLogic.SaveExpiredLogoutEvents(connectionInfo, hsecs);
                }
                catch(Exception ex)
                {
                    Serilog.Log.Verbose(ex.Message);
                }
                client.RemoveExpiredSessionsByHsecs(hsecs.ToArray());
            }

            Serilog.Log.Debug("ExpiredSessionsJob finished.");
        }
    }
}
