/*
 * Exposes a Perseus four-port instrument selector to ASCOM clients as a single switch (id 0) whose
 * value, 1 to 4, is the selected port. Each COM instance keeps only its logger, utilities and a
 * hub-issued client id; port state, connection settings and the device object live in the static
 * SharedResources, so every client sees the same selector. Connected registers this instance with
 * the hub and brings the shared link up or down; device commands then go through SetSwitchValue or
 * the named custom commands in Action. The trace setting is read from the ASCOM Profile in the
 * constructor before the logger is created.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;
using System.Net;
using System.Threading;
using ASCOM;
using Jalrobex;
using Jalrobex.PerseusInterfaces;

namespace ASCOM.PerseusServer
{
    //
    // Your driver's DeviceID is ASCOM.Device.Classname
    //
    // The Guid attribute sets the CLSID for ASCOM.DeviceName.Switch
    // The ClassInterface/None attribute prevents an empty interface called
    // _Switch from being created and used as the [default] interface
    //

    /// <summary>
    /// ASCOM Switch Driver for Perseus.
    /// </summary>
    [Guid("dab04b50-63cd-4f6d-aafe-8a7c798bfc51")]
    [ProgId("ASCOM.PerseusServer.Switch")]
    [ServedClassName("Perseus Server")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Switch : ReferenceCountedObjectBase, ISwitchV2
    {
        /// <summary>
        /// Loaded by ReadProfile and copied into tl.Enabled in the constructor; WriteProfile stores
        /// it back under traceStateProfileName.
        /// </summary>
        internal bool traceState;
        private static string driverDescription = "ASCOM Driver for the Jalrobex Perseus four port instrument selector";
        /// <summary>
        /// ReadProfile runs before the constructor reassigns this, so the profile key used there is
        /// this initializer value, which matches the ProgId attribute on the class.
        /// </summary>
        internal readonly string SdriverID = "ASCOM.PerseusServer.Switch";
        internal string traceStateProfileName = "Trace Level";
        /// <summary>
        /// Parsed by Convert.ToBoolean in ReadProfile when the profile holds no value, so it must
        /// stay a valid boolean string.
        /// </summary>
        internal string traceStateDefault = "false";
        /// <summary>
        /// Names reported through SupportedActions; each one here has a matching case in Action,
        /// where matching is exact and case-sensitive.
        /// </summary>
        readonly ArrayList supportedActions = new ArrayList();
        /// <summary>
        /// Stays null until Connected is first read or written, which then fetches a per-client key
        /// from the hub; Dispose passes it to RemoveClient.
        /// </summary>
        private string uniqueDriverID;

        private Util utilities;
        private TraceLogger tl;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Switch"/> class.
        /// Must be public for COM registration.
        /// </summary>
        public Switch()
            : base()
        {
            // Must run before the logger is built, because tl.Enabled takes its value from
            // traceState.
            ReadProfile(); // Read device configuration from the ASCOM Profile store

            // Because the class carries a ProgId attribute, this yields that attribute's string,
            // the same value as the initializer.
            SdriverID = Marshal.GenerateProgIdForType(this.GetType());

            tl = new TraceLogger("", "PerseusServer");
            tl.Enabled = traceState;

            tl.LogMessage("Switch", "Starting initialization");

            utilities = new Util(); // Initialise util object
            tl.LogMessage("Switch", "Completed initialization");

            // Get/SetPortNName, connection and COM-port settings work without a device connection;
            // the offset, homing, LED, serial, firmware, IP and generation commands require
            // SharedResources.PerseusConnected (see Action).
            this.supportedActions.Add("GetPort1Name");
            this.supportedActions.Add("GetPort2Name");
            this.supportedActions.Add("GetPort3Name");
            this.supportedActions.Add("GetPort4Name");

            this.supportedActions.Add("SetPort1Name");
            this.supportedActions.Add("SetPort2Name");
            this.supportedActions.Add("SetPort3Name");
            this.supportedActions.Add("SetPort4Name");

            this.supportedActions.Add("GetFWVersion");

            this.supportedActions.Add("IsHomed");
            this.supportedActions.Add("Home");

            this.supportedActions.Add("SavePortRAOffset");
            this.supportedActions.Add("GetPortRAOffset");

            this.supportedActions.Add("SavePortDecOffset");
            this.supportedActions.Add("GetPortDecOffset");

            this.supportedActions.Add("SavePortFocuserOffset");
            this.supportedActions.Add("GetPortFocuserOffset");

            this.supportedActions.Add("AClientConnected");
            this.supportedActions.Add("StartNameForm");
            this.supportedActions.Add("SetConnectionString");
            this.supportedActions.Add("GetConnectionString");
            this.supportedActions.Add("ForceDisconnect");

            this.supportedActions.Add("LEDsOff");
            this.supportedActions.Add("LEDsOn");

            this.supportedActions.Add("GetSerialNumber");

            this.supportedActions.Add("GetHubIPData");
            this.supportedActions.Add("ConfigureHubIPSettings");
            this.supportedActions.Add("ResetWiredEthernet");

            this.supportedActions.Add("SetCOMPort");
            this.supportedActions.Add("GetCOMPort");
            this.supportedActions.Add("SetConnectionType");
            this.supportedActions.Add("GetConnectionType");
            this.supportedActions.Add("SetWiredIPAddress");
            this.supportedActions.Add("GetSavedIPAddress");
            this.supportedActions.Add("GetGeneration");
        }

        #endregion Constructor

        #region ISwitchV2 Implementation

        /// <summary>
        /// Shows the shared setup dialog; no connection check is made, so it can run before
        /// Connected is set.
        /// </summary>
        public void SetupDialog()
        {

            SharedResources.SetupDialog();

        }

        /// <summary>
        /// returns a list of supported actions
        /// </summary>
        public ArrayList SupportedActions
        {

            get
            {

                tl.LogMessage("SupportedActions Get", "Returning Supported Actions");

                // Returns the field itself rather than a copy.
                return this.supportedActions;
            }

        }

        /// <summary>
        /// syntax of these commands is device-specific
        /// </summary>
        public string Action(string ActionName, string ActionParameters)
        {

            // The outer switch handles commands that only touch stored settings; anything else
            // falls to the default branch, which requires the shared link. An unrecognised name
            // therefore throws NotConnectedException while disconnected and
            // ActionNotImplementedException while connected. Every exception is logged to the
            // event log and rethrown with its stack intact.
            try
            {

                switch (ActionName)
                {
                    case "AClientConnected":
                        // Reports the hub's flag as "True" or "False", telling a client whether
                        // any client, not just this one, is registered as connected.
                        return SharedResources.myPerseusHub.aClientIsStillConnected.ToString();

                    case "SetConnectionString":
                        // Only stores the string on the controller; no connection is attempted
                        // here.
                        SharedResources.myPerseusController.ConnectionString = ActionParameters;
                        return string.Empty;

                    case "GetConnectionString":
                        return SharedResources.myPerseusController.ConnectionString;

                    case "ForceDisconnect":
                        // Closes the device link directly without removing clients from the hub or
                        // clearing SharedResources.PerseusConnected.
                        if (null != SharedResources.myPerseusController.myPerseus)
                        {
                            if (SharedResources.myPerseusController.myPerseus.Connected)
                            {
                                SharedResources.myPerseusController.myPerseus.Connected = false;
                            }
                        }

                        return string.Empty;

                    case "StartNameForm":
                        // The dialog is modal, so this call blocks the calling client until the
                        // form is closed.
                        using (var form = new SwitchNamesForm())
                        {
                            form.ShowDialog();
                            return string.Empty;
                        }

                    #region Name Actions

                    case "GetPort1Name":
                        return SharedResources.myPerseusController.Port1.Name;

                    case "GetPort2Name":
                        return SharedResources.myPerseusController.Port2.Name;

                    case "GetPort3Name":
                        return SharedResources.myPerseusController.Port3.Name;

                    case "GetPort4Name":
                        return SharedResources.myPerseusController.Port4.Name;

                    case "SetPort1Name":
                        // The name goes to the controller's port and to the application Settings,
                        // which are saved at once. WriteProfile stores only the trace state, so
                        // the name persists through Settings alone. The same pattern repeats for
                        // ports 2 to 4.
                        SharedResources.myPerseusController.Port1.Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Port1Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Save();
                        WriteProfile();
                        return string.Empty;

                    case "SetPort2Name":
                        SharedResources.myPerseusController.Port2.Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Port2Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Save();
                        WriteProfile();
                        return string.Empty;

                    case "SetPort3Name":
                        SharedResources.myPerseusController.Port3.Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Port3Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Save();
                        WriteProfile();
                        return string.Empty;

                    case "SetPort4Name":
                        SharedResources.myPerseusController.Port4.Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Port4Name = ActionParameters;
                        ASCOM.PerseusServer.Properties.Settings.Default.Save();
                        WriteProfile();
                        return string.Empty;

                    #endregion Name Actions

                    case "GetCOMPort":
                        return SharedResources.myPerseusController.COMPort;

                    case "SetConnectionType":
                        // The text is parsed as a 16-bit integer and cast to the enum, e.g. "1"
                        // becomes the member with value 1. A non-numeric string throws
                        // FormatException, while a number with no matching member is still cast
                        // and stored.
                        SharedResources.myPerseusController.ConnectionMethod = (Jalrobex.ConnectionMethods) Convert.ToInt16(ActionParameters);
                        return string.Empty;

                    case "GetConnectionType":
                        ConnectionMethods Method = SharedResources.myPerseusController.ConnectionMethod;
                        // Returns the enum member's name, not the number SetConnectionType takes,
                        // so the two do not round-trip directly; an undefined value prints as its
                        // number.
                        return Method.ToString();

                    case "SetWiredIPAddress":
                        // IPAddress.Parse throws FormatException on text that is not an IPv4 or
                        // IPv6 address; the catch below logs and rethrows it.
                        SharedResources.myPerseusController.IP = IPAddress.Parse(ActionParameters);
                        return string.Empty;

                    case "SetCOMPort":
                        SharedResources.myPerseusController.COMPort = ActionParameters;
                        return string.Empty;

                    case "GetSavedIPAddress":
                        return SharedResources.myPerseusController.IP.ToString();

                    default:

                        // Commands below talk to the device or to the current port, so they run
                        // only while the shared link is up.
                        if (SharedResources.PerseusConnected)
                        {

                            switch (ActionName)
                            {

                                case "SavePortRAOffset":
                                    SharedResources.myPerseusController.CurrentPort.TelescopeOffset =
                                        new Port.TelescopeOffsets(Convert.ToDouble(ActionParameters),
                                            SharedResources.myPerseusController.CurrentPort.TelescopeOffset.DecOffset);
                                    return "";

                                case "GetPortRAOffset":
                                    return SharedResources.myPerseusController.CurrentPort.TelescopeOffset.RAOffset.ToString();

                                case "SavePortDecOffset":
                                    // Mirror of the RA case: keeps the current RA offset and
                                    // replaces only Dec on the selected port.
                                    SharedResources.myPerseusController.CurrentPort.TelescopeOffset =
                                        new Port.TelescopeOffsets(SharedResources.myPerseusController.CurrentPort.TelescopeOffset.RAOffset,
                                            Convert.ToDouble(ActionParameters));
                                    return "";

                                case "GetPortDecOffset":
                                    return SharedResources.myPerseusController.CurrentPort.TelescopeOffset.DecOffset.ToString();

                                case "SavePortFocuserOffset":
                                    // Parsed as a 32-bit integer, so a fractional string such as
                                    // "12.5" throws FormatException.
                                    SharedResources.myPerseusController.CurrentPort.FocuserOffset = Convert.ToInt32(ActionParameters);
                                    return "";

                                case "GetPortFocuserOffset":
                                    return SharedResources.myPerseusController.CurrentPort.FocuserOffset.ToString();

                                case "GetFWVersion":
                                    return SharedResources.myPerseusController.myPerseus.FirmwareVersion;

                                case "IsHomed":
                                    return SharedResources.myPerseusController.myPerseus.IsHomed.ToString();

                                case "Home":
                                    SharedResources.myPerseusController.myPerseus.Home();
                                    return string.Empty;

                                case "LEDsOff":
                                    SharedResources.myPerseusController.myPerseus.LEDsOn(false);
                                    return string.Empty;

                                case "LEDsOn":
                                    SharedResources.myPerseusController.myPerseus.LEDsOn(true);
                                    return string.Empty;

                                case "GetSerialNumber":
                                    return SharedResources.myPerseusController.myPerseus.SerialNumber;

                                case "GetHubIPData":
                                    // Serialized with IPSettings' own serializer;
                                    // ConfigureHubIPSettings below expects text in that same
                                    // format.
                                    return IPSettings.Serialize<IPSettings>(SharedResources.myPerseusController.myPerseus.CurrentIPSettings);

                                case "ConfigureHubIPSettings":
                                    // The client's string is turned back into IPSettings and its
                                    // four fields are passed individually to the device.
                                    IPSettings TempSettings = IPSettings.Deserialize<IPSettings>(ActionParameters);
                                    SharedResources.myPerseusController.myPerseus.ConfigureHubIPSettings(
                                        TempSettings.StaticIP, TempSettings.StaticMask,
                                        TempSettings.Gateway, TempSettings.DHCP);
                                    return string.Empty;

                                case "ResetWiredEthernet":
                                    SharedResources.myPerseusController.myPerseus.ResetEthernet();
                                    return string.Empty;

                                case "GetGeneration":
                                    // Returns the numeric enum value, unlike GetConnectionType,
                                    // which returns the member name.
                                    return ((int)SharedResources.myPerseusController.myPerseus.PerseusType).ToString();

                                default:
                                    throw new ASCOM.ActionNotImplementedException(ActionName);
                            }
                        }
                        else
                        {
                            throw new NotConnectedException("Action Failure, Check Connection");
                        }

                }

            }
            catch (Exception r)
            {
                EventLogger.LogError(r.Message);
                throw;
            }

        }

        /// <summary>
        /// While disconnected, CheckConnected throws NotConnectedException; otherwise CommandString
        /// throws MethodNotImplementedException naming CommandString, so the caller never receives
        /// a result.
        /// </summary>
        public void CommandBlind(string Command, bool Raw = false)
        {
            CheckConnected("CommandBlind");
            this.CommandString(Command, Raw);
            throw new ASCOM.MethodNotImplementedException("CommandBlind");
        }

        /// <summary>
        /// Same flow as CommandBlind: the exception always comes from CheckConnected or
        /// CommandString.
        /// </summary>
        public bool CommandBool(string Command, bool Raw = false)
        {
            CheckConnected("CommandBool");
            this.CommandString(Command, Raw);
            throw new ASCOM.MethodNotImplementedException("CommandBool");
        }

        /// <summary>
        /// Checks the connection first, so a disconnected caller gets NotConnectedException rather
        /// than MethodNotImplementedException.
        /// </summary>
        public string CommandString(string Command, bool Raw = false)
        {
            CheckConnected("CommandString");
            throw new ASCOM.MethodNotImplementedException("CommandString");
        }

        public void Dispose()
        {
            // This instance's logger and utilities are released whether or not other clients are
            // still connected. The empty catch lets RemoveClient below run even if that teardown fails.
            try
            {
                EventLogger.LogInfo("Disposing of" + uniqueDriverID + " driver. Setting realDriverExists to false");
                tl.Enabled = false;
                tl.Dispose();
                tl = null;
                utilities.Dispose();
                utilities = null;
            }
            catch
            {
            }

            // Unregisters this client from the hub; the shared link flag is not changed here.
            SharedResources.myPerseusHub.RemoveClient(uniqueDriverID);
        }

        /// <summary>
        /// Returns true if this client and the Perseus are connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    // The id is requested once per instance and cached; the hub is given this
                    // class's ProgId, and several instances of the same class each receive their
                    // own id.
                    if (uniqueDriverID == null)
                    {
                        uniqueDriverID =
                            SharedResources.myPerseusHub.GetUniqueDriverId(Marshal.GenerateProgIdForType(this.GetType()));
                    }

                    // Both conditions are needed: the shared link can be up for another client
                    // while this one never connected, and this client can stay registered after
                    // the link drops.
                    bool Status = SharedResources.myPerseusHub.IsClientConnected(uniqueDriverID) &&
                                  SharedResources.PerseusConnected;
                    return Status;
                }
                catch (Exception q)
                {
                    EventLogger.LogError(q.Message);
                    throw;
                }
            }
            // Connecting sets the shared flag if it is not set and registers this client.
            // Disconnecting unregisters it and clears the flag only when no client remains; e.g.
            // with clients A and B connected, A disconnecting leaves the link up, and B
            // disconnecting then clears the flag.
            set
            {

                try
                {
                    if (uniqueDriverID == null)
                    {
                        uniqueDriverID =
                            SharedResources.myPerseusHub.GetUniqueDriverId(Marshal.GenerateProgIdForType(this.GetType()));
                    }

                    EventLogger.LogInfo("Setting" + uniqueDriverID + " Driver Connected state to " + value.ToString());

                    if (value)
                    {
                        // Only the first client to connect changes the shared flag; later clients
                        // just register with the hub.
                        if (!SharedResources.PerseusConnected)
                        {
                            SharedResources.PerseusConnected = true;
                        }

                        SharedResources.myPerseusHub.ConnectClient(uniqueDriverID);
                    }
                    else // Set connected false
                    {
                        SharedResources.myPerseusHub.DisconnectClient(uniqueDriverID);

                        // Checked after DisconnectClient, so this client's own registration is
                        // already gone when the hub is asked.
                        if (!SharedResources.myPerseusHub.aClientIsStillConnected)
                        {
                            SharedResources.PerseusConnected = false;
                        }
                    }

                }
                catch (Exception c)
                {
                    EventLogger.LogError(c.Message);
                    throw;
                }
            }
        }

        public string Description
        {
            get
            {
                tl.LogMessage("Description Get", driverDescription);
                return driverDescription;
            }
        }

        public string DriverInfo
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverInfo = "Information about the driver itself. Version: " + String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverInfo Get", driverInfo);
                return driverInfo;
            }
        }

        public string DriverVersion
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string driverVersion = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverVersion Get", driverVersion);
                return driverVersion;
            }

        }

        public short InterfaceVersion
        {
            get
            {
                tl.LogMessage("InterfaceVersion Get", "2");
                // Fixed at 2, the ISwitchV2 interface version.
                return Convert.ToInt16("2");
            }
        }

        public string Name
        {
            get
            {
                string name = "Jalrobex Perseus ASCOM Driver";
                tl.LogMessage("Name Get", name);
                return name;
            }
        }

        #endregion Conection Information

        #region ISwitchV2 Implementation

        /// <summary>
        /// The whole selector is one switch, so every id-taking method accepts only id 0 (see
        /// Validate).
        /// </summary>
        public short MaxSwitch
        {
            get
            {
                tl.LogMessage("MaxSwitch Get", "1");
                return 1;
            }
        }

        /// <summary>
        /// The name returned is that of the currently selected port, not one fixed to the id. A
        /// port number outside 1 to 4 yields "Unknown Port" instead of an exception.
        /// </summary>
        public string GetSwitchName(short id)
        {
            Validate("GetSwitchName", id);
            tl.LogMessage("GetSwitchName", "GetSwitchName(" + id + ")");
            switch (Convert.ToInt16(GetSwitchValue(id)))
            {
                case 1:
                    return SharedResources.myPerseusController.Port1.Name;

                case 2:
                    return SharedResources.myPerseusController.Port2.Name;

                case 3:
                    return SharedResources.myPerseusController.Port3.Name;

                case 4:
                    return SharedResources.myPerseusController.Port4.Name;

                default:
                    return "Unknown Port";

            }

        }

        /// <summary>
        /// Unlike the SetPortNName actions, this changes only the controller's port name and saves
        /// nothing to Settings or the Profile.
        /// </summary>
        public void SetSwitchName(short id, string name)
        {
            // As in GetSwitchName, the id must be 0 and the name given is that of the currently
            // selected port.
            Validate("SetSwitchName", id);
            switch (Convert.ToInt16(GetSwitchValue(id)))
            {

                case 1:
                    SharedResources.myPerseusController.Port1.Name = name;
                    break;

                case 2:
                    SharedResources.myPerseusController.Port2.Name = name;
                    break;

                case 3:
                    SharedResources.myPerseusController.Port3.Name = name;
                    break;

                case 4:
                    SharedResources.myPerseusController.Port4.Name = name;
                    break;

                default:
                    throw new ASCOM.InvalidValueException("SetSwitchName");
            }

        }

        /// <summary>
        /// Describes the selected port by number; a port number outside 1 to 4 throws
        /// InvalidValueException.
        /// </summary>
        public string GetSwitchDescription(short id)
        {
            Validate("GetSwitchDescription", id);

            tl.LogMessage("GetSwitchDescription", string.Format("GetSwitchDescription({0})", id));
            switch (Convert.ToInt16(GetSwitchValue(id)))
            {
                case 1:
                    return "Perseus Port 1";

                case 2:
                    return "Perseus Port 2";

                case 3:
                    return "Perseus Port 3";

                case 4:
                    return "Perseus Port 4";

                default:
                    throw new ASCOM.InvalidValueException("GetSwitchName");
            }
        }

        /// <summary>
        /// Always true for the valid id, so the CanWrite check in SetSwitch never throws.
        /// </summary>
        public bool CanWrite(short id)
        {
            Validate("CanWrite", id);
            tl.LogMessage("CanWrite", "True");
            return true;
        }

        /// <summary>
        /// Boolean view of the four-position switch: true only when port 4 is selected, false for
        /// ports 1 to 3. E.g. on port 2 this returns false, and SetSwitch(false) would then move to
        /// port 1.
        /// </summary>
        public bool GetSwitch(short id)
        {
            Validate("GetSwitch", id);
            tl.LogMessage("GetSwitch", string.Format("GetSwitch() - Returns true for port 4 and false for all others"));
            if (GetSwitchValue(id) == 1)
            {
                return false;
            }

            if (Convert.ToInt32(GetSwitchValue(id)) == 4)
            {
                return true;
            }


            return false;
        }

        public void SetSwitch(short id, bool state)
        {
            Validate("SetSwitch", id);

            if (!CanWrite(id))
            {
                string message = string.Format("SetSwitch({0}) - Cannot Write", id);
                tl.LogMessage("SetSwitch", message);
                throw new ASCOM.MethodNotImplementedException(message);
            }

            // true maps to port 4 and false to port 1, the values GetSwitch reports as true and
            // false.
            if (state)
                SetSwitchValue(id, 4);
            else
                SetSwitchValue(id, 1);
        }

        /// <summary>
        /// Together with MinSwitchValue and SwitchStep this gives the range 1 to 4 in steps of 1,
        /// which Validate(message, id, value) enforces.
        /// </summary>
        public double MaxSwitchValue(short id)
        {
            Validate("MaxSwitchValue", id);
            return 4;
        }

        public double MinSwitchValue(short id)
        {
            Validate("MinSwitchValue", id);
            return 1;
        }

        public double SwitchStep(short id)
        {
            Validate("SwitchStep", id);
            return 1;
        }

        /// <summary>
        /// Returns the controller's current port number without checking the connection, so it can
        /// be read while disconnected.
        /// </summary>
        public double GetSwitchValue(short id)
        {
            try
            {
                Validate("GetSwitchValue", id);

                tl.LogMessage("GetSwitchValue",
                    string.Format(("GetSwitchValue() " + id)));
                return SharedResources.myPerseusController.CurrentPort.Number;
            }
            catch (Exception t)
            {
                EventLogger.LogError(t.Message);
                throw;
            }
        }

        /// <summary>
        /// The value is range-checked (1 to 4) and the shared link must be up. The double is then
        /// rounded with Convert.ToInt32, which rounds halves to even: 2.7 becomes 3, 2.5 becomes 2
        /// and 3.5 becomes 4.
        /// </summary>
        public void SetSwitchValue(short id, double value)
        {
            Validate("SetSwitchValue", id, value);
            CheckConnected("SetSwitchValue");

            tl.LogMessage("SetSwitchValue", string.Format("SetSwitchValue() " + id + " " + value));

            try
            {
                // CheckConnected above has already thrown if the flag is false, so this test
                // passes unless the flag changes in between.
                if (SharedResources.PerseusConnected)
                {
                    // Asking for the port already selected sends no command.
                    if (Convert.ToInt32(value) != SharedResources.myPerseusController.CurrentPort.Number)
                    {
                        try
                        {
                            // GoToPort starts the move. For other device types the method returns
                            // straight after this call; only PerseusG2 waits below.
                            SharedResources.myPerseusController.myPerseus.GoToPort(Convert.ToInt32(Convert.ToInt32(value)));

                            // PerseusMini does not poll PerseusServer in real time so we need to stall the calling application until movement has finished

                            if (SharedResources.myPerseusController.myPerseus.PerseusType == PerseusTypes.PerseusG2)
                            {
                                // Polls every 100 ms until the current port reaches the target.
                                // From the 21st pass, about 2 s in, the move command is re-sent on
                                // each pass while the port still equals the starting one. After
                                // the 51st pass, about 5.1 s, the loop exits without an error even
                                // if the target was not reached.
                                int i = 0;
                                int PreviousPort = SharedResources.myPerseusController.CurrentPort.Number;
                                while (SharedResources.myPerseusController.CurrentPort.Number != Convert.ToInt32(value))
                                {
                                    i++;
                                    if (i > 20 && PreviousPort == SharedResources.myPerseusController.CurrentPort.Number)
                                    { SharedResources.myPerseusController.myPerseus.GoToPort(Convert.ToInt32(value)); }

                                    Thread.Sleep(100);
                                    if (i > 50) break;
                                }

                                // A further fixed 450 ms wait after the port number matches or the
                                // loop gives up, so the call lasts up to about 5.55 s.
                                Thread.Sleep(450);
                            }
                        }
                        catch (InvalidValueException i)
                        {
                            // A rejected port from the device reaches the client as ASCOM
                            // InvalidOperationException with the same message; other exceptions
                            // pass through the outer catch unchanged.
                            throw new ASCOM.InvalidOperationException(i.Message);
                        }


                    }
                }
            }
            catch (Exception n)
            {
                EventLogger.LogError(n.Message);
                throw;
            }
        }

        #endregion ISwitch

        #region Private Methods

        /// <summary>
        /// Validates that the supplied switch ID is valid
        /// </summary>
        /// <param name="message">An informational or error message to be logged</param>
        /// <param name="id">The switch ID to be validated.</param>
        private void Validate(string message, short id)
        {
            // Only id 0 passes; any other value, including negatives, is logged and rejected with
            // a range of "0 to 0".
            if (id < 0 || id >= 1)
            {
                tl.LogMessage(message,
                    string.Format("Switch {0} not available, range is 0 to {1}", id, 0));
                throw new ASCOM.InvalidValueException(message, id.ToString(),
                    string.Format("0 to {0}", 0));
            }
        }

        /// <summary>
        /// Validates that the supplied switch ID and value are valid
        /// </summary>
        /// <param name="message">An informational or error message to be logged</param>
        /// <param name="id">The switch ID to be validated.</param>
        private void Validate(string message, short id, double value)
        {
            // Checks the id first, then the value against MinSwitchValue and MaxSwitchValue; e.g.
            // 0 or 4.5 throws InvalidValueException, while 1.2 passes and is rounded later by
            // SetSwitchValue.
            Validate(message, id);
            double min = MinSwitchValue(id);
            double max = MaxSwitchValue(id);
            if ((value < min) || (value > max))
            {
                tl.LogMessage(message,
                    string.Format("Value {1} for Switch {0} is out of the allowed range {2} to {3}", id, value, min,
                        max));
                throw new ASCOM.InvalidValueException(message, value.ToString(),
                    string.Format("Switch({0}) range {1} to {2}", id, min, max));
            }
        }

        /// <summary>
        /// If the device is not connected, this function throws an ASCOM.NotConnectedException;
        /// to be used in those properties and methods that require connection before they can be used.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="ASCOM.NotConnectedException"></exception>
        private void CheckConnected(string message)
        {
            // Tests only the shared link flag, not this client's hub registration, so a client
            // that never set Connected passes once any other client has connected.
            if (!SharedResources.PerseusConnected)
            {
                throw new ASCOM.NotConnectedException(message);
            }
        }

        #endregion Private Methods

        #region Profile handeling

        internal void ReadProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Switch";
                // The stored text goes through Convert.ToBoolean, so anything other than "True" or
                // "False" (any case) throws FormatException and the constructor fails.
                traceState = Convert.ToBoolean(driverProfile.GetValue(this.SdriverID, traceStateProfileName, String.Empty, traceStateDefault));
            }
        }

        /// <summary>
        /// Write the device configuration to the  ASCOM  Profile store
        /// </summary>
        internal void WriteProfile()
        {
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Switch";
                // bool.ToString writes "True" or "False", which ReadProfile parses back.
                driverProfile.WriteValue(this.SdriverID, traceStateProfileName, traceState.ToString());
            }
        }

        #endregion Profile handeling

    }

}
