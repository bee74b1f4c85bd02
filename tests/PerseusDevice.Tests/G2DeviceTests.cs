/*
 * Drives the G2 device in three ways on serial device paths. The first is PerseusController, which
 * picks the driver from the connection string. The second is the PerseusG2 driver alone, and the
 * third is PerseusIdentifier's probe. Some tests also open the device path directly to set its
 * state by hand, before or during a driver's session, so the tests share the same devices and run
 * one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Threading;
using Jalrobex.PerseusController;
using Jalrobex.PerseusInterfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerseusDevice.Tests
{
    /// <summary>
    /// Runs against the device stand-ins (stubs/device/start, with LD_PRELOAD=stubs/device/ptyfix.so):
    /// the G2 device on /dev/ttyUSB0, the G3 device on /dev/ttyUSB1, nothing answering on /dev/ttyUSB2.
    /// </summary>
    public class G2DeviceTests
    {
        const string G2Port = "/dev/ttyUSB0", G3Port = "/dev/ttyUSB1", SilentPort = "/dev/ttyUSB2";

        [Fact]
        public void ControllerDrivesTheG2Device()
        {
            // The device starts at port 4, as if turned by hand before the driver connects.
            using (var port = new SerialPort(G2Port, 19200) { ReadTimeout = 2000 })
            {
                port.Open();
                port.WriteLine("RP0004");
                // The device confirms the position with "P=4"; the using closes the port before
                // the driver opens it.
                Assert.Equal("P=4", port.ReadLine());
            }

            var controller = new PerseusController();
            // Kept so the finally can put the controller back as it was.
            var savedConnection = controller.ConnectionString;
            try
            {
                controller.ConnectionString = G2Port;
                var perseus = controller.myPerseus;
                Assert.Equal(PerseusTypes.PerseusG2, perseus.PerseusType);
                // Port changes arrive on the timer's thread; the collection lets the test thread
                // wait for each one with a time limit.
                var changes = new BlockingCollection<int>();
                perseus.PortChanged += (sender, e) => changes.Add((int)sender);

                perseus.Connected = true;
                Assert.True(perseus.Connected);
                Assert.StartsWith("V=", perseus.FirmwareVersion);

                // The timer's poll finds the device at port 4 and reports the change.
                Assert.True(changes.TryTake(out int polled, 3000));
                Assert.Equal(4, polled);
                Assert.Equal(4, perseus.CurrentPortNumber);
                // The controller's CurrentPort follows the driver's port number.
                Assert.Same(controller.Port4, controller.CurrentPort);

                perseus.GoToPort(2);
                Assert.True(changes.TryTake(out int moved, 2000));
                Assert.Equal(2, moved);
                Assert.Equal(2, perseus.PortChangeStack.Peek());
                Assert.Equal(2, perseus.CurrentPortNumber);
                Assert.False(perseus.IsMoving);
                perseus.GoToPort(2); // the port already selected
                // Selecting the port already selected starts no move.
                Assert.False(perseus.IsMoving);

                perseus.LEDsOn(false);
                perseus.LEDsOn(true);
                Assert.True(SpinWait.SpinUntil(() => !perseus.IsMoving, 2000));

                // Home is sent only to board 3, which the stand-in reports; homing ends at port 1.
                perseus.Home();
                // Read straight after Home returns, so Home has finished the move by then.
                Assert.Equal(1, perseus.CurrentPortNumber);
                Assert.True(perseus.IsHomed);

                perseus.Connected = false;
                Assert.False(perseus.Connected);
                // After disconnecting, the controller's current port is Port1 again.
                Assert.Same(controller.Port1, controller.CurrentPort);
            }
            finally
            {
                // A connection string that names no usable port throws
                // PlatformNotSupportedException, as Job4 in SwitchJobTests shows, and the restore
                // lets that pass.
                try { controller.ConnectionString = savedConnection; } catch (PlatformNotSupportedException) { }
            }
        }

        [Fact]
        public void PollingGoesOnAfterAMoveThatGetsNoReply()
        {
            var perseus = new Jalrobex.PerseusG2.PerseusG2(G2Port);
            perseus.Connected = true;
            try
            {
                perseus.GoToPort(2);
                using (var port = new SerialPort(G2Port, 19200))
                {
                    port.Open();
                    port.WriteLine("RB0000"); // the device's bootloader answers no move
                    Thread.Sleep(500);
                    // With no reply the move times out instead of blocking.
                    Assert.Throws<TimeoutException>(() => perseus.GoToPort(3));
                    port.WriteLine("RUN");
                    Thread.Sleep(200);
                    port.WriteLine("RP0004"); // turned by hand
                }

                // Polling must carry on after that timeout and pick up the move by hand within
                // eight seconds.
                Assert.True(SpinWait.SpinUntil(() => perseus.CurrentPortNumber == 4, 8000));
            }
            finally
            {
                perseus.Connected = false;
            }
        }

        [Fact]
        public void ConnectingToAPortWhereNothingAnswersFails()
        {
            var perseus = new Jalrobex.PerseusG2.PerseusG2(SilentPort);
            // The failure is ASCOM's NotConnectedException, and Connected stays false.
            Assert.Throws<ASCOM.NotConnectedException>(() => perseus.Connected = true);
            Assert.False(perseus.Connected);
        }

        [Fact]
        public void SerialProbesTellTheGenerations()
        {
            // The probe tells only the generation, as Unknown2in1 or Unknown3in1, not the specific
            // type.
            Assert.Equal(PerseusTypes.Unknown2in1, PerseusIdentifier.DeterminePerseusType(G2Port));
            Assert.Equal(PerseusTypes.Unknown3in1, PerseusIdentifier.DeterminePerseusType(G3Port));
            Assert.Equal(PerseusTypes.Unknown, PerseusIdentifier.DeterminePerseusType(SilentPort));
        }
    }
}
