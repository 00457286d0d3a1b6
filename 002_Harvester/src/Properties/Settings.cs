using System.Configuration;

namespace Harvester.Properties
{
    /// <summary>
    /// The program's user settings, kept by .NET in the user's profile.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The application settings as JSON (AppViewModel), the same text as the workspace's
        /// Harvester.cfg.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ApplicationSettings
        {
            get { return (string)this["ApplicationSettings"]; }
            set { this["ApplicationSettings"] = value; }
        }
    }
}
