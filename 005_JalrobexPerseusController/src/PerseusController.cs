using System;
using System.Net;

using Jalrobex.PerseusInterfaces;

namespace Jalrobex.PerseusController
{
    /// <summary>
    /// This class is the .NET driver for the Jalrobex Perseus.
    /// </summary>
    public class PerseusController : IPerseusController
    {
        /// <summary>
        /// Gets the perseus.
        /// </summary>
        /// <value>
        /// The perseus.
        /// </value>
        public IPerseus myPerseus {get; private set;}
        
        void InitPorts() {
            Port1 = new Port(1);
            Port2 = new Port(2);
            Port3 = new Port(3);
            Port4 = new Port(4);
        }

        private readonly Port[] ports = new Port[4];
        /// <summary>
        /// Gets or sets the ip.
        /// </summary>
        /// <value>
        /// The ip.
        /// </value>
        public IPAddress IP { get; set;} = new IPAddress(new byte[]{169,254,1,1});
        /// <summary>
        /// Initializes a new instance of the <see cref="PerseusController" /> class.
        /// </summary>
        public PerseusController()
        {
            // Settings do not carry over to a new assembly version on their own, so the stored
            // values are pulled forward once. The flag is then cleared and saved so later starts
            // skip the copy.
            if(Properties.Settings.Default.UpgradeRequired) {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
            // The ports must exist before anything else runs, since CurrentPort and the Port
            // properties read the array and would return null if it were left unfilled.
            InitPorts();
            // With no stored connection string, myPerseus stays null, and callers must allow for
            // that. CurrentPort falls back to Port1 in that case.
            if(ConnectionString==null || ConnectionString==string.Empty){
                EventLogger.LogError("ConnectionString was null or Empty");
            }
            else{
                // A failed detection or driver creation is only logged here, so construction still
                // succeeds and myPerseus is left null.
                try {
                    myPerseus = PerseusFactory.CreatePerseus(ConnectionString);
                } catch(Exception x) {
                    EventLogger.LogError(x.Message);
                }
            }
        }

        /// <summary>
        /// Reloads this myPerseus based on the connectionstring
        /// </summary>
        public void Reload() {
            // Unlike the constructor, this lets factory exceptions propagate. An empty or
            // unrecognised string throws PlatformNotSupportedException.
            myPerseus = PerseusFactory.CreatePerseus(ConnectionString);
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString {
            get{ return Properties.Settings.Default.ConnectionString; }
            set{
                // The value is saved before the driver is created, so an unidentifiable string is
                // still persisted even when the factory then throws.
                Properties.Settings.Default.ConnectionString = value;
                Properties.Settings.Default.Save();
                myPerseus = PerseusFactory.CreatePerseus(ConnectionString);
                // This is only reached once the factory has returned a driver. It hands the raw
                // value to the new driver as well.
                myPerseus.ConnnectionString = value;                
            }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public PerseusTypes type {get;set;}
        /// <summary>
        /// Gets or sets the port1.
        /// </summary>
        /// <value>
        /// The port1.
        /// </value>
        public Port Port1 {
            // Port1 to Port4 map to indices 0 to 3 of the fixed four-slot array. For example,
            // Port3 is ports[2].
            get { return ports[0]; }
            set { ports[0] = value; }
        }
        /// <summary>
        /// Gets or sets the port2.
        /// </summary>
        /// <value>
        /// The port2.
        /// </value>
        public Port Port2 {
            get { return ports[1]; }
            set { ports[1] = value; }
        }
        /// <summary>
        /// Gets or sets the port3.
        /// </summary>
        /// <value>
        /// The port3.
        /// </value>
        public Port Port3 {
            get { return ports[2]; }
            set { ports[2] = value; }
        }
        /// <summary>
        /// Gets or sets the port4.
        /// </summary>
        /// <value>
        /// The port4.
        /// </value>
        public Port Port4 {
            get { return ports[3]; }
            set { ports[3] = value; }
        }

        /// <summary>
        /// Gets port.
        /// </summary>
        /// <value>
        ///  The port reported by the device, or Port1 when not connected.
        /// </value>
        public Port CurrentPort { get { 
                // A missing or disconnected driver reports Port1 rather than null.
                if(myPerseus==null || myPerseus.Connected==false){
                    return Port1;
                }
                // Any device port number outside 1 to 4 also falls back to Port1.
                switch(myPerseus.CurrentPortNumber){
                case 1:
                    return Port1;
                case 2:
                    return Port2;
                case 3:
                    return Port3;
                case 4:
                    return Port4;
                default:
                    return Port1;
                }
            }
        }

            /// <summary>
            /// Gets or sets the last ra offset.
            /// </summary>
            /// <value>
            /// The last ra offset.
            /// </value>
        public double LastRAOffset {
            get{ return Properties.Settings.Default.LastRAOffset; }
            set {
                // Each assignment writes the settings file immediately, so frequent updates cost
                // one save each.
                Properties.Settings.Default.LastRAOffset = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the last dec offset.
        /// </summary>
        /// <value>
        /// The last dec offset.
        /// </value>
        public double LastDecOffset {
            get{ return Properties.Settings.Default.LastDecOffset; }
            set {
                Properties.Settings.Default.LastDecOffset = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the last focuser offset.
        /// </summary>
        /// <value>
        /// The last focuser offset.
        /// </value>
        public int    LastFocuserOffset {
            get{ return Properties.Settings.Default.LastFocuserOffset; }
            set {
                Properties.Settings.Default.LastFocuserOffset = value;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Gets or sets the connection method.
        /// </summary>
        /// <value>
        /// The connection method.
        /// </value>
        public ConnectionMethods ConnectionMethod {get; set;}

        /// <summary>
        /// Gets or sets the com port.
        /// </summary>
        /// <value>
        /// The com port.
        /// </value>
        public string COMPort {get; set;}
    }
}
