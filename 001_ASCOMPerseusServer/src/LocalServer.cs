// The start of PerseusServer.exe, the COM local server that serves the Perseus Switch driver.
// On Windows, Main registers a class factory with COM for each served class (the classes marked
// [ServedClassName]) and runs a message loop until the last served object and the last lock are
// gone; /regserver and /unregserver write or remove the classes' COM registrations.
// Under Mono there is no COM: CoRegisterClassObject (ole32) is not there, so Main says so and ends
// with exit code 1 (/regserver and /unregserver write to Mono's own registry store). Clients here
// reach the driver through the ASCOM.DriverAccess stand-in, which makes it in their own process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Jalrobex;

namespace ASCOM.PerseusServer
{
    public static class LocalServer
    {
        private const uint WM_QUIT = 0x0012;
        private static int objects;
        private static int locks;
        private static uint mainThreadId;

        [STAThread]
        public static int Main(string[] args)
        {
            var served = typeof(LocalServer).Assembly.GetTypes().Where(t => t.IsDefined(typeof(ServedClassNameAttribute), false)).ToList();
            string command = args.Length > 0 ? args[0].TrimStart('/', '-').ToLowerInvariant() : string.Empty;
            if (command == "regserver" || command == "unregserver")
            {
                served.ForEach(t => Register(t, command == "regserver"));
                return 0;
            }

            var factories = new List<ClassFactory>();
            try
            {
                foreach (var type in served)
                {
                    var factory = new ClassFactory(type);
                    factory.Register();
                    factories.Add(factory);
                }
                Marshal.ThrowExceptionForHR(CoResumeClassObjects());
                mainThreadId = GetCurrentThreadId();
                // Served objects are counted down by their finalizers: collect now and then so the
                // server sees its clients go.
                using (new System.Threading.Timer(s => GC.Collect(), null, 10000, 10000))
                {
                    Application.Run();
                }
                return 0;
            }
            catch (DllNotFoundException e)
            {
                Console.Error.WriteLine("PerseusServer: COM is not available on this system (" + e.Message + ").");
                EventLogger.LogError("PerseusServer cannot register its class factories: " + e.Message);
                return 1;
            }
            finally
            {
                factories.ForEach(f => f.Revoke());
            }
        }

        internal static void CountObject() { Interlocked.Increment(ref objects); }

        internal static void UncountObject() { Interlocked.Decrement(ref objects); ExitIf(); }

        internal static void Lock() { Interlocked.Increment(ref locks); }

        internal static void Unlock() { Interlocked.Decrement(ref locks); ExitIf(); }

        /// <summary>
        /// Ends the message loop of a running server once no object and no lock is left.
        /// </summary>
        private static void ExitIf()
        {
            if (mainThreadId != 0 && objects <= 0 && locks <= 0)
            {
                PostThreadMessage(mainThreadId, WM_QUIT, UIntPtr.Zero, IntPtr.Zero);
            }
        }

        private static void Register(Type type, bool register)
        {
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            string progId = Marshal.GenerateProgIdForType(type);
            string name = type.GetCustomAttribute<ServedClassNameAttribute>().DisplayName;
            if (!register)
            {
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + clsid, false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
                return;
            }
            using (var key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + clsid))
            {
                key.SetValue(null, name);
                using (var server = key.CreateSubKey("LocalServer32")) server.SetValue(null, Assembly.GetExecutingAssembly().Location);
                using (var id = key.CreateSubKey("ProgId")) id.SetValue(null, progId);
            }
            using (var key = Registry.ClassesRoot.CreateSubKey(progId))
            {
                key.SetValue(null, name);
                using (var id = key.CreateSubKey("CLSID")) id.SetValue(null, clsid);
            }
        }

        [DllImport("ole32.dll")]
        private static extern int CoResumeClassObjects();

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool PostThreadMessage(uint idThread, uint msg, UIntPtr wParam, IntPtr lParam);
    }
}
