namespace PerseusFirmwareTool.Properties
{
    using System.Configuration;

    /// <summary>
    /// The firmware tool's user settings, kept per program in the user's folder.
    /// </summary>
    internal sealed class Settings : Jalrobex.UserSettings
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string DefaultHexDir
        {
            get { return (string)this["DefaultHexDir"]; }
            set { this["DefaultHexDir"] = value; }
        }
    }
}
