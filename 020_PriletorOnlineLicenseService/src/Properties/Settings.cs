namespace Priletor.Online.License.Service.Properties
{
    /// <summary>
    /// The service's settings, read from the applicationSettings section
    /// "Priletor.Online.License.Service.Properties.Settings" of App.config.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Log folder under CommonApplicationData.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Priletor LLC\\LWEnterpriseLicense\\Logs\\")]
        public string LogPath
        {
            get { return ((string)(this["LogPath"])); }
        }

        /// <summary>
        /// Minimum Serilog level, as the number of a LogEventLevel (2 = Information).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int LogLevel
        {
            get { return ((int)(this["LogLevel"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int RemoveOldSessionsIntervalInSeconds
        {
            get { return ((int)(this["RemoveOldSessionsIntervalInSeconds"])); }
        }

        /// <summary>
        /// A session not updated for this many seconds is removed as old.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1200")]
        public int RemoveOldSessionsTimeoutInSeconds
        {
            get { return ((int)(this["RemoveOldSessionsTimeoutInSeconds"])); }
        }
    }
}
