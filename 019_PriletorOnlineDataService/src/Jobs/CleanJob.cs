/*
 * Deletes old event log entries for one database once a day, keeping each severity for its own
 * number of days counted back from the current UTC time.
 */
using System;
using System.Collections.Generic;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using Priletor.Online.BusinessLogic.Logic.Abstract;

namespace Priletor.Online.Data.Service.Jobs
{
    public class CleanJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;

        public CleanJob(DatabaseInfo databaseInfo) : base(databaseInfo)

        {
            this.databaseInfo = databaseInfo;
        }

        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var eventLogLogic = NinjectKernel.Get<IEventLogLogic>();

            var connectionInfo = new ConnectionInfo(databaseInfo);

            // Retention grows with severity: Information entries older than 7 days go first, while
            // Catastrophic entries are kept for 180 days. How each cutoff is applied is up to
            // IEventLogLogic.Clean.
            eventLogLogic.Clean(connectionInfo, new Dictionary<EventLevel, DateTime>(){
                { EventLevel.Information, DateTime.UtcNow.AddDays(-7) },
                { EventLevel.Warning, DateTime.UtcNow.AddDays(-14) },
                { EventLevel.Critical, DateTime.UtcNow.AddDays(-30) },
                { EventLevel.HighSeverity, DateTime.UtcNow.AddDays(-60) },
                { EventLevel.Catastrophic, DateTime.UtcNow.AddDays(-180) },
            });
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.CleanJob;
        /// <summary>
        /// 86400 seconds is one day.
        /// </summary>
        protected override int RunInterval => 86400;
    }
}
