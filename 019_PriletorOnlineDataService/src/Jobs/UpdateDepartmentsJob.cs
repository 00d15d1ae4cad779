/*
 * Runs the department update as one step of a SequentialJob: each run resolves IDepartmentLogic
 * from the Ninject kernel and passes it a connection built from the stored database info plus the
 * update dates.
 */
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;

namespace Priletor.Online.Data.Service.Jobs
{
    public class UpdateDepartmentsJob : SequentialJob
    {
        private readonly DatabaseInfo databaseInfo;

        /// <summary>
        /// parentJobId, runInterval and the first/last flags go only to the SequentialJob base;
        /// this class keeps just databaseInfo.
        /// </summary>
        public UpdateDepartmentsJob(DatabaseInfo databaseInfo, JobIdentifier parentJobId, int runInterval,
            bool isFirstJob = false, bool isLastJob = false)
            : base(databaseInfo, parentJobId, runInterval, isFirstJob, isLastJob)
        {
            this.databaseInfo = databaseInfo;
        }

        protected override JobIdentifier JobIdentifier => JobIdentifier.UpdateDepartmentsJob;

        /// <summary>
        /// Fixed at 0 whatever runInterval the constructor received.
        /// </summary>
        protected override int RunInterval => 0;

        protected override void ExecutePart(DateTime updateDate, DateTime? lastUpdateDate = null)
        {
            var logic = NinjectKernel.Get<IDepartmentLogic>();
            var info = new ConnectionInfo(databaseInfo);

            // lastUpdateDate defaults to null and is forwarded unchanged.
            logic.Update(info, updateDate, lastUpdateDate);
        }
    }
}
