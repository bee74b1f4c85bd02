/*
 * Tests how the G3 code copes with noisy input and failing links, using fake ports and channels.
 * The reply parser is fed echoes, noise, interrupted replies and unfinished replies. The serial
 * channel is checked for its probe on open and for joining split chunks into lines. The binder is
 * checked for its conversions and fallbacks, and the TCP channel for noticing a hang-up. The hub
 * is checked for pairing replies to commands by transaction id, and for failing on an error reply
 * or when no matching reply comes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Jalrobex.PerseusG3;
using Jalrobex.PerseusInterfaces;
using Xunit;

namespace Jalrobex.Tests
{
    public class G3FaultTests
    {
        [Fact]
        public void ParserKeepsWholeRepliesAndSkipsNoise()
        {
            var replies = new List<DeviceResponse>();
            var parser = new RxParserStateMachine(replies.Add);
            foreach (var line in new[]
            {
                "<P101GETSTA>", "!01", "Is Moving = 0", "no equals", "= 5", "Key =", "A=B = 5", "END",
                "!", "Nickname = P", "END",
                "!02", "Lost = 1", "!03", "Kept = 1", "END", "END", "!1", "X = 1",
            })
            {
                parser.ProcessIncomingLine(line);
            }

            // Three replies come out: id 1 (from !01 to END), the one opened by a bare "!" without
            // an id, and id 3. The reply begun by !02 is dropped when !03 starts before its END.
            // The stray END is ignored, and the reply opened by !1 never ends.
            Assert.Equal(3, replies.Count);
            Assert.Equal(1, replies[0].TransactionId);
            // "no equals", "= 5" and "Key =" are skipped, and "A=B = 5" is not split at its first
            // "=".
            Assert.Equal(new[] { "Is Moving", "A=B" }, replies[0].Keys);
            Assert.Equal("5", replies[0]["A=B"]);
            // RawPayload holds all seven lines from !01 through END, the skipped noise lines
            // included.
            Assert.Equal(7, replies[0].RawPayload.Count);
            Assert.Null(replies[1].TransactionId);
            Assert.Equal("P", replies[1]["Nickname"]);
            Assert.Equal(3, replies[2].TransactionId);
            Assert.Equal(new[] { "Kept" }, replies[2].Keys);
        }

        /// <summary>
        /// Hands out Waiting once through ReadExisting and records each Write, so a test can
        /// preload an answer or push data in with Receive.
        /// </summary>
        private sealed class FakeSerialPort : ISerialPort
        {
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public Parity Parity { get; set; }
            public int DataBits { get; set; }
            public StopBits StopBits { get; set; }
            public bool IsOpen { get; private set; }
            public string Waiting = "";
            public readonly List<string> Written = new List<string>();
            public event SerialDataReceivedEventHandler DataReceived;
            public void Open() { IsOpen = true; }
            public void Close() { IsOpen = false; }
            public void Write(string text) { Written.Add(text); }
            public string ReadExisting() { var text = Waiting; Waiting = ""; return text; }
            public void Dispose() { }

            public void Receive(string text)
            {
                Waiting = text;
                // SerialDataReceivedEventArgs has no public constructor, so it is built by
                // reflection.
                var args = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { SerialData.Chars }, null);
                DataReceived(this, args);
            }
        }

        [Fact]
        public void SerialChannelProbesOnOpenAndJoinsChunksIntoLines()
        {
            var silent = new FakeSerialPort();
            // With nothing waiting, the probe gets no answer, so Open throws a plain Exception and
            // closes the port again.
            Assert.Throws<Exception>(() => new SerialCommunicationChannel(new SerialDeviceEndpoint("/dev/ttyFAKE"), silent).Open());
            Assert.False(silent.IsOpen);

            // "!23" answers the probe, whose transaction id is characters 3 and 4 of
            // "<R123GETSTA>".
            var port = new FakeSerialPort { Waiting = "!23\nEND\n" };
            var channel = new SerialCommunicationChannel(PerseusDeviceEndpoint.FromConnectionString("/dev/ttyFAKE"), port);
            var lines = new List<string>();
            // The handler is attached before Open, yet the probe's reply lines never reach it:
            // Open consumes them itself.
            channel.DataReceived += (sender, e) => lines.AddRange(e.Lines);
            channel.Open();
            Assert.Equal(115200, port.BaudRate);
            Assert.Equal("<R123GETSTA>", port.Written[0]);

            // The chunks cut "!01" and "END" in two; the channel holds partial text until a
            // newline and drops the empty line.
            foreach (var chunk in new[] { "!0", "1\nA = 1\nEN", "D\n\nB = 2\n" })
            {
                port.Receive(chunk);
            }

            Assert.Equal(new[] { "!01", "A = 1", "END", "B = 2" }, lines);
        }

        /// <summary>
        /// Each default lets the test see whether binding wrote to that property.
        /// </summary>
        public class Record
        {
            [PerseusProtocolKeyName("On")] public bool On { get; set; }
            [PerseusProtocolKeyName("Off")] public bool Off { get; set; } = true;
            [PerseusProtocolKeyName("Count")] public int? Count { get; set; }
            [PerseusProtocolKeyName("Bad")] public int Bad { get; set; } = 7;
            [PerseusProtocolKeyName("Absent")] public string Absent { get; set; } = "kept";
            /// <summary>
            /// The attributes are listed in the order 3, 1, 2; the number, not the listing order,
            /// sets each item's place in the list.
            /// </summary>
            [PerseusProtocolKeyName("Third", 3), PerseusProtocolKeyName("First", 1), PerseusProtocolKeyName("Second", 2)]
            public List<int> Items { get; set; }
            [PerseusProtocolKeyName("Raw")] public int[] Raw { get; set; }
        }

        [Fact]
        public void BinderConvertsValuesAndLeavesDefaultsOnFailure()
        {
            var source = new Dictionary<string, string>
            {
                { "On", "1" }, { "Off", "0" }, { "Count", "5" }, { "Bad", "five" }, { "Third", "30" }, { "First", "10" }, { "Raw", "1" },
            };

            var record = source.BindProperties<Record>();

            Assert.True(record.On);
            Assert.False(record.Off);
            Assert.Equal(5, record.Count);
            // "five" is no int, so Bad keeps 7, and Absent has no key, so it keeps "kept".
            Assert.Equal(7, record.Bad);
            Assert.Equal("kept", record.Absent);
            // Items follow the order First, Second, Third; Second has no key, so the list holds
            // only 10 and 30.
            Assert.Equal(new[] { 10, 30 }, record.Items);
            // The int array stays null even though its key is present.
            Assert.Null(record.Raw);
        }

        [Fact]
        public void TcpChannelClosesWhenTheHubHangsUp()
        {
            var listener = new TcpListener(IPAddress.Parse("127.0.0.6"), TcpDeviceEndpoint.HubTcpPort);
            listener.Start();
            try
            {
                var channel = new TcpCommunicationChannel(new TcpDeviceEndpoint("127.0.0.6"));
                channel.Open();
                listener.AcceptSocket().Close();
                // Waits up to 2000 ms for the channel to notice the close.
                Assert.True(SpinWait.SpinUntil(() => !channel.IsOpen, 2000));
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// Send raises DataReceived before it returns, with the lines Reply builds from the
        /// command, so each reply arrives while the hub is still inside its send call.
        /// </summary>
        private sealed class LoopChannel : ICommunicationChannel
        {
            public Func<string, string[]> Reply;
            public bool IsOpen { get; private set; }
            public event EventHandler<DataReceivedEventArgs> DataReceived;
            public void Open() { IsOpen = true; }
            public void Close() { IsOpen = false; }
            public void Dispose() { }
            public void Send(string txData) { DataReceived(this, new DataReceivedEventArgs(Reply(txData))); }
        }

        [Fact]
        public void HubPairsRepliesByIdAndFailsOnErrorOrSilence()
        {
            var channel = new LoopChannel();
            var hub = new HubController(channel, new CyclicalTransactionIdGenerator(2));
            hub.Open();
            var device = new DeviceIdentifier("P", 1);
            DeviceTransaction completed = null;
            hub.TransactionCompleted += (sender, e) => completed = e.Transaction;

            // The reply first echoes the command, then gives "!" and the command's characters 3
            // and 4. For "<P101GETSTA>" (device P1, id 01) that is "!01".
            channel.Reply = tx => new[] { tx, "!" + tx.Substring(3, 2), "Current Port = 2", "END" };
            var first = hub.SendAndWaitForResponse(device, Protocol.CmdGetStatus, null);
            Assert.Equal("<P101GETSTA>", first.Command);
            Assert.Same(first, completed);
            Assert.True(first.Acknowledged);
            Assert.Equal("2", first.Response[Protocol.KeyCurrentPort]);

            completed = null;
            // An ERROR ID and ERROR TEXT reply ends in a CommunicationException carrying the text,
            // and TransactionCompleted is not raised.
            channel.Reply = tx => new[] { "!" + tx.Substring(3, 2), "ERROR ID = 4", "ERROR TEXT = Port busy", "END" };
            var error = Assert.Throws<CommunicationException>(() => hub.SendAndWaitForResponse(device, Protocol.CmdGoToPort, 2));
            Assert.Contains("Port busy", error.Message);
            Assert.Null(completed);

            // The fixed id 02 is expected not to match this third command, so the hub sees no
            // reply of its own and throws, again without raising TransactionCompleted.
            channel.Reply = tx => new[] { "!02", "END" };
            Assert.Throws<CommunicationException>(() => hub.SendAndWaitForResponse(device, Protocol.CmdGetStatus, null));
            Assert.Null(completed);
        }
    }
}
