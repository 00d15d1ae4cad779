/*
 * Builds the FluentScheduler registry that CheckDatabaseListJob hands to JobManager.Initialize.
 * For each database allowed by the AllowedDatabases setting, it logs a registration event and
 * schedules the monitored update jobs, the datamart jobs, the cleanup and the expired-session job.
 * It then adds one attachment-cleanup job for the whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priletor.Online.BusinessLogic.Logic.Abstract;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Common.Enums;
using Priletor.Online.Data.Service.DI;
using Priletor.Online.Data.Service.Models;
using Priletor.Online.Data.Service.Properties;
using Serilog;

namespace Priletor.Online.Data.Service.Jobs
{
    public class JobRegistrar : FluentScheduler.Registry
    {
        public JobRegistrar(IEnumerable<DatabaseInfo> databaseInfoList)
        {
            // An empty list registers nothing at all, not even the attachment cleanup.
            if (!databaseInfoList.Any())
            {
                return;
            }

            var allowedDatabases = new List<string>();

            if (!string.IsNullOrWhiteSpace(Settings.Default.AllowedDatabases))
            {
                allowedDatabases = Settings.Default.AllowedDatabases
                    .Split(new[] { ',', ';' })
                    .Select(x => x.Trim())
                    .ToList();
            }

            foreach (var databaseInfo in databaseInfoList)
            {
                // An empty setting allows every database. Otherwise the name must match an entry
                // exactly, case included.
                if (allowedDatabases.Any() && !allowedDatabases.Any(x => x == databaseInfo.DatabaseName))
                {
                    continue;
                }

                // Registration goes ahead even when this logging fails because the database is
                // unreachable.
                LogRegistration(databaseInfo);

                new UpdateLocationCodesJob(databaseInfo).RegisterOneself(this);
                new UpdateUserGroupsJob(databaseInfo).RegisterOneself(this);
                new UpdateTopViewedJob(databaseInfo).RegisterOneself(this);
                new UpdateLastViewedJob(databaseInfo).RegisterOneself(this);
                new UpdateAnalysisCodesJob(databaseInfo).RegisterOneself(this);
                DatamartDependentJobRegistrar.Register(this, databaseInfo);
                new CleanJob(databaseInfo).RegisterOneself(this);
                // A factory is scheduled, so each run gets a fresh ExpiredSessionsJob. It starts
                // at once and then repeats every ExpiredSessionsJobIntervalInSeconds.
                Schedule(() => new ExpiredSessionsJob(databaseInfo))
                    .NonReentrant()
                    .ToRunNow().AndEvery(Settings.Default.ExpiredSessionsJobIntervalInSeconds).Seconds();
            }

            // Uses the first database of the unfiltered list, whether or not the setting allows
            // it.
            new DeleteOldAttachmentFilesJob(databaseInfoList?.FirstOrDefault()).RegisterOneself(this);
        }

        private void LogRegistration(DatabaseInfo databaseInfo)
        {
            Log.Information($"Found {databaseInfo.DatabaseName} database.");

            try
            {
                var connectionInfo = new ConnectionInfo(databaseInfo);
                var eventLogLogic = NinjectKernel.Get<IEventLogLogic>();
                eventLogLogic.Add(connectionInfo, $"Jobs registration", EventType.DataService_JobsRegistration, EventLevel.Warning, new EnvironmentInfo(databaseInfo));
            }
            catch (Exception ex)
            {
                Log.Error($"Database {databaseInfo.DatabaseName} is not accessible.");
                Log.Debug(ex.ToString());
            }
        }
    }
}
