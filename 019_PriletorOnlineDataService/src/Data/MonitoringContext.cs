/*
 * Entity Framework context over a SQL Server Compact file, MonitoringDB.sdf, in the folder of the
 * executing assembly, exposing aggregation jobs, monitoring data and job statuses.
 */
using Priletor.Online.Data.Service.Data.Entities;
using Priletor.Online.Data.Service.Data.Migrations;
using System;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;

namespace Priletor.Online.Data.Service.Data
{
    public class MonitoringContext : DbContext
    {
        /// <summary>
        /// CodeBase is a file URI, so Uri.LocalPath turns it into a disk path before the folder is
        /// taken; passing true makes the context own and dispose the connection.
        /// </summary>
        public MonitoringContext() : base(new SqlCeConnection(
            $"Data Source={new FileInfo(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath).Directory.FullName}\\MonitoringDB.sdf;Persist Security Info=False;"
        ), true)
        {
            // SetInitializer is static, so each construction re-registers the same initializer; EF
            // migrates the database to the latest Configuration migration on first use in the app
            // domain.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<MonitoringContext, Configuration>());
        }

        public DbSet<AggregationJob> AggregationJobs { set; get; }
        public DbSet<MonitoringData> MonitoringData { set; get; }
        public DbSet<JobStatus> JobStatuses { set; get; }
    }

}
