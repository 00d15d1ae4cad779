/*
 * Supplies the file log level, read from application settings and falling back to Information if
 * reading throws.
 */
using Serilog;
using Serilog.Events;
using System;
using Priletor.Online.License.Service.Properties;

namespace Priletor.Online.License.Service
{
    public static class ServiceSettings
    {
        public static LogEventLevel LogLevel
        {
            get
            {
                LogEventLevel result = LogEventLevel.Information;
                try
                {
                    // The setting is cast directly to the Serilog level, so its number follows
                    // LogEventLevel order, from Verbose 0 to Fatal 5.
                    result = (LogEventLevel)Settings.Default.LogLevel;
                }
                catch (Exception ex)
                {
                    Log.Warning($"Failed to read log level settings");
                    Log.Verbose(ex.ToString());
                }
                return result;
            }
        }
    }
}
