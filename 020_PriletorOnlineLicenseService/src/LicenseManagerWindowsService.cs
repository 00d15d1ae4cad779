/*
 * Windows service process that configures file logging, then hosts LicenseManager as a WCF service
 * and starts the scheduled jobs from JobRegistrar. Stopping closes the host, waits for the jobs
 * and flushes the logs.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using FluentScheduler;
using Priletor.Online.License.Service.Implementation;
using Priletor.Online.License.Service.Properties;
using Priletor.Online.License.Service.Scheduler;
using Serilog;
using Serilog.Events;

namespace Priletor.Online.License.Service
{
    public class LicenseManagerWindowsService : ServiceBase
    {
        private static readonly string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Settings.Default.LogPath, "Log-.txt");
        private ServiceHost _serviceHost;

        public LicenseManagerWindowsService()
        {
            ServiceName = "LWEnterpriseLicense";
        }

        public static void Main()
        {
            // The logger itself passes every level, while the file sink filters by
            // ServiceSettings.LogLevel. Files roll daily, 31 are kept, and each is capped at
            // 1073741824 bytes (1 GiB).
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(logFile, ServiceSettings.LogLevel, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",//Write the logs to file 
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 31,
                fileSizeLimitBytes: 1073741824)
                .CreateLogger();

            Run(new LicenseManagerWindowsService());
        }

        protected override void OnStart(string[] args)
        {
            // Closes any host left from an earlier start so that only one host listens.
            if (_serviceHost != null)
            {
                _serviceHost.Close();
            }
            Log.Information("Service started");
            _serviceHost = new ServiceHost(typeof(LicenseManager));
            _serviceHost.Open();
            JobManager.Initialize(new JobRegistrar());
            JobManager.JobException += ex => Log.Error(ex.Exception.ToString());
        }

        protected override void OnStop()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Close();
                _serviceHost = null;
            }
            // Blocks until running jobs finish, so logging is still open while they write.
            // CloseAndFlush must come last.
            JobManager.StopAndBlock();
            Log.Information("Service stopped");
            Log.CloseAndFlush();
        }
    }
}
