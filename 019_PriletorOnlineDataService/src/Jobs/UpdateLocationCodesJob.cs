/*
 * Periodic monitored job that updates location codes by resolving ILocListServiceLogic from
 * Ninject and calling its synchronous Update with a connection for the stored database and the
 * update dates.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;

namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateLocationCodesJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;

        public UpdateLocationCodesJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }

        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            // The logic is resolved on every run rather than kept in a field.
            var logic = NinjectKernel.Get<ILocListServiceLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // Runs synchronously, so the job returns only after the update completes.
            logic.Update(info, updateDate, lastUpdateDate);
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateLocationCodesJob;
        /// <summary>
        /// Interval is read from application settings, in seconds.
        /// </summary>
        protected override int RunInterval => Properties.Settings.Default.UpdateLocationCodesJobIntervalInSeconds;
    }
}
