/*
 * Rebuilds the whole FluentScheduler job set when the configured database list contains a name
 * that has no rows in the monitoring store yet. The list comes from DatabaseInfoStorage and is
 * narrowed by the AllowedDatabases setting. Monitoring rows for databases no longer listed are
 * deleted. JobRegistrar then registers every job again, and this check schedules itself again
 * because RemoveAllJobs also drops it.
 */
using FluentScheduler;
using Priletor.Online.Common.DBConnection;
using Priletor.Online.Data.Service.Data;
using Priletor.Online.Data.Service.Data.Entities;
using Priletor.Online.Data.Service.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Priletor.Online.Data.Service.Jobs
{
    public class CheckDatabaseListJob : IJob
    {
        public void Execute()
        {
            List<DatabaseInfo> databaseList;
            try
            {
                databaseList = DatabaseInfoStorage.Instance.GetDatabaseList();
                List<string> databases = new List<string>();
                // An empty or blank setting keeps every database. Otherwise names are split on
                // commas or semicolons and trimmed, so "A, B;C" allows A, B and C, matched exactly
                // and case-sensitively.
                if (!string.IsNullOrWhiteSpace(Settings.Default.AllowedDatabases))
                {
                    databases = Settings.Default.AllowedDatabases
                        .Split(new[] { ',', ';' })
                        .Select(x => x.Trim())
                        .ToList();

                    databaseList = databaseList
                        .Where(x => databases.Contains(x.DatabaseName))
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                // A failure to read or filter the list leaves the current schedules untouched
                // until the next run.
                Serilog.Log.Error(ex.ToString());
                return;
            }

            using (var monitoring = new MonitoringContext())
            {
                // Monitoring rows are written by MonitoredJob when a job starts, so a database
                // counts as registered only after one of its monitored jobs has run at least once.
                var lastRegisteredDatabaseNames = monitoring.MonitoringData
                    .Select(md => md.DatabaseName)
                    .Distinct()
                    .ToList();

                // Only a listed name that is missing from monitoring triggers the rebuild. A
                // database that merely drops out of the list is cleaned up the next time a new one
                // appears.
                if (databaseList.Select(x => x.DatabaseName).Except(lastRegisteredDatabaseNames).Any())
                {
                    FluentScheduler.JobManager.RemoveAllJobs();

                    var registrationsToRemove = new List<MonitoringData>();
                    foreach (var dbName in lastRegisteredDatabaseNames)
                    {
                        if (!databaseList.Any(x => x.DatabaseName == dbName))
                        {
                            var registrations = monitoring.MonitoringData
                                .Where(md => md.DatabaseName == dbName)
                                .ToList();
                            registrationsToRemove = registrationsToRemove.Union(registrations).ToList();
                        }
                    }

                    if (registrationsToRemove.Count > 0)
                    {
                        monitoring.MonitoringData.RemoveRange(registrationsToRemove);
                        monitoring.SaveChanges();
                    }

                    FluentScheduler.JobManager.Initialize(new JobRegistrar(databaseList));
                    FluentScheduler.JobManager.AddJob(new CheckDatabaseListJob(),
                        s => s.NonReentrant().ToRunEvery(Settings.Default.CheckDatabaseListJobIntervalInSeconds).Seconds());
                }
            }
        }
    }
}
