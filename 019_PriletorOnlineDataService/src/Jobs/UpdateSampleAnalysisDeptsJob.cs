/*
 * Runs the sample-analysis department update as one step of a SequentialJob, resolving
 * ISampleServiceLogic from Ninject on each run and handing it a connection for the stored database
 * together with the update dates.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;

namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateSampleAnalysisDeptsJob : SequentialJob
    {
        private readonly DatabaseInfo databaseInfo;

        /// <summary>
        /// Only databaseInfo is kept here; parent id, interval and first/last flags are passed
        /// straight to SequentialJob.
        /// </summary>
        public UpdateSampleAnalysisDeptsJob(DatabaseInfo databaseInfo, JobIdentifier parentJobId, int runInterval,
            bool isFirstJob = false, bool isLastJob = false)
            : base(databaseInfo, parentJobId, runInterval, isFirstJob, isLastJob)
        {
            this.databaseInfo = databaseInfo;
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateSampleAnalysisDeptsJob;
        /// <summary>
        /// Fixed at 0 regardless of the runInterval argument.
        /// </summary>
        protected override int RunInterval => 0;

        protected override void ExecutePart(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<ISampleServiceLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // Synchronous call; lastUpdateDate may be null and is passed through as is.
            logic.UpdateSampleAnalysisDepts(info, updateDate, lastUpdateDate);
        }
    }
}
