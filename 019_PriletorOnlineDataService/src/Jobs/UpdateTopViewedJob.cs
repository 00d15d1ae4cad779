/*
 * Periodic monitored job that refreshes top-viewed data: each run resolves ITopViewedLogic from
 * Ninject, builds a connection for the stored database, and blocks on the asynchronous update.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;
namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateTopViewedJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;
        public UpdateTopViewedJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }
        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<ITopViewedLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // Wait blocks until the task finishes, and errors arrive wrapped in an
            // AggregateException.
            logic.UpdateSampleOwnershipAsync(info, updateDate, lastUpdateDate).Wait();
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateTopViewedJob;
        /// <summary>
        /// Interval is read from application settings, in seconds.
        /// </summary>
        protected override int RunInterval => Properties.Settings.Default.UpdateTopViewedJobIntervalInSeconds;
    }
}
