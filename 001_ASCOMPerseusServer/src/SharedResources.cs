/*
 * Holds the process-wide state that every hub client shares: one real ASCOM telescope driver and
 * one real focuser driver, built from ProgIDs stored in the ASCOM Profile, plus a Perseus
 * controller. The Connected setters connect a real device whenever any client asks for it, but
 * disconnect it only once that device's Hub reports that no client is still connected, and each
 * device has its own lock. Connecting Perseus subscribes PortChanged_Event. On a port change, that
 * handler shifts the focuser position and the telescope RA/Dec by the difference between the new
 * port's offsets and the offsets applied last. SlewTelescope and MoveFocuser range-check their
 * targets before driving the devices, and SetupDialog launches the separate settings executable
 * when it is not already running.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Diagnostics;
using ASCOM.Utilities;
using ASCOM.DriverAccess;
using ASCOM;
using Jalrobex;
using Jalrobex.PerseusController;

namespace ASCOM.PerseusServer
{
    public static class SharedResources
    {
        /// <summary>
        /// Profile keys under which the ProgID of the chosen telescope driver is read and written;
        /// the focuser pair below works the same way.
        /// </summary>
        private const string AADS_TELE_ID = "ASCOM.PerseusServer.Telescope";
        private const string TELE_ID_KEY = "TelescopeDriverID";
        private const string AADS_FOC_ID = "ASCOM.PerseusServer.Focuser";
        private const string FOC_ID_KEY = "FocuserDriverID";

        /// <summary>
        /// One hub per device type; each hub's client tracking decides when the shared real device
        /// may be disconnected.
        /// </summary>
        private static Hub FocuserHub;
        private static Hub TelescopeHub;
        private static Hub PerseusHub;
        public static Telescope RealTelescope { get; set; }
        public static Focuser RealFocuser { get; set; }
        /// <summary>
        /// Each device has a separate lock, so connecting one device does not wait on another;
        /// PortEventLock makes port-change events run one at a time.
        /// </summary>
        private static Object FocuserLock = new object();
        private static Object TelescopeLock = new object();
        private static Object PerseusLock = new object();
        private static Object PortEventLock = new object();
        /// <summary>
        /// Created by the static field initializer, which runs before the static constructor body
        /// below.
        /// </summary>
        public static Jalrobex.PerseusInterfaces.IPerseusController myPerseusController { get; private set; } = new PerseusController();

        /// <summary>
        /// Runs once, before the class is first used. The driver objects are built from the ProgIDs
        /// in the Profile at that moment, and the ProgId setters never rebuild them.
        /// </summary>
        static SharedResources()
        {
            EventLogger.LoggingLevel = TraceLevel.Verbose;
            EventLogger.LogInfo("Shared Resources class created");
            FocuserHub = new Hub("FOCUSER");
            TelescopeHub = new Hub("TELESCOPE");
            PerseusHub = new Hub("PERSEUS");
            RealTelescope = new Telescope(ProgIdTelescope);
            RealFocuser = new Focuser(ProgIdFocuser);
        }

        /// <summary>
        /// Normalises RA into 0 to 24 h. For example, -1.5 becomes (-1.5 + 24) % 24 = 22.5, and 25
        /// becomes (1 + 24) % 24 = 1. Dec is not wrapped.
        /// </summary>
        private static void SlewTelescope(double TargetRA, double TargetDec)
        {
            // An offset that carries RA past 0 h or 24 h wraps around.
            TargetRA = (TargetRA % 24 + 24) % 24;
            if (TargetRA > 24 || TargetRA < 0)
            {
                throw new ArgumentException("Invalid Right Ascension, RA is defined between 0 and 24. The input value was: " + TargetRA);
            }
            else if ((TargetDec > 90) || (TargetDec < -90))
            {
                throw new ArgumentException("Invalid Declination, Dec is defined between -90 and 90. The input value was: " + TargetDec);
            }
            else if (RealTelescope.Connected)
            {
                // Only an exact floating-point match of both coordinates skips the slew.
                if (RealTelescope.RightAscension == TargetRA && RealTelescope.Declination == TargetDec) return;

                // Unparks first and turns tracking on, where the driver supports each, before
                // issuing the slew.
                if (RealTelescope.CanPark && RealTelescope.AtPark)
                {
                    RealTelescope.Unpark();
                }

                if (RealTelescope.CanSetTracking && !RealTelescope.Tracking)
                {
                    RealTelescope.Tracking = true;
                }

                // The asynchronous slew is preferred. Otherwise the blocking slew runs on a
                // separate task, so the caller returns at once, and any exception from that slew
                // stays on the task instead of reaching the caller.
                if (RealTelescope.CanSlewAsync)
                {
                    RealTelescope.SlewToCoordinatesAsync(TargetRA, TargetDec);
                }
                else if (RealTelescope.CanSlew)
                {
                    Task SlewTask = new Task(() => RealTelescope.SlewToCoordinates(TargetRA, TargetDec));
                    SlewTask.Start();
                }
                else
                {
                    // Reached only when the driver supports neither slew call.
                    throw new ArgumentException("This program only works with Telescopes that implement SlewToCoordinates, SlewToCoordinatesAsyc, SlewToTarget or SlewToTargetAsync");
                }
            }

        }

        /// <summary>
        /// Starts PerseusSettings.exe from the folder of the running assembly, but only when no
        /// process with that name is found; an existing instance is left as it is. Any failure in
        /// the lookup or the start shows a message box instead of throwing.
        /// </summary>
        public static void SetupDialog()
        {
            Process[] settingsProcesses = null;
            try
            {
                settingsProcesses = Process.GetProcessesByName("PerseusSettings");
                if (settingsProcesses == null || settingsProcesses.Length == 0)
                {
                    var SettingsAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    SettingsAppPath = Path.Combine(SettingsAppPath, "PerseusSettings.exe");
                    Process SettingsProcess = new Process();
                    SettingsProcess.StartInfo.FileName = SettingsAppPath;
                    SettingsProcess.Start();
                }
            }
            catch
            {
                MessageBox.Show("Unable to start the setup dialog process. You can start it manually by running PerseusSettings.exe. This is found in the installation folder.");
            }
        }

        /// <summary>
        /// Subscribed in the PerseusConnected setter. The lock means overlapping events are handled
        /// one at a time.
        /// </summary>
        private static void PortChanged_Event(object sender, EventArgs e)
        {
            try
            {
                lock (PortEventLock)
                {
                    // Only the newest port number is acted on: the top of the stack is popped and
                    // the rest are cleared. For example, if 2 and then 3 were pushed, the handler
                    // moves to port 3 and drops 2.
                    if (myPerseusController.myPerseus.PortChangeStack.Count != 0)
                    {
                        int NewPort = myPerseusController.myPerseus.PortChangeStack.Pop();
                        myPerseusController.myPerseus.PortChangeStack.Clear();
                        // Builds the device status text for the log line only; it has no effect on
                        // the moves.
                        var focExists = RealFocuser != null ? " Focuser exists and " : "";
                        if (focExists.Length > 0)
                        {
                            if (RealFocuser.Connected)
                                focExists += " focuser is connected";
                            else
                                focExists += " focuser is not connected";
                        }

                        var telExists = RealTelescope != null ? " Telescope exists and " : "";
                        if (telExists.Length > 0)
                        {
                            if (RealTelescope.Connected)
                                telExists += " Telescope is connected";
                            else
                                telExists += " Telescope is not connected";
                        }
                        EventLogger.LogMessage("Port change detected, moving to port: " + NewPort + focExists + telExists, TraceLevel.Info);
                        // Ports 1 to 4 map to Port1 through Port4. Any other number changes
                        // nothing, but the stack has still been cleared.
                        switch (NewPort)
                        {
                            case 1:
                                if (RealFocuser != null && RealFocuser.Connected)
                                {
                                    // Removes the offset applied last and adds the new port's
                                    // offset. For example, Position 1000, LastFocuserOffset 50 and
                                    // a Port1 offset of 120 give 1000 - 50 + 120 = 1070.
                                    // LastFocuserOffset is updated only after MoveFocuser returns,
                                    // so if the move throws, the old offset stays recorded and the
                                    // telescope step below is skipped.
                                    var newPos = RealFocuser.Position - myPerseusController.LastFocuserOffset + myPerseusController.Port1.FocuserOffset;
                                    MoveFocuser(newPos);
                                    myPerseusController.LastFocuserOffset = myPerseusController.Port1.FocuserOffset;
                                }

                                if (RealTelescope != null && RealTelescope.Connected)
                                {
                                    // RA and Dec are shifted by the offset difference. RA wraps
                                    // around 24 h; a Dec outside its range throws, and the catch
                                    // below only logs it.
                                    SlewTelescope(RealTelescope.RightAscension - myPerseusController.LastRAOffset + myPerseusController.Port1.TelescopeOffset.RAOffset, RealTelescope.Declination - myPerseusController.LastDecOffset + myPerseusController.Port1.TelescopeOffset.DecOffset);
                                    // These lines are reached only if SlewTelescope does not
                                    // throw, so a rejected slew leaves the last RA and Dec offsets
                                    // unchanged.
                                    myPerseusController.LastRAOffset = myPerseusController.Port1.TelescopeOffset.RAOffset;
                                    myPerseusController.LastDecOffset = myPerseusController.Port1.TelescopeOffset.DecOffset;
                                }
                                break;
                            // Cases 2 to 4 repeat the case 1 steps, using the offsets of their own
                            // port.
                            case 2:
                                if (RealFocuser != null && RealFocuser.Connected)
                                {
                                    var newPos = RealFocuser.Position - myPerseusController.LastFocuserOffset + myPerseusController.Port2.FocuserOffset;
                                    MoveFocuser(newPos);
                                    myPerseusController.LastFocuserOffset = myPerseusController.Port2.FocuserOffset;
                                }

                                if (RealTelescope != null && RealTelescope.Connected)
                                {
                                    SlewTelescope(RealTelescope.RightAscension - myPerseusController.LastRAOffset + myPerseusController.Port2.TelescopeOffset.RAOffset, RealTelescope.Declination - myPerseusController.LastDecOffset + myPerseusController.Port2.TelescopeOffset.DecOffset);
                                    myPerseusController.LastRAOffset = myPerseusController.Port2.TelescopeOffset.RAOffset;
                                    myPerseusController.LastDecOffset = myPerseusController.Port2.TelescopeOffset.DecOffset;
                                }
                                break;
                            case 3:
                                if (RealFocuser != null && RealFocuser.Connected)
                                {
                                    var newPos = RealFocuser.Position - myPerseusController.LastFocuserOffset + myPerseusController.Port3.FocuserOffset;
                                    MoveFocuser(newPos);
                                    myPerseusController.LastFocuserOffset = myPerseusController.Port3.FocuserOffset;
                                }

                                if (RealTelescope != null && RealTelescope.Connected)
                                {
                                    SlewTelescope(RealTelescope.RightAscension - myPerseusController.LastRAOffset + myPerseusController.Port3.TelescopeOffset.RAOffset, RealTelescope.Declination - myPerseusController.LastDecOffset + myPerseusController.Port3.TelescopeOffset.DecOffset);
                                    myPerseusController.LastRAOffset = myPerseusController.Port3.TelescopeOffset.RAOffset;
                                    myPerseusController.LastDecOffset = myPerseusController.Port3.TelescopeOffset.DecOffset;
                                }
                                break;
                            case 4:
                                if (RealFocuser != null && RealFocuser.Connected)
                                {
                                    var newPos = RealFocuser.Position - myPerseusController.LastFocuserOffset + myPerseusController.Port4.FocuserOffset;
                                    MoveFocuser(newPos);
                                    myPerseusController.LastFocuserOffset = myPerseusController.Port4.FocuserOffset;
                                }

                                if (RealTelescope != null && RealTelescope.Connected)
                                {
                                    SlewTelescope(RealTelescope.RightAscension - myPerseusController.LastRAOffset + myPerseusController.Port4.TelescopeOffset.RAOffset, RealTelescope.Declination - myPerseusController.LastDecOffset + myPerseusController.Port4.TelescopeOffset.DecOffset);
                                    myPerseusController.LastRAOffset = myPerseusController.Port4.TelescopeOffset.RAOffset;
                                    myPerseusController.LastDecOffset = myPerseusController.Port4.TelescopeOffset.DecOffset;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception from the handler is logged here, so none reaches the code that
                // raised PortChanged.
                EventLogger.LogMessage(ex);
            }

        }

        /// <summary>
        /// Clamps the target into 0 to MaxStep before moving. For example, -30 becomes 0, and with
        /// a MaxStep of 10000, 10500 becomes 10000.
        /// </summary>
        private static void MoveFocuser(int position)
        {
            if (position < 0)
            {
                position = 0;
            }
            if (position > RealFocuser.MaxStep)
            {
                position = RealFocuser.MaxStep;
            }
            RealFocuser.Move(position);
        }

        /// <summary>
        /// Read-only access to the hubs created in the static constructor.
        /// </summary>
        public static Hub myFocuserHub
        {
            get
            {
                return FocuserHub;
            }
        }

        public static Hub myTelescopeHub
        {
            get
            {
                return TelescopeHub;
            }
        }

        public static Hub myPerseusHub
        {
            get
            {
                return PerseusHub;
            }
        }

        /// <summary>
        /// Returns true only when the given hub lists UniqueId as connected and the real focuser is
        /// connected, whichever hub is passed in.
        /// </summary>
        public static bool GetConnected(Hub hub, string UniqueId)
        {
            if (hub.IsClientConnected(UniqueId) && RealFocuser.Connected)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reports the hub's own flag for whether any client is still connected.
        /// </summary>
        public static bool isAClientConnected(Hub hub)
        {
            return hub.aClientIsStillConnected;
        }

        /// <summary>
        /// A true value connects the real focuser if it is not already connected. A false value
        /// disconnects it only when no client of FocuserHub is still connected, so the hub must
        /// already have dropped the client that is leaving.
        /// </summary>
        public static bool FocuserConnected
        {
            set
            {
                lock (FocuserLock)
                {
                    if (value)
                    {
                        if (!RealFocuser.Connected)
                        {
                            RealFocuser.Connected = true;
                        }

                    }
                    else if (!FocuserHub.aClientIsStillConnected)
                    {
                        RealFocuser.Connected = false;
                    }
                }

            }
            // Reports the state of the shared driver, not the connection of any single client.
            get
            {
                return RealFocuser.Connected;
            }
        }

        /// <summary>
        /// Follows the same rules as FocuserConnected, but for the telescope and TelescopeHub.
        /// </summary>
        public static bool TelescopeConnected
        {
            set
            {
                lock (TelescopeLock)
                {
                    if (value)
                    {
                        if (!RealTelescope.Connected)
                        {
                            RealTelescope.Connected = true;
                        }

                    }
                    else if (!TelescopeHub.aClientIsStillConnected)
                    {
                        RealTelescope.Connected = false;
                    }
                }

            }
            get
            {
                return RealTelescope.Connected;
            }
        }

        /// <summary>
        /// A true value reloads the controller when it has no Perseus device. The handler is
        /// attached only on a change from disconnected to connected, so repeated connects do not
        /// subscribe it twice. It is also attached before Connected is set.
        /// </summary>
        public static bool PerseusConnected
        {
            set
            {
                lock (PerseusLock)
                {
                    if (value)
                    {
                        if (myPerseusController.myPerseus == null) myPerseusController.Reload();
                        if (!myPerseusController.myPerseus.Connected)
                        {
                            myPerseusController.myPerseus.PortChanged += PortChanged_Event;
                            myPerseusController.myPerseus.Connected = true;
                        }
                    }
                    else if ((!PerseusHub.aClientIsStillConnected))
                    {
                        // Returning here leaves the lock block early; with no device, there is
                        // nothing to detach.
                        if (myPerseusController.myPerseus == null) return;
                        myPerseusController.myPerseus.PortChanged -= PortChanged_Event;
                        myPerseusController.myPerseus.Connected = false;
                    }
                }
            }
            get
            {
                // Reads false, not throwing, when the controller has no Perseus device.
                if (myPerseusController.myPerseus == null) return false;
                return myPerseusController.myPerseus.Connected;
            }
        }
        /// <summary>
        /// Reads the ProgID from the Profile under this server's telescope entry, falling back to
        /// ScopeSim.Telescope when no value is stored. The Profile object is disposed after each
        /// access.
        /// </summary>
        public static string ProgIdTelescope
        {
            get
            {
                using (var driverProfile = new Profile(true) { DeviceType = "Telescope" })
                    return driverProfile.GetValue(AADS_TELE_ID, TELE_ID_KEY, string.Empty, "ScopeSim.Telescope");
            }
            set
            {
                // Writing a new ProgID only updates the Profile; RealTelescope keeps the driver it
                // was built with.
                using (var driverProfile = new Profile(true) { DeviceType = "Telescope" })
                    driverProfile.WriteValue(AADS_TELE_ID, TELE_ID_KEY, value);
            }
        }

        /// <summary>
        /// Returns the COM ProgID of the selected focuser ASCOM driver from the ASCOM Profile.
        /// Writes the COM ProgID of the selected focuser ASCOM driver.
        /// </summary>
        public static string ProgIdFocuser
        {
            // Falls back to ASCOM.Simulator.Focuser when no value is stored. As with the
            // telescope, the setter does not rebuild RealFocuser.
            get
            {
                using (var driverProfile = new Profile(true) { DeviceType = "Focuser" })
                    return driverProfile.GetValue(AADS_FOC_ID, FOC_ID_KEY, string.Empty, "ASCOM.Simulator.Focuser");
            }
            set
            {
                using (var driverProfile = new Profile(true) { DeviceType = "Focuser" })
                    driverProfile.WriteValue(AADS_FOC_ID, FOC_ID_KEY, value);
            }
        }


    }
}
