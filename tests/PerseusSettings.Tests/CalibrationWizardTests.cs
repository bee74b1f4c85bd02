/*
 * Runs the calibration wizard on its own STA thread with a message loop and drives its buttons
 * through Invoke. It checks that Next moves the devices by the offsets of port 2 and that Save
 * stores the new pointing and focus as differences from port 1.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.DriverAccess;
using ASCOM.PerseusServer;
using PerseusServer.Tests;
using SetupGUI;
using Xunit;

namespace PerseusSettings.Tests
{
    /// <summary>
    /// The calibration wizard as Program.Main joins it: the Perseus Switch on the G3 stand-in and the connected
    /// telescope and focuser that SharedResources names.
    /// </summary>
    public class CalibrationWizardTests : SwitchClientBase
    {
        [Fact]
        public void NextMovesByThePortsOffsetsAndSaveStoresTheDifferencesFromPort1()
        {
            var perseus = Connect(G3);
            OnlyPortOffsets(Controller.Port2, 300, 0.5, -1.25);
            perseus.SetSwitchValue(0, 1);
            WaitFor(() => perseus.GetSwitchValue(0) == 1);
            var telescope = new Telescope(SharedResources.ProgIdTelescope) { Connected = true };
            var focuser = new Focuser(SharedResources.ProgIdFocuser) { Connected = true };
            double ra = telescope.RightAscension, dec = telescope.Declination;
            int position = focuser.Position;
            try
            {
                CalibrationWizard wizard = null;
                // Application.Run needs an STA thread, and the wizard is created on that thread,
                // so every later access to it goes through Invoke.
                var ui = new Thread(() => Application.Run(wizard = new CalibrationWizard(perseus, telescope, focuser)));
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Control.Invoke needs a created handle, so the test waits for it before any
                // click.
                WaitFor(() => wizard != null && wizard.IsHandleCreated && wizard.Visible);

                Click(wizard, "NextPort", "NextPort"); // a quick second click is ignored while the selector moves
                // The selector stopping at 2 and not 3 shows that the second click was ignored.
                // The focuser moves +300 and Dec moves -1.25 from where they were on port 1.
                WaitFor(() => perseus.GetSwitchValue(0) == 2 && focuser.Position == position + 300 && telescope.Declination == dec - 1.25);
                Assert.Equal(ra + 0.5, telescope.RightAscension, 9);

                // The user re-centres and refocuses on port 2, and the wizard's panel shows it.
                telescope.SlewToCoordinates(ra + 0.75, dec - 1.0);
                focuser.Move(position + 350);
                // The visible Port panel reports position+350 less the position on port 1, which
                // is 350.
                WaitFor(() => (bool)wizard.Invoke(new Func<bool>(() => wizard.Controls.OfType<Port>().Single(p => p.Visible).GetFocuserOffset() == 350)));
                Click(wizard, "SaveTelescope");
                Click(wizard, "SaveFocuserOffset");
                wizard.Invoke(new Action(wizard.Close));
                Assert.True(ui.Join(5000));

                // RA (ra+0.75)-ra gives 0.75 and Dec (dec-1.0)-dec gives -1.0, replacing the
                // starting offsets of 0.5 and -1.25.
                Assert.Equal(0.75, double.Parse(perseus.Action("GetPortRAOffset", "")), 9);
                Assert.Equal(-1.0, double.Parse(perseus.Action("GetPortDecOffset", "")), 9);
                Assert.Equal("350", perseus.Action("GetPortFocuserOffset", ""));
            }
            finally
            {
                telescope.Connected = focuser.Connected = false;
            }
        }

        /// <summary>
        /// Finds each named button anywhere in the control tree and clicks them all inside one
        /// Invoke, so repeated names run back to back on the UI thread.
        /// </summary>
        static void Click(Form form, params string[] buttons) =>
            form.Invoke(new Action(() => { foreach (var button in buttons) ((Button)form.Controls.Find(button, true)[0]).PerformClick(); }));
    }
}
