/*
 * Base class for jobs whose runs are tracked per database in the monitoring store, keyed by job
 * identifier and database name. Execute reads the database server time, marks the row started and
 * writes an event log entry. It then calls the subclass's ExecuteJob with times shifted to the
 * database's time zone and marks the row succeeded or failed. A successful run stores its start
 * time as LastUpdate, which the next run passes on as lastUpdateDate, so each run covers the span
 * since the last success.
 */
using FluentScheduler;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Utils;
using System;
using System.Linq;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Data.Service.Data;
using Priletor.Online.Data.Service.Data.Entities;

namespace Priletor.Online.Data.Service.Jobs
{
    public abstract class MonitoredJob : IJob
    {
        private readonly DatabaseInfo databaseInfo;
        /// <summary>
        /// Resolved once at construction and used only to read the server clock.
        /// </summary>
        private readonly IServiceLogic serviceLogic;

        protected abstract JobIdentifier JobIdentifier { get; }
        protected abstract int RunInterval { get; }

        protected abstract void ExecuteJob(DateTime updateDate, DateTime? lastUpdateDate = null);

        protected MonitoredJob(DatabaseInfo databaseInfo)
        {
            this.databaseInfo = databaseInfo;
            serviceLogic = NinjectKernel.Get<IServiceLogic>();
        }

        /// <summary>
        /// When false, the first run waits one full RunInterval instead of starting at
        /// registration.
        /// </summary>
        protected virtual bool StartImmediate => true;

        /// <summary>
        /// Upserts the row for (jobId, database): creates it when absent and resets end, duration
        /// and next start. LastUpdate is left as is, so GetLastUpdateDate can still read it
        /// afterwards.
        /// </summary>
        protected virtual void RegisterStartJob(int jobId, int interval, DateTime startDate)
        {
            using (var monitoring = new MonitoringContext())
            {
                var monitor = monitoring.MonitoringData.Find(jobId, databaseInfo.DatabaseName);
                if (monitor == null)
                {
                    monitor = new MonitoringData()
                    {
                        AggregationJobId = jobId,
                        DatabaseName = databaseInfo.DatabaseName
                    };
                    monitoring.MonitoringData.Add(monitor);
                }

                monitor.RunInterval = interval;
                monitor.StartJob = startDate;
                monitor.JobStatusId = (int)JobStatus.Started;
                monitor.EndJob = null;
                monitor.Duration = null;
                monitor.NextStart = null;

                monitoring.SaveChanges();
            }
        }

        /// <summary>
        /// Requires the row created by RegisterStartJob; without it, Find returns null and the
        /// update throws. Only success moves LastUpdate forward, so after a failure the next run
        /// reuses the older value. NextStart is the later of the end time and start plus interval:
        /// a 10:00:00 start with interval 300 and end 10:02:00 gives 10:05:00, while an end of
        /// 10:07:00 gives 10:07:00.
        /// </summary>
        protected virtual void RegisterEndJob(int jobId, int interval, DateTime successUpdateDate, DateTime endDate, Exception exception = null)
        {
            using (var monitoring = new MonitoringContext())
            {
                var monitor = monitoring.MonitoringData.Find(jobId, databaseInfo.DatabaseName);
                monitor.EndJob = endDate;

                if (exception == null)
                {
                    monitor.JobStatusId = (int)JobStatus.Succeeded;
                    monitor.ErrorMessage = null;
                    monitor.LastUpdate = successUpdateDate;
                }
                else
                {
                    monitor.JobStatusId = (int)JobStatus.Failed;
                    monitor.ErrorMessage = ErrorParser.GetErrorMessage(exception);
                }

                monitor.Duration = (int) (monitor.EndJob.Value - monitor.StartJob).TotalSeconds;
                monitor.NextStart = new DateTime(Math.Max(monitor.EndJob.Value.Ticks, monitor.StartJob.AddSeconds(interval).Ticks));

                monitoring.SaveChanges();
            }
        }

