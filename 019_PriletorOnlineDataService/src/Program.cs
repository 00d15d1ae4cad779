/*
 * Sets up Serilog file logging and then runs the DraveLor service until it stops.
 */
using Serilog;
using System;
using System.ServiceProcess;
using System.IO;

namespace Priletor.Online.Data.Service
{
    static class Program
    {
        /// <summary>
        /// The common application-data folder is combined with LogPath; the daily roll inserts the
        /// date before the extension.
        /// </summary>
        private static readonly string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Properties.Settings.Default.LogPath, "Log-.txt");

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Rolls daily or at 1 GiB (1,073,741,824 bytes) and keeps 31 files.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(
                    path: logFile,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1_073_741_824,
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31
                )
                .CreateLogger();

            var servicesToRun = new ServiceBase[]
            {
                new DraveLor()
            };
            // This call blocks until the service stops, so the flush below runs at process exit.
            ServiceBase.Run(servicesToRun);

            Log.CloseAndFlush();
        }
    }
}
