namespace ZWaveZnifferUI.Properties
{
    using System.Configuration;

    /// <summary>
    /// User settings kept between runs in the user's configuration file.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings DefaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return DefaultInstance; }
        }

        /// <summary>
        /// XML of the serialised ZWaveZniffer.UIStatusObject.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UIStatusObject
        {
            get { return (string)this["UIStatusObject"]; }
            set { this["UIStatusObject"] = value; }
        }
    }
}