        /// <summary>
        /// Schedules this instance under a name built from the job identifier and database.
        /// NonReentrant keeps a run from starting while the previous one is still going.
        /// </summary>
        public virtual void RegisterOneself(Registry registry)
        {
            var scheduleJobName = ScheduleHelper.GetScheduleName(JobIdentifier, databaseInfo);
            var schedule = registry.Schedule(this).WithName(scheduleJobName);
            schedule.NonReentrant();
            if (StartImmediate)
            {
                schedule.ToRunNow().AndEvery(RunInterval).Seconds();
            }
            else
            {
                schedule.ToRunEvery(RunInterval).Seconds();
            }
        }

        private DateTime? GetLastUpdateDate()
        {
            using (var monitoring = new MonitoringContext())
            {
                return monitoring.MonitoringData
                    .Find((int)JobIdentifier, databaseInfo.DatabaseName)?
                    .LastUpdate;
            }
        }

        /// <summary>
        /// With safe set, an unreachable server yields the local UTC clock instead of an exception.
        /// </summary>
        private DateTime GetDatabaseServerTime(bool safe = true)
        {
            try
            {
                return serviceLogic.GetDatabaseServerTime(new ConnectionInfo(databaseInfo));
            }
            catch (Exception)
            {
                if (safe)
                {
                    return DateTime.UtcNow;
                }

                throw;
            }
        }

        public void Execute()
        {
            var eventLogLogic = NinjectKernel.Get<IEventLogLogic>();
            var connectionInfo = new ConnectionInfo(databaseInfo);
            Serilog.Log.Debug($"{GetType().Name} started on {databaseInfo.DatabaseName} database.");

            Exception exception = null;

            try
            {
                // Unsafe here: without a server time nothing is recorded, and the failure surfaces
                // through the outer catch.
                var startDate = GetDatabaseServerTime(false);
                RegisterStartJob((int) JobIdentifier, RunInterval, startDate);
                var lastUpdateDate = GetLastUpdateDate();

                if (lastUpdateDate == null)
                {
                    eventLogLogic.Add(connectionInfo, $"First run: {GetType().Name} started on {databaseInfo.DatabaseName} database.", EventType.DataService_FirstRun, EventLevel.Warning, new Models.JobExecutionInfo {
                        EnvironmentInfo = new Models.EnvironmentInfo(databaseInfo),
                        StartDate = startDate,
                        LastUpdateDate = lastUpdateDate });
                }
                else
                {
                    // The stored value is marked as UTC before it is logged and shifted.
                    lastUpdateDate = DateTime.SpecifyKind(lastUpdateDate.Value, DateTimeKind.Utc);
                    eventLogLogic.Add(connectionInfo, $"Job run: {GetType().Name} started on {databaseInfo.DatabaseName} database.", EventType.DataService_JobRun, EventLevel.Information, new Models.JobExecutionInfo
                    {
                        EnvironmentInfo = new Models.EnvironmentInfo(databaseInfo),
                        StartDate = startDate,
                        LastUpdateDate = lastUpdateDate
                    });
                }

                try
                {
                    // Both times move by TimeZoneInMinutes and lose their kind. For example, a
                    // 12:00 UTC start with 120 minutes reaches the job as 14:00.
                    ExecuteJob(DateTime.SpecifyKind(startDate.AddMinutes(connectionInfo.TimeZoneInMinutes), DateTimeKind.Unspecified), lastUpdateDate.HasValue ?
                        DateTime.SpecifyKind(lastUpdateDate.Value.AddMinutes(connectionInfo.TimeZoneInMinutes), DateTimeKind.Unspecified) :
                        lastUpdateDate);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Safe here, so a connection lost after the work still records the end, using the
                // local UTC clock.
                var endDate = GetDatabaseServerTime();
                RegisterEndJob((int) JobIdentifier, RunInterval, startDate, endDate, exception);
            }
            catch (Exception ex)
            {
                // A failure of the job itself takes precedence over a later failure to record it.
                exception = exception ?? ex;
            }

            if (exception == null)
            {
                Serilog.Log.Debug($"{GetType().Name} finished on {databaseInfo.DatabaseName} database.");
            }
            else
            {
                Serilog.Log.Error($"{GetType().Name} finished on {databaseInfo.DatabaseName} database with error.");
                Serilog.Log.Debug(exception.ToString());
                // Rethrowing passes the failure on to the scheduler after it has been logged.
                throw exception;
            }
        }
    }
}
