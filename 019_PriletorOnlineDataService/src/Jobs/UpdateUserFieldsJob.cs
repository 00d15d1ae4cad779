/*
 * Runs the user-field update as one step of a SequentialJob, resolving IPageSettingServiceLogic
 * from Ninject each run and blocking until its asynchronous UpdateUserFields completes for the
 * stored database.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract.Service;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;

namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateUserFieldsJob : SequentialJob
    {
        private readonly DatabaseInfo databaseInfo;

        /// <summary>
        /// Only databaseInfo is kept; the remaining arguments configure the SequentialJob base.
        /// </summary>
        public UpdateUserFieldsJob(DatabaseInfo databaseInfo, JobIdentifier parentJobId, int runInterval,
            bool isFirstJob = false, bool isLastJob = false)
            : base(databaseInfo, parentJobId, runInterval, isFirstJob, isLastJob)
        {
            this.databaseInfo = databaseInfo;
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateUserFieldsJob;
        /// <summary>
        /// Fixed at 0 regardless of the runInterval argument.
        /// </summary>
        protected override int RunInterval => 0;

        /// <summary>
        /// updateDate and lastUpdateDate are accepted but not used, since UpdateUserFields takes
        /// only the connection.
        /// </summary>
        protected override void ExecutePart(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<IPageSettingServiceLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // Wait blocks the step until the task ends, and failures come as an
            // AggregateException.
            logic.UpdateUserFields(info).Wait();
        }
    }
}
