/*
 * Monitored job that asks the analysis service logic to update analysis codes for one database, at
 * the interval set by UpdateAnalysisCodesJobIntervalInSeconds.
 */
using System;
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Properties;
using Priletor.Online.Data.Service.Utils;

namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateAnalysisCodesJob : MonitoredJob
    {
        private readonly DatabaseInfo databaseInfo;

        public UpdateAnalysisCodesJob(DatabaseInfo databaseInfo) : base(databaseInfo)
        {
            this.databaseInfo = databaseInfo;
        }

        protected override void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var analysisServiceLogic = NinjectKernel.Get<IAnalysisServiceLogic>();
            var connectionInfo = new ConnectionInfo(databaseInfo);
            // updateDate is this run's start and lastUpdateDate is the start of the last
            // successful run, both in the database's time zone. lastUpdateDate is null on the
            // first run.
            analysisServiceLogic.UpdateAnalysisCodes(connectionInfo, updateDate, lastUpdateDate);
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateAnalysisCodesJob;
        protected override int RunInterval => Settings.Default.UpdateAnalysisCodesJobIntervalInSeconds;
    }
}
