/*
 * Runs the PerseusG3 driver over TCP against FakeHub. FakeHub is a loopback listener that parses
 * each framed command and replies through a delegate. Device is that delegate here. It reads and
 * changes the test's own fields, so a command such as GOPORT changes what a later GETSTA reports,
 * and failVerb turns any one verb into an error reply. Each test puts its hub on a different
 * loopback address, so the hubs and the drivers aimed at them stay apart even on the same port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Jalrobex.PerseusG3;
using Xunit;

namespace Jalrobex.Tests
{
    /// <summary>
    /// A hub on its own loopback address at the hub's TCP port, answering framed commands with
    /// "!NN", the lines that answer gives (none when it gives null) and "END".
    /// </summary>
    internal sealed class FakeHub : IDisposable
    {
        /// <summary>
        /// Groups are the device id, a two-digit number that the reply echoes, a six-letter verb
        /// and the payload; "&lt;P101GOPORT3&gt;" gives P1, 01, GOPORT and 3.
        /// </summary>
        private static readonly Regex Frame = new Regex(@"<(\w\d)(\d\d)([A-Z]{6})([^>]*)>");
        private readonly TcpListener listener;
        private readonly Func<string, string, string, string> answer;

        public FakeHub(string address, Func<string, string, string, string> answer)
        {
            this.answer = answer;
            listener = new TcpListener(IPAddress.Parse(address), TcpDeviceEndpoint.HubTcpPort);
            // Lets a hub bind the port again right after an earlier hub on the same address has
            // closed.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            // A background thread, so a hub left running does not keep the process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                // Leaves only when Dispose stops the listener and AcceptTcpClient throws, which
                // the outer catch absorbs.
                while (true)
                {
                    // Serves one client at a time: the next connection is accepted only after this
                    // one closes.
                    using (var client = listener.AcceptTcpClient())
                    {
                        // A dropped connection ends only this client, and the accept loop goes on.
                        try { Talk(client.GetStream()); } catch (IOException) { }
                    }
                }
            }
            catch (Exception) { } // stopped
        }

        private void Talk(NetworkStream stream)
        {
            var buffer = new byte[256];
            // Bytes pile up here across reads, so a frame split over two reads is matched once its
            // closing bracket arrives.
            var text = "";
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                text += Encoding.ASCII.GetString(buffer, 0, n);
                // Matches again after each answer, since one read can carry several frames.
                for (var m = Frame.Match(text); m.Success; m = Frame.Match(text))
                {
                    // Cuts off everything up to the end of the match, including any bytes before
                    // it that fit no frame.
                    text = text.Substring(m.Index + m.Length);
                    var body = answer(m.Groups[1].Value, m.Groups[3].Value, m.Groups[4].Value);
                    // A null body sends nothing at all, so the driver waits in vain for "!NN".
                    if (body == null) continue;
                    // For "<P101GOPORT3>" with an empty body the reply is "!01\nEND\n"; bodies end
                    // each line with "\n", so END starts its own line.
                    var reply = Encoding.ASCII.GetBytes("!" + m.Groups[2].Value + "\n" + body + "END\n");
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        public void Dispose() { listener.Stop(); }
    }

    public class G3Tests
    {
        /// <summary>
        /// xUnit makes a new G3Tests per test, so each test starts from these values; failVerb
        /// starts null and so matches no verb.
        /// </summary>
        private int port = 1, led = 75;
        private bool homed;
        private string ip = "192.168.0.20", mask = "255.255.255.0", gateway = "192.168.0.1", dhcp = "0", failVerb;

        /// <summary>
        /// Switches on device plus verb, so "P1" and "GOPORT" give "P1GOPORT".
        /// </summary>
        private string Device(string device, string verb, string payload)
        {
            // Checked before the switch, so it can make any verb fail, known ones included.
            if (verb == failVerb) return "ERROR ID = 9\nERROR TEXT = Cannot " + verb + "\n";
            switch (device + verb)
            {
                case "P1GETDNN": return "Nickname = Perseus\n";
                case "H1GETCFG": return "Serial Number = PH0042\nFirmware Version = 3.2.1\n";
                case "P1GETCFG": return "LED Brightness = " + led + "\nNickname = Perseus\nMax Steps = 4000\n";
                case "P1GETSTA": return "Current Port = " + port + "\nIs Moving = 0\nIs Homed = " + (homed ? 1 : 0) + "\n";
                case "P1GOPORT": port = int.Parse(payload); return "";
                case "P1DOHOME": homed = true; return "";
                case "P1SETLED": led = int.Parse(payload); return "";
                case "H1GETHIP":
                    return "IP = 127.0.0.2\nMask = " + mask + "\nGateway = " + gateway + "\nPNS = 8.8.8.8\nSNS = 8.8.4.4\nDef. IP = " + ip +
                        "\nDef. Mask = " + mask + "\nDHCP = " + dhcp + "\nNetBIOS = PERSEUS\nMAC = 00:04:A3:00:00:01\n";
                case "H1SETSIP": ip = payload; return "";
                case "H1SETHSM": mask = payload; return "";
                case "H1SETHSG": gateway = payload; return "";
                case "H1SETHSD": dhcp = payload; return "";
                case "H1SAVEIP": return "";
                // Restores ip and dhcp only; mask and gateway keep whatever was set last.
                case "H1SIPRST": ip = "192.168.0.20"; dhcp = "0"; return "";
                default: return "ERROR ID = 1\nERROR TEXT = Unknown command\n";
            }
        }

        [Fact]
        public void PerseusG3OverTcpDoesItsJobs()
        {
            using (new FakeHub("127.0.0.2", Device))
            {
                var perseus = new PerseusG3.PerseusG3("127.0.0.2");
                try
                {
                    perseus.Connected = true;
                    Assert.True(perseus.Connected);

                    object changedTo = null;
                    // The event's sender is the new port number, not the driver.
                    perseus.PortChanged += (sender, e) => changedTo = sender;
                    perseus.GoToPort(3);
                    Assert.Equal(3, changedTo);
                    Assert.Equal(3, perseus.PortChangeStack.Peek());
                    Assert.Equal(3, perseus.CurrentPortNumber);
                    Assert.False(perseus.IsMoving);

                    Assert.False(perseus.IsHomed);
                    perseus.Home();
                    Assert.True(perseus.IsHomed);

                    perseus.LEDsOn(false);
                    Assert.False(perseus.LEDOn);
                    perseus.LEDOn = true;
                    // The hub's brightness must read 75 again after the off and on round trip.
                    Assert.Equal(75, led);
                    Assert.True(perseus.LEDOn);

                    Assert.Equal("PH0042", perseus.SerialNumber);
                    Assert.Equal("3.2.1", perseus.FirmwareVersion);

                    var settings = perseus.CurrentIPSettings;
                    Assert.Equal(IPAddress.Parse("127.0.0.2"), settings.IP);
                    Assert.Equal(IPAddress.Parse("192.168.0.20"), settings.StaticIP);
                    Assert.False(settings.DHCP);
                    Assert.Equal("00:04:A3:00:00:01", settings.MAC);

                    perseus.ConfigureHubIPSettings(IPAddress.Parse("10.0.0.7"), IPAddress.Parse("255.0.0.0"), IPAddress.Parse("10.0.0.1"), true);
                    settings = perseus.CurrentIPSettings;
                    Assert.Equal(IPAddress.Parse("10.0.0.7"), settings.StaticIP);
                    Assert.Equal(IPAddress.Parse("255.0.0.0"), settings.StaticMask);
                    Assert.Equal(IPAddress.Parse("10.0.0.1"), settings.Gateway);
                    Assert.True(settings.DHCP);

                    perseus.ResetEthernet();
                    Assert.Equal(IPAddress.Parse("192.168.0.20"), perseus.CurrentIPSettings.StaticIP);

                    // Set last, so only this Home fails; the hub's ERROR TEXT must reach the
                    // exception's message.
                    failVerb = "DOHOME";
                    Assert.Contains("Cannot DOHOME", Assert.Throws<CommunicationException>(() => perseus.Home()).Message);
                }
                finally
                {
                    perseus.Connected = false;
                }
            }
        }

        [Fact]
        public void ADriverOnAnotherHubLeavesTheFirstAlone()
        {
            using (new FakeHub("127.0.0.4", Device))
            {
                var first = new PerseusG3.PerseusG3("127.0.0.4");
                try
                {
                    first.Connected = true;
                    var second = new PerseusG3.PerseusG3("127.0.0.5");
                    Assert.False(second.Connected);
                    Assert.Equal("3.2.1", first.FirmwareVersion);
                }
                finally
                {
                    first.Connected = false;
                }
            }
        }

        [Fact]
        public void ConnectingToAHubThatDoesNotAnswerFails()
        {
            // This hub accepts frames but never replies to any of them.
            using (new FakeHub("127.0.0.3", (device, verb, payload) => null))
            {
                var perseus = new PerseusG3.PerseusG3("127.0.0.3");
                try
                {
                    Assert.Throws<CommunicationException>(() => perseus.Connected = true);
                    Assert.False(perseus.Connected);
                    // A second attempt after the failed one throws the same way.
                    Assert.Throws<CommunicationException>(() => perseus.Connected = true);
                }
                finally
                {
                    perseus.Connected = false;
                }
            }
        }
    }
}
