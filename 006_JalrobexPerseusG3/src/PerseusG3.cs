namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Jalrobex.PerseusInterfaces;

    /// <summary>
    /// A control class for the G3 Perseus v3.0
    /// </summary>
    public class PerseusG3: IPerseus
    {
        /// <summary>
        /// A guid to represent an instance of a driver
        /// </summary>
        readonly Guid clientId = new Guid("821944AC-FB9C-4AD5-A616-B1756E59251D");

        /// <summary>
        /// Instance of an IP device connection manager. This holds the state of the connection.
        /// </summary>
        internal IConnectionManager Perseus { get; private set; }

        /// <summary>
        /// The internal control of the Perseus
        /// </summary>
        internal PerseusG3Device PerseusController { get; private set; }

        /// <summary>
        /// A stack that holds the port numbers of the port change events.
        /// </summary>
        public Stack<int> PortChangeStack { get; } = new Stack<int>();
        
        #region IPerseus Members
        /// <summary>
        /// Constructs a connection to the Perseus from a connection string
        /// </summary>
        /// <param name="connectionstring"></param>
        public PerseusG3(string connectionstring)
        {
            var comms = CommunicationsChannelFactory.FromConnectionString(connectionstring);
            // The generator is created with 99 because a response header carries at most two
            // digits of transaction ID.
            var generator = new CyclicalTransactionIdGenerator(99);
            var hub = new HubController(comms, generator);
            this.Perseus = new HubConnectionManager(hub);

            // In G3, the Perseus is motor 1
            this.PerseusController = new PerseusG3Device(hub, 1, "P");
        }
        /// <summary>
        /// Perseus type
        /// </summary>
        public PerseusTypes PerseusType
        {
            get
            {
                return PerseusTypes.G3;
            }
        }
        /// <summary>
        /// Indicate or read or set the connection state of the driver. Using this notifies the 
        /// manager of alterations in the configuration.
        /// </summary>
        public bool Connected
        {
            get
            {
                return this.Perseus.IsClientConnected(this.clientId);
            }
            set
            {
                // Setting the current value again sends nothing.
                if (this.Connected != value)
                {
                    if (value)
                    {
                        this.Perseus.ConnectClient(this.clientId);
                        try
                        {
                            this.PerseusController.SayHello();
                        }
                        catch
                        {
                            // A hub that does not answer leaves this client disconnected.
                            this.Perseus.DisconnectClient(this.clientId);
                            throw;
                        }
                    }
                    else
                    {
                        this.Perseus.DisconnectClient(this.clientId);
                    }
                }
            }
        }
        /// <summary>
        /// Device Serial Number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return this.Perseus.HubController.HubConfiguration.SerialNumber;
            }
        }
        /// <summary>
        /// Is the device in its homed state.
        /// </summary>
        public bool IsHomed
        {
            get
            {
                return this.PerseusController.Homed;
            }
        }
        /// <summary>
        /// Sets the device to home
        /// </summary>
        public void Home()
        {
            this.PerseusController.Home();
        }
        /// <summary>
        /// Sets the LED on or off to its default value.
        /// </summary>
        /// <param name="on">true for on, false for off</param>
        public void LEDsOn(bool on)
        {
            if (on)
            {
                // 75 is the brightness used for "on", the same value as the LEDOn setter.
                this.PerseusController.SetLedBrightness(75);
            }
            else
            {
                this.PerseusController.SetLedBrightness(0);
            }
        }
        /// <summary>
        /// The connection string used to connect to this Perseus
        /// </summary>
        public string ConnnectionString
        {
            get
            {
                return this.Perseus.ConnectionString;
            }
            set
            {
                this.Perseus.SetHubConnectionEndpoint(value);
            }
        }
        /// <summary>
        /// The current port number based on the state parameters
        /// Issues an automated port change if a change is detected
        /// </summary>
        public int CurrentPortNumber
        {
            get
            {
                // Transacts the device object get and get data from it
                int CurrentPort = this.PerseusController.Port;

                // tracks changes in ports and issues appropriate port change events.

                if (LastPort != CurrentPort)
                {
                    LastPort = CurrentPort;

                    // if the device is not mid-shuffle below.
                    if (!IsMoving)
                    {
                        this.PortSwitchDetected(CurrentPort);
                    }
                }

                return CurrentPort;
            }
        }
        /// <summary>
        /// Firmware version of the device.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return this.Perseus.HubController.HubConfiguration.FirmwareVersion;
            }
        }
        /// <summary>
        /// Is the device in motion
        /// </summary>
        public bool IsMoving
        {
            get
            {
                return this.PerseusController.CurrentStatus.Moving;
            }
        }
        /// <summary>
        /// Indication of if the LED is on, or Set the LED to On or Off
        /// </summary>
        public bool LEDOn
        {
            get
            {
                return this.PerseusController.CurrentConfiguration.LedBrightness != 0;
            }
            set
            {
                this.PerseusController.SetLedBrightness(value ? 75 : 0);
            }
        }
        /// <summary>
        /// An event that fires on a port change
        /// </summary>
        public event System.EventHandler PortChanged;
        /// <summary>
        /// Go to a port. Starts the shuffling process.
        /// </summary>
        /// <param name="portnumber">target port number</param>
        public void GoToPort(int portnumber)
        {
            if (portnumber < 1 || portnumber > 4)
            {
                throw new ArgumentException("Port number out of bounds");
            }

            // The target port is pushed and PortChanged is raised before the move is issued, with
            // the port number as the sender. The event therefore fires even if MoveTo then fails.
            PortChangeStack.Push(portnumber);

            if (PortChanged != null)
            {
                PortChanged(portnumber, EventArgs.Empty);
            }

            this.PerseusController.MoveTo(portnumber);
        }

        /// <summary>
        /// The current IP configuration parameters
        /// </summary>
        public IPSettings CurrentIPSettings
        {
            get
            {
                try
                {
                    var hubIPSettings = this.Perseus.HubController.CachedHubIPSettings;

                    // Any address that does not parse makes this getter log and rethrow a
                    // FormatException.
                    return new IPSettings
                    {
                        Config = false,
                        DHCP = hubIPSettings.CurrentDHCP,
                        DNS1 = IPAddress.Parse(hubIPSettings.PrimaryDNS),
                        DNS2 = IPAddress.Parse(hubIPSettings.SecondaryDNS),
                        Gateway = IPAddress.Parse(hubIPSettings.CurrentGateway),
                        IP = IPAddress.Parse(hubIPSettings.CurrentIP),
                        MAC = hubIPSettings.CurrentMACAddress,
                        Mask = IPAddress.Parse(hubIPSettings.CurrentMask),
                        StaticIP = IPAddress.Parse(hubIPSettings.CurrentDefaultIP),
                        StaticMask = IPAddress.Parse(hubIPSettings.CurrentDefaultMask),
                        NetBIOS = hubIPSettings.CurrentNetBIOSName,
                    };
                }
                catch (Exception ex)
                {
                    EventLogger.LogMessage(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Configure hub IP settings 
        /// </summary>
        /// <param name="staticIP"></param>
        /// <param name="staticMask"></param>
        /// <param name="gateway"></param>
        /// <param name="dHCP"></param>
        public void ConfigureHubIPSettings(IPAddress staticIP, IPAddress staticMask, IPAddress gateway, bool dHCP)
        {
            this.Perseus.HubController.ConfigureHubIPSettings(staticIP, staticMask, gateway, dHCP);
        }

        public void ResetEthernet()
        {
            this.Perseus.HubController.ResetWiredEthernet();
        }

        #endregion
        #region Private Vars
        /// <summary>
        /// This holds the last port seen, to sense port change events.
        /// </summary>
        int LastPort;
        #endregion

        /// <summary>
        /// Hidden and uses port change stack
        /// </summary>
        /// <param name="PortNumber">new port number</param>
        private void PortSwitchDetected(int PortNumber)
        {
            // The event carries the port that was pushed, as GoToPort's does.
            this.PortChangeStack.Push(PortNumber);

            if (PortChanged != null)
            {
                PortChanged(PortNumber, EventArgs.Empty);
            }
        }
    }
}
