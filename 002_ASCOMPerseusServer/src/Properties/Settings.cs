/*
 * Typed access to the server's four user-scoped port names, each defaulting to "Port N". Default
 * is a single shared, synchronized instance. SwitchNamesForm writes these values by the key string
 * "Port" + N + "Name", so each property name must keep matching that pattern.
 */
namespace ASCOM.PerseusServer.Properties
{
    using System.Configuration;

    /// <summary>
    /// The server's user settings, kept per program in the user's folder.
    /// </summary>
    internal sealed class Settings : Jalrobex.UserSettings
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// These defaults match the controller's own Port1Name…Port4Name, but the two are separate
        /// stores.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Port 1")]
        public string Port1Name
        {
            get { return (string)this["Port1Name"]; }
            set { this["Port1Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Port 2")]
        public string Port2Name
        {
            get { return (string)this["Port2Name"]; }
            set { this["Port2Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Port 3")]
        public string Port3Name
        {
            get { return (string)this["Port3Name"]; }
            set { this["Port3Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Port 4")]
        public string Port4Name
        {
            get { return (string)this["Port4Name"]; }
            set { this["Port4Name"] = value; }
        }
    }
}
