using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ASCOM.PerseusServer;
using Jalrobex.PerseusInterfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerseusServer.Tests
{
    /// <summary>
    /// Makes the Perseus Switch as an ASCOM client does, against the device stand-ins (G2 on
    /// /dev/ttyUSB0, G3 on 127.0.0.1), and disconnects and releases every client after each test.
    /// </summary>
    public abstract class SwitchClientBase : IDisposable
    {
        protected const string G2 = "/dev/ttyUSB0", G3 = "127.0.0.1";
        private readonly List<ASCOM.DriverAccess.Switch> clients = new List<ASCOM.DriverAccess.Switch>();

        // The server's assembly is loaded as this test assembly references it before any driver
        // is looked up, so that the tests and the drivers share one SharedResources.
        static SwitchClientBase() { Assert.NotNull(typeof(SharedResources).Assembly); }

        protected static IPerseusController Controller => SharedResources.myPerseusController;

        protected ASCOM.DriverAccess.Switch NewClient()
        {
            var client = new ASCOM.DriverAccess.Switch("ASCOM.PerseusServer.Switch");
            clients.Add(client);
            return client;
        }

        protected ASCOM.DriverAccess.Switch Connect(string connectionString)
        {
            var client = NewClient();
            client.Action("SetConnectionString", connectionString);
            client.Connected = true;
            return client;
        }

        /// <summary>
        /// Sets every port's offsets and the last applied ones to zero, then the given port's.
        /// </summary>
        protected static void OnlyPortOffsets(Port port, int focuser, double ra, double dec)
        {
            foreach (var each in new[] { Controller.Port1, Controller.Port2, Controller.Port3, Controller.Port4 })
            {
                each.FocuserOffset = 0;
                each.TelescopeOffset = new Port.TelescopeOffsets(0, 0);
            }
            port.FocuserOffset = focuser;
            port.TelescopeOffset = new Port.TelescopeOffsets(ra, dec);
            Controller.LastFocuserOffset = 0;
            Controller.LastRAOffset = Controller.LastDecOffset = 0;
        }

        protected static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Runs a call that shows a modal form on its own thread, hands the form to `use` on the
        /// form's thread once it is open, and waits for the call to return.
        /// </summary>
        protected static void WithDialog(Action call, Func<Form, bool> match, Action<Form> use)
        {
            Exception failure = null;
            var thread = new Thread(() => { try { call(); } catch (Exception e) { failure = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Form form = null;
            WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(match)) != null && form.Visible);
            form.Invoke(new Action(() => use(form)));
            Assert.True(thread.Join(5000));
            Assert.Null(failure);
        }

        public void Dispose()
        {
            foreach (var client in clients)
            {
                try { client.Connected = false; } catch (Exception) { }
                client.Dispose();
            }
        }
    }
}
