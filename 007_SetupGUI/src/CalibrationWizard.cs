/*
 * Runs a calibration form for a four-port Perseus switch, driven through ASCOM Switch, Telescope
 * and Focuser objects. The constructor records the telescope and focuser positions as zero points.
 * It then builds one Port panel per switch position, all stacked at the same spot and hidden.
 * While all three devices report connected, each timer tick reads switch 0 as the current port,
 * shows only that port's panel and feeds it the zero points and live readings. Next and Last start
 * a background worker that moves the switch, and the Save buttons send the port's offsets back to
 * the switch as named actions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;
using ASCOM.DriverAccess;

namespace SetupGUI
{
    public partial class CalibrationWizard : Form
    {
        Switch myPerseus;
        Telescope myTelescope;
        Focuser myFocuser;
        /// <summary>
        /// Index i holds the panel for port i+1, so every lookup subtracts one from the switch
        /// value.
        /// </summary>
        Port[] Ports = new Port[4];
        Port myPorts;
        /// <summary>
        /// Zero points are the telescope and focuser readings taken on port 1; the other ports'
        /// offsets are measured against them.
        /// </summary>
        double TelescopeRAZeroPoint, TelescopeDecZeroPoint;
        int FocuserZeroPoint;
        /// <summary>
        /// Held while the Next and Last handlers read the current port and start a move.
        /// </summary>
        private object LockPerseusObject = new object();
        public CalibrationWizard()
        {
        }

        public CalibrationWizard(Switch PerseusSwitch, Telescope PerseusTelescope, Focuser PerseusFocuser)
        {
            InitializeComponent();
            myPerseus = PerseusSwitch;
            myTelescope = PerseusTelescope;
            myFocuser = PerseusFocuser;
            MainTimer.Start();
            // The zero points start from wherever the devices are when the form opens, and change
            // only through a Save made on port 1.
            TelescopeRAZeroPoint = myTelescope.RightAscension;
            TelescopeDecZeroPoint = myTelescope.Declination;
            FocuserZeroPoint = myFocuser.Position;

            // The four panels share one location and size, so only visibility decides which one is
            // seen; the timer tick sets it.
            for(int i =0; i < 4; i++)
            {
                Ports[i] = new Port();
                Ports[i].BackColor = System.Drawing.SystemColors.ActiveCaptionText;
                Ports[i].Location = new System.Drawing.Point(9, 42);
                Ports[i].Size = new System.Drawing.Size(583, 222);
                Ports[i].TabIndex = 22;
                Ports[i].Visible = false;
                
                this.Controls.Add(Ports[i]);                

            }
            // Hides the panel made by InitializeComponent so it does not sit among the four port
            // panels.
            myPorts.Visible = false;
        }

        private void MainTimer_Tick(object sender, EventArgs e)
        {
            // The whole update is skipped while any device is missing or not connected, so no
            // reading is taken from it.
            if(Connected())
            {
                int CurrentPerseusPort= Convert.ToInt32(myPerseus.GetSwitchValue(0));
                for(int i = 0; i < 4; i++)
                {
                    // Hides every panel but the current one, so after a switch move the previous
                    // port's panel disappears.
                    if(i+1 != CurrentPerseusPort) Ports[i].Visible = false;
                }
                // Zero points are pushed on every tick, so a new port 1 zero point reaches
                // whichever panel is shown next.
                Ports[CurrentPerseusPort - 1].UpdateTelescopeZeroPoint(TelescopeRAZeroPoint, TelescopeDecZeroPoint);
                Ports[CurrentPerseusPort - 1].UpdateTelescope(myTelescope.RightAscension, myTelescope.Declination);
                Ports[CurrentPerseusPort - 1].UpdateFocuserZeroPoint(FocuserZeroPoint);
                Ports[CurrentPerseusPort - 1].UpdateFocuser(myFocuser.Position);
                Ports[CurrentPerseusPort-1].Visible = true;
                UpdatePerseusPort();
            }
        }

        private void HelpButtonForm_Click(object sender, EventArgs e)
        {
            // Running the message box on a task lets the click handler return while the box stays
            // open.
            Task task = new Task(() => { MessageBox.Show("This is the Jalrobex Perseus Calibration Wizard. Full documentation coming soon. A few key points follow:\nAll measurements are made relative to Port 1.\nTo update the Zero Points Save while on Port 1.\nYou can move the scope and focuser from the main form.\nOnce the scope is centered and focused set the zero points for Port 1.\nThen switch ports (next and last) and re-center and refocus, saving each port when finished.\nIf you have any questions contact Jalrobex Support."); });
            task.Start();
        }

        private void SaveTelescope_Click(object sender, EventArgs e)
        {
            // On port 1 the current position becomes the new zero point and the stored offsets are
            // zero, since the other ports are measured relative to port 1.
            if (Convert.ToInt32(myPerseus.GetSwitchValue(0)) == 1)
            {
                TelescopeRAZeroPoint = myTelescope.RightAscension;
                TelescopeDecZeroPoint = myTelescope.Declination;
                myPerseus.Action("SavePortRAOffset", 0.ToString());
                myPerseus.Action("SavePortDecOffset", 0.ToString());
            }
            else
            {
                // Other ports send the offsets their own panel works out from the zero points and
                // the live readings.
                int CurrentPerseusPort= Convert.ToInt32(myPerseus.GetSwitchValue(0));
                myPerseus.Action("SavePortRAOffset", Ports[CurrentPerseusPort - 1].GetRAOffset().ToString());
                myPerseus.Action("SavePortDecOffset", Ports[CurrentPerseusPort - 1].GetDecOffset().ToString());
            }
        }

        private void SaveFocuserOffset_Click(object sender, EventArgs e)
        {
            // Same pattern as the telescope save: port 1 resets the focuser zero point and stores
            // 0, other ports store their panel's offset.
            if (Convert.ToInt32(myPerseus.GetSwitchValue(0)) == 1)
            {
                FocuserZeroPoint = myFocuser.Position;
                myPerseus.Action("SavePortFocuserOffset", 0.ToString());
            }
            else
            {
                int CurrentPerseusPort = Convert.ToInt32(myPerseus.GetSwitchValue(0));
                myPerseus.Action("SavePortFocuserOffset", Ports[CurrentPerseusPort-1].GetFocuserOffset().ToString());
            }
        }

        private void LastPort_Click(object sender, EventArgs e)
        {
            // Clicks are ignored while a move runs. The worker's own busy state is set before
            // RunWorkerAsync returns, so a second quick click cannot start it twice.
            if (!PerseusBackgroundWorker.IsBusy)
            {
                lock (LockPerseusObject)
                {
                    int CurrentPort = Convert.ToInt32(myPerseus.GetSwitchValue(0));
                    // Steps back with wraparound: from port 3 the target is 2, and from port 1 it
                    // is 0, which becomes 4.
                    int TargetPort = CurrentPort - 1;
                    if (TargetPort < 1)
                    {
                        TargetPort = 4;
                    }
                    // The switch moves on the worker thread, so the form keeps responding; the
                    // timer shows the new panel once switch 0 reports the new port.
                    PerseusBackgroundWorker.RunWorkerAsync(TargetPort);
                    myPorts = Ports[TargetPort - 1];
                }
            }
        }

        private void NextPort_Click(object sender, EventArgs e)
        {
            if (!PerseusBackgroundWorker.IsBusy)
            {
                lock (LockPerseusObject)
                {
                    int CurrentPort = Convert.ToInt32(myPerseus.GetSwitchValue(0));
                    // Steps forward with wraparound: from port 2, 2 % 4 + 1 = 3; from port 4, 4 %
                    // 4 + 1 = 1.
                    int TargetPort = CurrentPort % 4 + 1;
                    PerseusBackgroundWorker.RunWorkerAsync(TargetPort);
                    // Gives the target panel the current telescope position before the timer first
                    // shows it.
                    Ports[TargetPort - 1].UpdateTelescope(myTelescope.RightAscension, myTelescope.Declination);
                    myPorts = Ports[TargetPort - 1];
                }
            }
        }

        private void CloseForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void UpdatePerseusPort()
        {
            int CurrentPerseusPort = Convert.ToInt32(myPerseus.GetSwitchValue(0));
            CurrentPortLbl.Text = CurrentPerseusPort.ToString();
            // Highlights the current port's button and resets the other three.
            switch (CurrentPerseusPort)
            {
                case 1:
                    {
                        Port1Button.BackColor = System.Drawing.Color.DarkGoldenrod;
                        Port2Button.BackColor = SystemColors.Control;
                        Port3Button.BackColor = SystemColors.Control;
                        Port4Button.BackColor = SystemColors.Control;
                        break;
                    }
                case 2:
                    {
                        Port1Button.BackColor = SystemColors.Control;
                        Port2Button.BackColor = System.Drawing.Color.DarkGoldenrod;
                        Port3Button.BackColor = SystemColors.Control;
                        Port4Button.BackColor = SystemColors.Control;
                        break;
                    }
                case 3:
                    {
                        Port1Button.BackColor = SystemColors.Control;
                        Port2Button.BackColor = SystemColors.Control;
                        Port3Button.BackColor = System.Drawing.Color.DarkGoldenrod;
                        Port4Button.BackColor = SystemColors.Control;
                        break;
                    }
                case 4:
                    {
                        Port1Button.BackColor = SystemColors.Control;
                        Port2Button.BackColor = SystemColors.Control;
                        Port3Button.BackColor = SystemColors.Control;
                        Port4Button.BackColor = System.Drawing.Color.DarkGoldenrod;
                        break;
                    }
                // A value outside 1 to 4 highlights port 1, while the label above still shows the
                // raw number.
                default:
                    {
                        Port1Button.BackColor = System.Drawing.Color.DarkGoldenrod;
                        Port2Button.BackColor = SystemColors.Control;
                        Port3Button.BackColor = SystemColors.Control;
                        Port4Button.BackColor = SystemColors.Control;
                        break;
                    }
            }
        }

        private void PerseusBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only targets 1 to 4 move the switch; any other argument leaves it untouched.
            switch (Convert.ToInt32(e.Argument))
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    {
                        // A failed move is shown in a message box.
                        if (myPerseus != null && myPerseus.Connected)
                        {
                            try
                            {
                                // This runs on the worker thread, not the UI thread.
                                myPerseus.SetSwitchValue(0, Convert.ToInt32(e.Argument));
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message.ToString());
                            }
                        }
                        break;
                    }
            }
        }

        private bool Connected()
        {
            try
            {
                // A device that was never supplied counts as not connected.
                if (myPerseus == null || myTelescope == null || myFocuser == null) return false;
                // The focuser is checked through Link rather than Connected. Any exception while
                // reading these properties also yields false, so a dropped device pauses the timer
                // updates instead of throwing.
                return myPerseus.Connected && myTelescope.Connected && myFocuser.Link;
            }
            catch { return false; }
        }
    }
}
