/*
 * Maps each port field to a controller setting whose key is built from the port number. For
 * example, port 3's focuser offset is "Port3FocuserOffset". Only numbers 1 to 4 have defined
 * settings. Getters unbox the stored value, so the setting types in the controller's Settings must
 * stay string, int and double as used here. Each setter persists the whole settings store at once.
 */
using Settings = Jalrobex.PerseusController.Properties.Settings;

namespace Jalrobex.PerseusInterfaces
{
    /// <summary>
    /// One of the selector's four ports. Its name and offsets live in the controller's user
    /// settings (Port1Name, Port1RAOffset, …) and each change is saved at once.
    /// </summary>
    public class Port
    {
        public class TelescopeOffsets
        {
            /// <summary>
            /// An immutable pair of values; to change either offset, assign a new pair to
            /// TelescopeOffset.
            /// </summary>
            public TelescopeOffsets(double ra, double dec)
            {
                RAOffset = ra;
                DecOffset = dec;
            }

            public double RAOffset { get; private set; }

            public double DecOffset { get; private set; }
        }

        public Port(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }

        public string Name
        {
            get { return (string)Settings.Default["Port" + Number + "Name"]; }
            set { Save("Name", value); }
        }

        public int FocuserOffset
        {
            get { return (int)Settings.Default["Port" + Number + "FocuserOffset"]; }
            set { Save("FocuserOffset", value); }
        }

        public TelescopeOffsets TelescopeOffset
        {
            get
            {
                // Builds a new snapshot on every read.
                return new TelescopeOffsets((double)Settings.Default["Port" + Number + "RAOffset"],
                    (double)Settings.Default["Port" + Number + "DecOffset"]);
            }
            set
            {
                // RA is set without saving. The Save call for Dec then writes both values in one
                // step.
                Settings.Default["Port" + Number + "RAOffset"] = value.RAOffset;
                Save("DecOffset", value.DecOffset);
            }
        }

        /// <summary>
        /// Example: Number 2 with "Name" sets "Port2Name" and then saves the whole store.
        /// </summary>
        private void Save(string setting, object value)
        {
            Settings.Default["Port" + Number + setting] = value;
            Settings.Default.Save();
        }
    }
}
