/*
 * Registers one FluentScheduler schedule per database that runs three update jobs in a fixed
 * chain. The schedule name comes from the job identifier and the database, which lets it be found
 * again by name. The repeat interval, in seconds, is read from application settings.
 */
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.Properties;
using Priletor.Online.Data.Service.Utils;

namespace Priletor.Online.Data.Service.Jobs
{
    public static class DatamartDependentJobRegistrar
    {
        public static void Register(FluentScheduler.Registry registry, DatabaseInfo databaseInfo)
        {
            var jobId = JobIdentifier.DatamartDependentJob;
            var updateFrequency = Settings.Default.DatamartDependentJobIntervalInSeconds;
            var name = ScheduleHelper.GetScheduleName(jobId, databaseInfo);

            // The three jobs run in order within one schedule. Only the first job gets true in the
            // first flag and only the last gets true in the second. NonReentrant stops a new
            // trigger while a run is still going. ToRunNow starts the first run as soon as it is
            // registered, then it repeats every updateFrequency seconds.
            registry.Schedule(new UpdateUserFieldsJob(databaseInfo, jobId, updateFrequency, true, false))
                .AndThen(new UpdateDepartmentsJob(databaseInfo, jobId, updateFrequency, false, false))
                .AndThen(new UpdateSampleAnalysisDeptsJob(databaseInfo, jobId, updateFrequency, false, true))
                .WithName(name).NonReentrant().ToRunNow().AndEvery(updateFrequency).Seconds();
        }
    }
}
