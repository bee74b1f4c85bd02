using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PerseusFirmwareTool.Tests
{
    /// <summary>
    /// The tool's upload and factory reset through Firmware_Upgrade_Assistant opened on the G3 stand-in's port,
    /// as Program.Main opens it with a COM port argument; its message boxes are answered as a user answers them.
    /// </summary>
    public class FirmwareJobTests
    {
        const string G3Port = "/dev/ttyUSB1";

        [Fact]
        public void UploadWritesTheAutoDownloadedHexFileThroughTheBootloader()
        {
            var relay = RelayToUpdateServer();
            try
            {
                var tool = Open();
                Click(tool, "AutoDownloadBtn");
                WaitFor(() => On(tool, () => Find(tool, "UploadNowBtn").Enabled), 10);

                Click(tool, "UploadNowBtn");
                Answer("Bootloader", DialogResult.OK, 10);
                Answer("Upload Complete", DialogResult.OK, 30);

                string log = On(tool, () => Find(tool, "txtInfo").Text);
                tool.Invoke(new Action(tool.Close));
                Assert.Contains("Hex-file successfully parsed", log);
                Assert.Matches(new Regex(@"Found the bootloader\s+Wrote [1-9]\d* rows"), log);
                Assert.Contains("Temporary hex file removed", log);
            }
            finally
            {
                relay.Stop();
            }
            Assert.Contains("Current Port = ", Ask("<P101GETSTA>")); // the firmware runs again
        }

        [Fact]
        public async Task AutoDownloadStopsWhenTheUserSaysNo()
        {
            // The device already runs 3.2.1, the latest version; the form looks it up as it opens, and again
            // for the download. The user answers No.
            const string latest = "version=3.2.1\nfile=Perseus V3.2.1.hex\n";
            var served = NewVersionCheckerTests.ServeOnce(latest);
            var tool = Open();
            await served;
            served = NewVersionCheckerTests.ServeOnce(latest);
            Click(tool, "AutoDownloadBtn");
            await served;
            var download = NewVersionCheckerTests.ServeOnce("");
            Answer("Warning", DialogResult.No, 10);
            WaitFor(() => tool.IsDisposed, 10);
            Assert.False(download.Wait(2000));
            new WebClient().DownloadString("http://127.0.0.7:18431/"); // ends the server that nothing asked
        }

        [Fact]
        public void FactoryResetLeavesTheSelectorOnPort1()
        {
            Ask("<P101GOPORT3>");
            Assert.Contains("Current Port = 3", Ask("<P102GETSTA>"));

            var tool = Open();
            var ports = (ComboBox)Find(tool, "comboBoxComPort");

            // On a port that is gone the reset says so, and the form stays open for another try.
            tool.Invoke(new Action(() => ports.SelectedIndex = ports.Items.Add("/dev/ttyGONE")));
            Click(tool, "FactoryReset");
            Answer("Factory Reset", DialogResult.Yes, 10);
            Answer("Factory Reset Error", DialogResult.OK, 10);
            Assert.False(tool.IsDisposed);

            tool.Invoke(new Action(() => ports.SelectedItem = G3Port));
            Click(tool, "FactoryReset");
            Answer("Factory Reset", DialogResult.Yes, 10);
            Answer("", DialogResult.OK, 20); // "Reset complete."
            WaitFor(() => tool.IsDisposed, 10);

            Assert.Contains("Current Port = 1", Ask("<P103GETSTA>"));
        }

        // Mono's Windows Forms posts completions (the download's) to the thread that first ran a form, so every
        // form of these tests runs on that one UI thread, one after the other, as Program.Main runs it.
        static readonly BlockingCollection<Func<Form>> starts = new BlockingCollection<Func<Form>>();

        static FirmwareJobTests()
        {
            var ui = new Thread(() => { foreach (var start in starts.GetConsumingEnumerable()) Application.Run(start()); }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        // Opens the tool on the G3 device's port and waits until it has found the device.
        static Form Open()
        {
            Form tool = null;
            starts.Add(() => tool = new Firmware_Upgrade_Assistant(G3Port));
            WaitFor(() => tool != null && tool.IsHandleCreated && On(tool, () => Find(tool, "comboBoxMode").Text) == "Perseus_G3", 20);
            return tool;
        }

        static Control Find(Form form, string name) => form.Controls.Find(name, true)[0];

        static T On<T>(Form form, Func<T> read) => (T)form.Invoke(read);

        static void Click(Form form, string button) =>
            form.BeginInvoke(new Action(() => ((Button)Find(form, button)).PerformClick()));

        // Mono shows a message box as a form of its own, captioned as MessageBox.Show was given.
        static void Answer(string caption, DialogResult answer, int seconds)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f =>
                f.GetType().Name == "MessageBoxForm" && f.Text == caption && f.Visible)) != null, seconds);
            box.Invoke(new Action(() => box.DialogResult = answer));
        }

        static void WaitFor(Func<bool> condition, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end && !condition()) Thread.Sleep(50);
            Assert.True(condition());
        }

        // Sends one framed command to the G3 stand-in's serial port and gives back its reply up to END.
        static string Ask(string command)
        {
            using (var port = new SerialPort(G3Port, 115200) { ReadTimeout = 2000, NewLine = "\n" })
            {
                port.Open();
                port.DiscardInBuffer();
                port.Write(command);
                string reply = "", line;
                while ((line = port.ReadLine().Trim()) != "END") reply += line + "\n";
                return reply;
            }
        }

        // This assembly's configuration names 127.0.0.7:18431, where NewVersionCheckerTests serve their own
        // records; the upload reaches the update server stand-in (127.0.0.1:8431, served by build-and-test.sh)
        // through this relay at that address.
        static TcpListener RelayToUpdateServer()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.7"), 18431);
            listener.Start();
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var client = await listener.AcceptTcpClientAsync();
                        var server = new TcpClient("127.0.0.1", 8431);
                        _ = Task.WhenAny(client.GetStream().CopyToAsync(server.GetStream()), server.GetStream().CopyToAsync(client.GetStream()))
                            .ContinueWith(t => { client.Close(); server.Close(); });
                    }
                }
                catch (Exception) { } // stopped
            });
            return listener;
        }
    }
}
