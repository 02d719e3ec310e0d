using System.Configuration;

namespace Jalranor.SecretarySystem.Client.Properties
{
    /// <summary>
    /// The client's application settings. Each value is read from the applicationSettings
    /// section of App.config, and falls back to the default written here when the file does not
    /// set it.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Whether rodeos may be uploaded from this installation.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool AllowUpload
        {
            get { return (bool)this[nameof(AllowUpload)]; }
        }

        /// <summary>
        /// Minutes between the status bar's checks for new turnouts and trades; 0 or less means 30.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int RodeoTurnoutCheckIntervalMinutes
        {
            get { return (int)this[nameof(RodeoTurnoutCheckIntervalMinutes)]; }
        }

        /// <summary>
        /// The amount of the mount money fee added from the fees screen.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("50.00")]
        public decimal MountMoneyAmount
        {
            get { return (decimal)this[nameof(MountMoneyAmount)]; }
        }
    }
}
