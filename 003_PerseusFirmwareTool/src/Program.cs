using System;
using System.Windows.Forms;

namespace PerseusFirmwareTool
{
    static class Program
    {
        /// <summary>
        /// Opens the Firmware Upgrade Assistant, on the COM port given on the command line if there is one.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(args.Length > 0 ? new Firmware_Upgrade_Assistant(args[0]) : new Firmware_Upgrade_Assistant());
        }
    }
}
