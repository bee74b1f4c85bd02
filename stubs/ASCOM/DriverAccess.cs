// Stand-in for the ASCOM Platform's ASCOM.DriverAccess, which no registry serves. There is no COM
// here: Switch makes the driver class whose [ProgId] (or full name) is the ProgID, in this process,
// and calls it through ISwitchV2. Telescope and Focuser stand for the devices themselves: a plain
// simulated mount and focuser, one shared state per ProgID, as a local-server driver shares one
// device among its clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ASCOM.DeviceInterface;

namespace ASCOM.DriverAccess
{
    public class Switch : IDisposable
    {
        private readonly ISwitchV2 driver;

        public Switch(string switchId)
        {
            driver = (ISwitchV2)Activator.CreateInstance(FindDriver(switchId));
        }

        /// <summary>
        /// Looks in the loaded assemblies first, then in the .exe and .dll files beside this one
        /// (where it was loaded from, if it runs from a shadow copy).
        /// </summary>
        internal static Type FindDriver(string progId)
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(Switch).Assembly.CodeBase).LocalPath);
            var files = Directory.GetFiles(folder, "*.exe").Concat(Directory.GetFiles(folder, "*.dll"));
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf).FirstOrDefault(t => HasProgId(t, progId));
            foreach (var file in files)
            {
                if (type != null) break;
                try
                {
                    type = TypesOf(Assembly.LoadFrom(file)).FirstOrDefault(t => HasProgId(t, progId));
                }
                catch (BadImageFormatException) { }
                catch (FileLoadException) { }
            }
            if (type == null) throw new DriverException("No driver is registered for ProgID " + progId);
            return type;
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        private static bool HasProgId(Type type, string progId)
        {
            var attribute = type.GetCustomAttribute<ProgIdAttribute>();
            return type.IsClass && (attribute != null ? attribute.Value == progId : type.FullName == progId);
        }

        public bool Connected { get { return driver.Connected; } set { driver.Connected = value; } }
        public ArrayList SupportedActions => driver.SupportedActions;
        public string Action(string actionName, string actionParameters) => driver.Action(actionName, actionParameters);
        public void SetupDialog() => driver.SetupDialog();
        public short MaxSwitch => driver.MaxSwitch;
        public string GetSwitchName(short id) => driver.GetSwitchName(id);
        public void SetSwitchName(short id, string name) => driver.SetSwitchName(id, name);
        public string GetSwitchDescription(short id) => driver.GetSwitchDescription(id);
        public bool GetSwitch(short id) => driver.GetSwitch(id);
        public void SetSwitch(short id, bool state) => driver.SetSwitch(id, state);
        public double GetSwitchValue(short id) => driver.GetSwitchValue(id);
        public void SetSwitchValue(short id, double value) => driver.SetSwitchValue(id, value);
        public double MinSwitchValue(short id) => driver.MinSwitchValue(id);
        public double MaxSwitchValue(short id) => driver.MaxSwitchValue(id);
        public double SwitchStep(short id) => driver.SwitchStep(id);
        public void Dispose() => driver.Dispose();
    }

    /// <summary>
    /// A simulated mount: starts parked with tracking off at RA 12 h, Dec 0; slewing needs it
    /// unparked and tracking, and a slew arrives at its target at once (the async one too).
    /// </summary>
    public class Telescope : IDisposable
    {
        private class Mount { public bool Connected, AtPark = true, Tracking; public double RA = 12, Dec; }
        private static readonly Dictionary<string, Mount> mounts = new Dictionary<string, Mount>();
        private readonly Mount m;

        public Telescope(string telescopeId)
        {
            lock (mounts)
            {
                if (!mounts.TryGetValue(telescopeId, out m)) mounts[telescopeId] = m = new Mount();
            }
        }

        public bool Connected { get { return m.Connected; } set { m.Connected = value; } }
        public double RightAscension { get { Check(); return m.RA; } }
        public double Declination { get { Check(); return m.Dec; } }
        public bool CanPark => true;
        public bool AtPark { get { Check(); return m.AtPark; } }
        public void Unpark() { Check(); m.AtPark = false; }
        public bool CanSetTracking => true;
        public bool Tracking { get { Check(); return m.Tracking; } set { Check(); m.Tracking = value; } }
        public bool CanSlew => true;
        public bool CanSlewAsync => true;

        public void SlewToCoordinates(double rightAscension, double declination)
        {
            Check();
            if (m.AtPark) throw new InvalidOperationException("The mount is parked");
            if (!m.Tracking) throw new InvalidOperationException("Slewing to coordinates needs tracking on");
            if (rightAscension < 0 || rightAscension > 24) throw new InvalidValueException("SlewToCoordinates", rightAscension.ToString(), "0 to 24");
            if (declination < -90 || declination > 90) throw new InvalidValueException("SlewToCoordinates", declination.ToString(), "-90 to 90");
            lock (m) { m.RA = rightAscension; m.Dec = declination; }
        }

        public void SlewToCoordinatesAsync(double rightAscension, double declination)
        {
            SlewToCoordinates(rightAscension, declination);
        }

        public void Dispose() { }

        private void Check()
        {
            if (!m.Connected) throw new NotConnectedException("The telescope is not connected");
        }
    }

    /// <summary>
    /// A simulated absolute focuser: steps 0 to MaxStep, starting at the middle; a move arrives.
    /// Link is the older name of Connected.
    /// </summary>
    public class Focuser : IDisposable
    {
        private class Drive { public bool Connected; public int Position = 25000; }
        private static readonly Dictionary<string, Drive> drives = new Dictionary<string, Drive>();
        private readonly Drive d;

        public Focuser(string focuserId)
        {
            lock (drives)
            {
                if (!drives.TryGetValue(focuserId, out d)) drives[focuserId] = d = new Drive();
            }
        }

        public bool Connected { get { return d.Connected; } set { d.Connected = value; } }
        public bool Link { get { return Connected; } set { Connected = value; } }
        public int MaxStep => 50000;
        public int Position { get { Check(); return d.Position; } }

        public void Move(int position)
        {
            Check();
            if (position < 0 || position > MaxStep) throw new InvalidValueException("Move", position.ToString(), "0 to " + MaxStep);
            d.Position = position;
        }

        public void Dispose() { }

        private void Check()
        {
            if (!d.Connected) throw new NotConnectedException("The focuser is not connected");
        }
    }
}
