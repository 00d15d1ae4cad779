/*
 * Periodic monitored job that rebuilds user-group aggregates by resolving IUserGroupAggregateLogic
 * from Ninject and calling Update with a connection for the stored database.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;
namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateUserGroupsJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;
        public UpdateUserGroupsJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }
        /// <summary>
        /// Both dates are ignored here; the update receives only the connection, so every run does
        /// the same work.
        /// </summary>
        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<IUserGroupAggregateLogic>();
            var info = new ConnectionInfo(databaseInfo);

            logic.Update(info);
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateUserGroupsJob;
        /// <summary>
        /// Interval is read from application settings, in seconds.
        /// </summary>
        protected override int RunInterval => Properties.Settings.Default.UpdateUserGroupsJobIntervalInSeconds;
    }
}
