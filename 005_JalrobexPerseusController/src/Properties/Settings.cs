/*
 * The controller's user-scoped values: a flag, the connection string, the offsets last applied,
 * and for each of ports 1 to 4 a name, an RA offset, a Dec offset and a focuser offset. Port looks
 * these up by key strings such as "Port2DecOffset", so the property names here are part of that
 * lookup. Each default is text converted to the property's type: "0" becomes 0.0 for doubles and 0
 * for ints, and "True" becomes true.
 */
namespace Jalrobex.PerseusController.Properties
{
    using System.Configuration;

    /// <summary>
    /// The controller's user settings, kept per program in the user's folder.
    /// </summary>
    internal sealed class Settings : UserSettings
    {
        /// <summary>
        /// One shared, synchronized instance. Port and every other caller read and write through
        /// it.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// A new user store starts with this set to true; nothing here clears it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        /// <summary>
        /// Empty until set. CommunicationsChannelFactory.FromConnectionString throws
        /// ArgumentNullException for an empty string, so no channel can be made from this default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ConnectionString
        {
            get { return (string)this["ConnectionString"]; }
            set { this["ConnectionString"] = value; }
        }

        /// <summary>
        /// RA and Dec offsets are doubles, while focuser offsets are ints.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double LastRAOffset
        {
            get { return (double)this["LastRAOffset"]; }
            set { this["LastRAOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double LastDecOffset
        {
            get { return (double)this["LastDecOffset"]; }
            set { this["LastDecOffset"] = value; }
        }

        /// <summary>
        /// The focuser offset is a whole number, and Port's FocuserOffset getter unboxes it as an
        /// int. Changing this type would make that cast throw InvalidCastException.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int LastFocuserOffset
        {
            get { return (int)this["LastFocuserOffset"]; }
            set { this["LastFocuserOffset"] = value; }
        }

        /// <summary>
        /// These port names are separate from the server's Port1Name…Port4Name settings.
        /// SwitchNamesForm writes both stores so they stay the same.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Port 1")]
        public string Port1Name
        {
            get { return (string)this["Port1Name"]; }
            set { this["Port1Name"] = value; }
        }

        /// <summary>
        /// Port.TelescopeOffset reads this together with Port1DecOffset and writes both in a single
        /// save.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port1RAOffset
        {
            get { return (double)this["Port1RAOffset"]; }
            set { this["Port1RAOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port1DecOffset
        {
            get { return (double)this["Port1DecOffset"]; }
            set { this["Port1DecOffset"] = value; }
        }

        /// <summary>
        /// Read by Port 1's FocuserOffset getter, which unboxes it as an int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int Port1FocuserOffset
        {
            get { return (int)this["Port1FocuserOffset"]; }
            set { this["Port1FocuserOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Port 2")]
        public string Port2Name
        {
            get { return (string)this["Port2Name"]; }
            set { this["Port2Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port2RAOffset
        {
            get { return (double)this["Port2RAOffset"]; }
            set { this["Port2RAOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port2DecOffset
        {
            get { return (double)this["Port2DecOffset"]; }
            set { this["Port2DecOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Port2FocuserOffset
        {
            get { return (int)this["Port2FocuserOffset"]; }
            set { this["Port2FocuserOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("Port 3")]
        public string Port3Name
        {
            get { return (string)this["Port3Name"]; }
            set { this["Port3Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port3RAOffset
        {
            get { return (double)this["Port3RAOffset"]; }
            set { this["Port3RAOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port3DecOffset
        {
            get { return (double)this["Port3DecOffset"]; }
            set { this["Port3DecOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Port3FocuserOffset
        {
            get { return (int)this["Port3FocuserOffset"]; }
            set { this["Port3FocuserOffset"] = value; }
        }

        /// <summary>
        /// Port 4 is the last set of keys; a Port with a higher number has no settings to look up.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Port 4")]
        public string Port4Name
        {
            get { return (string)this["Port4Name"]; }
            set { this["Port4Name"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port4RAOffset
        {
            get { return (double)this["Port4RAOffset"]; }
            set { this["Port4RAOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Port4DecOffset
        {
            get { return (double)this["Port4DecOffset"]; }
            set { this["Port4DecOffset"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Port4FocuserOffset
        {
            get { return (int)this["Port4FocuserOffset"]; }
            set { this["Port4FocuserOffset"] = value; }
        }
    }
}
