using System;
using System.Windows.Forms;
using ASCOM.DriverAccess;
using SharedResources = ASCOM.PerseusServer.SharedResources;

namespace SetupGUI
{
    static class Program
    {
        /// <summary>
        /// PerseusSettings.exe [connection string]: connects the Perseus switch, the telescope and
        /// the focuser chosen in the ASCOM Profile, then runs the calibration wizard. A connection
        /// string given here is handed to the switch first; without one the stored one is used.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var perseus = new Switch("ASCOM.PerseusServer.Switch");
            var telescope = new Telescope(SharedResources.ProgIdTelescope);
            var focuser = new Focuser(SharedResources.ProgIdFocuser);
            try
            {
                if (args.Length > 0)
                {
                    perseus.Action("SetConnectionString", args[0]);
                }
                // The wizard reads all three at once, so they are connected before it opens.
                perseus.Connected = true;
                telescope.Connected = true;
                focuser.Connected = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to connect: " + ex.Message, "Perseus Settings");
                return;
            }

            Application.Run(new CalibrationWizard(perseus, telescope, focuser));

            perseus.Connected = false;
            telescope.Connected = false;
            focuser.Connected = false;
        }
    }
}
