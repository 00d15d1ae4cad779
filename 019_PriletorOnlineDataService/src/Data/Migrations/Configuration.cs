namespace Priletor.Online.Data.Service.Data.Migrations
{
    using Priletor.Online.Common.Utils;
    using Priletor.Online.Data.Service.Data.Entities;
    using Priletor.Online.Data.Service.Utils;
    using System;
    using System.Data.Entity.Migrations;
    using System.Linq;

    /// <summary>
    /// Migrations of the monitoring store. Seed fills the jobs and statuses that the monitoring
    /// rows refer to; on an empty store the rows get the ids 1, 2, ... in the order of
    /// <see cref="JobIdentifier"/> and <see cref="StatusJob"/>, the values the code uses.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<MonitoringContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(MonitoringContext context)
        {
            // The steps of the dependent chain (DatamartDependentJobRegistrar) belong to its job.
            var chainSteps = new[] { JobIdentifier.UpdateUserFieldsJob, JobIdentifier.UpdateDepartmentsJob, JobIdentifier.UpdateSampleAnalysisDeptsJob };

            context.JobStatuses.AddOrUpdate(js => js.Name, Enum.GetValues(typeof(StatusJob)).Cast<StatusJob>()
                .Select(sj => new JobStatus { Id = (int)sj, Name = sj.GetTitle() }).ToArray());

            context.AggregationJobs.AddOrUpdate(aj => aj.InternalName, Enum.GetValues(typeof(JobIdentifier)).Cast<JobIdentifier>()
                .Select(ji => new AggregationJob
                {
                    Id = (int)ji,
                    InternalName = ji.GetTitle(),
                    UserFriendlyName = ji.GetTitle(),
                    ParentJobId = chainSteps.Contains(ji) ? (int)JobIdentifier.DatamartDependentJob : (int?)null
                }).ToArray());
        }
    }
}
