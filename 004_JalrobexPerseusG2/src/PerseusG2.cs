/*
 * Presents the device through the IPerseus interface by passing most members to one
 * PersuesCommunicator built from the connection string. Port changes are pushed onto
 * PortChangeStack and announced through PortChanged on a background task, so listeners run off the
 * caller's thread. This covers both moves requested through GoToPort and changes the device
 * reports while no move is running.
 */
using System;
using System.IO.Ports;
using Jalrobex.PerseusInterfaces;
using System.Net;
using ASCOM;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalrobex.PerseusG2
{
    public class PerseusG2 : IPerseus
    {

        #region Private Variables
        readonly PersuesCommunicator myCommunicator;
        #endregion 

        #region Constructor
        public PerseusG2(string connectionstring)
        {
            myCommunicator = new PersuesCommunicator(connectionstring);
            // Routes port changes seen in polls or command replies to PortSwitchDetected.
            myCommunicator.NewPort += new EventHandler(PortSwitchDetected);
        }
        #endregion

        #region IPerseus interface Functions

        public PerseusTypes PerseusType
        {
            get { return PerseusTypes.PerseusG2; }
        }

        public event EventHandler PortChanged;

        public string ConnnectionString
        {
            get { return myCommunicator.ComPort; }
            set { myCommunicator.ComPort = value; }
        }

        public string SerialNumber
        {
            get { return myCommunicator.SerialNumber; }
        }

        public void LEDsOn(bool on)
        {
            myCommunicator.ToggleLED(on);
        }

        public bool IsHomed
        {
            get { return myCommunicator.IsHomed; }
        }

        public void Home()
        {
            myCommunicator.Home();
        }

        public bool IsMoving
        {
            get { return myCommunicator.isMoving; }
        }

        public bool Connected
        {
            get { return myCommunicator.Connected; }
            set { myCommunicator.Connected = value; }
        }

        public int CurrentPortNumber
        {
            get { return myCommunicator.CurrentPort; }
        }

        public string FirmwareVersion
        {
            get { return myCommunicator.FirmwareVersion; }
        }

        /// <summary>
        /// Keeps each announced port, newest on top; nothing in this class pops it.
        /// </summary>
        public Stack<int> PortChangeStack { get; } = new Stack<int>();

        public void GoToPort(int portnumber)
        {
            // Only ports 1 to 4 pass; 0 or 5 throws before anything is sent.
            if (portnumber < 1 || portnumber > 4)
                throw new ArgumentException("Port number out of bounds");

            // The announcement is skipped while a move is underway, though the command below is
            // still sent. Listeners receive the requested port as a boxed int sender, before the
            // device confirms the move.
            if (!myCommunicator.isMoving)
            {
                var task = new Task(() => { PortChangeStack.Push(portnumber); if(PortChanged != null) PortChanged(portnumber, EventArgs.Empty); });
                task.Start();
            }
                
            // Blocks until the reply line arrives or the 2000 ms read timeout throws.
            myCommunicator.GoToPort(portnumber);
        }

        public bool LEDOn
        {
            get
            {
                return true;
            }
            set
            {
                if (Connected)
                    myCommunicator.ToggleLED(value);
            }
        }

        public IPSettings CurrentIPSettings
        {
            get { throw new System.NotImplementedException(); }
        }
        private void PortSwitchDetected(object sender, EventArgs e)
        {
            // NewPort fires before the communicator clears its moving flag, so a reply confirming
            // a GoToPort move is not announced a second time; only changes seen while idle pass.
            if (!myCommunicator.isMoving)
            {
                // The sender is the new port number as a boxed int.
                var task = new Task(() => { PortChangeStack.Push(Convert.ToInt32(sender)); if (PortChanged != null) PortChanged(CurrentPortNumber, EventArgs.Empty); });
                task.Start();
            }
        }

        public void ConfigureHubIPSettings(IPAddress staticIP, IPAddress staticMask, IPAddress gateway, bool dHCP)
        {
            throw new System.NotImplementedException();
        }

        public void ResetEthernet()
        {
            throw new System.NotImplementedException();
        }
        #endregion

    }
}
