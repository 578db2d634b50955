namespace WelvaTro.Properties
{
    /// <summary>
    /// User settings kept between runs. Is_First_Run is true until the welcome dialog has been
    /// shown once.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("True")]
        public bool Is_First_Run
        {
            get { return (bool)this["Is_First_Run"]; }
            set { this["Is_First_Run"] = value; }
        }
    }
}
