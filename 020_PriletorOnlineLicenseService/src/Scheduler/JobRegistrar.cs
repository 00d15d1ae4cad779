/*
 * Schedules two non-reentrant jobs, each run at startup and then repeated: license refresh every
 * 300 seconds, and stale-session cleanup at a configured interval.
 */
using FluentScheduler;
using Priletor.Online.License.Service.Scheduler.Jobs;

namespace Priletor.Online.License.Service.Scheduler
{
    public class JobRegistrar : Registry
    {
        public JobRegistrar()
        {
            Schedule(() => new UpdateLicensesJob())
                .NonReentrant()
                .ToRunNow()
                .AndEvery(300).Seconds();

            Schedule(() => new RemoveOldSessionsJob())
                .NonReentrant()
                .ToRunNow()
                .AndEvery(Properties.Settings.Default.RemoveOldSessionsIntervalInSeconds).Seconds();
        }
    }
}
