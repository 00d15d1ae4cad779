/*
 * Periodic monitored job that refreshes last-viewed data: each run resolves ILastViewedLogic from
 * Ninject, builds a connection from the database info given at construction, and blocks until the
 * asynchronous update finishes.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;
namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateLastViewedJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;
        public UpdateLastViewedJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }
        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<ILastViewedLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // Wait holds the job thread until the task ends, and a failure surfaces as an
            // AggregateException.
            logic.UpdateSampleOwnershipAsync(info, updateDate, lastUpdateDate).Wait();
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateLastViewedJob;
        /// <summary>
        /// Interval is read from application settings, in seconds.
        /// </summary>
        protected override int RunInterval => Properties.Settings.Default.UpdateLastViewedIntervalInSeconds;
    }
}
