/*
 * Exercises the Switch driver as an ASCOM client would, one test per job, through clients made by
 * SwitchClientBase, which disconnects and disposes them afterwards. The driver's extra commands go
 * through Action with string arguments and string replies such as "True". The shared controller in
 * SharedResources is read directly to check what those commands did to the device, the ports and
 * the settings. Switch 0 is the port selector, valued 1 to 4.
 */
using System.Linq;
using System.Windows.Forms;
using ASCOM;
using ASCOM.DriverAccess;
using ASCOM.PerseusServer;
using Jalrobex;
using Jalrobex.PerseusInterfaces;
using Xunit;

namespace PerseusServer.Tests
{
    /// <summary>
    /// One test per job of the Switch driver, made through ASCOM.DriverAccess as a client makes it.
    /// </summary>
    public class SwitchJobTests : SwitchClientBase
    {
        [Fact]
        public void Job1_ClientsShareOneLinkThatOpensWithTheFirstAndClosesAfterTheLast()
        {
            // Connect sets the connection string before connecting; the second client connects
            // without one and still shares the same link.
            var first = Connect(G3);
            var second = NewClient();
            second.Connected = true;
            Assert.True(first.Connected && second.Connected);
            Assert.Equal("True", second.Action("AClientConnected", ""));

            // Disconnecting one client leaves the link open for the other.
            first.Connected = false;
            Assert.False(first.Connected);
            Assert.True(second.Connected);

            // ForceDisconnect drops the link, yet AClientConnected still reads "True" until the
            // second client itself disconnects.
            second.Action("ForceDisconnect", "");
            Assert.False(second.Connected);
            Assert.Equal("True", second.Action("AClientConnected", ""));

            second.Connected = false;
            // Asked through a client that is already disconnected, so this action needs no link.
            Assert.Equal("False", first.Action("AClientConnected", ""));
        }

        [Fact]
        public void Job2_SelectsAPortAndReadsIt()
        {
            var perseus = Connect(G2);
            perseus.SetSwitchValue(0, 3);
            perseus.SetSwitchName(0, "Spectrograph");
            Assert.Equal(3, perseus.GetSwitchValue(0));
            Assert.Equal("Spectrograph", perseus.GetSwitchName(0));
            Assert.Equal("Perseus Port 3", perseus.GetSwitchDescription(0));
            // GetSwitch is false at port 3; setting it true selects port 4 and setting it false
            // selects port 1.
            Assert.False(perseus.GetSwitch(0));

            perseus.SetSwitch(0, true);
            Assert.True(perseus.GetSwitch(0));
            Assert.Equal(4, perseus.GetSwitchValue(0));
            perseus.SetSwitch(0, false);
            Assert.Equal(1, perseus.GetSwitchValue(0));

            // Values run from 1 to 4 in steps of 1.
            Assert.Equal(new[] { 1.0, 4, 1 }, new[] { perseus.MinSwitchValue(0), perseus.MaxSwitchValue(0), perseus.SwitchStep(0) });
            // Only switch 0 exists, and values outside 1 to 4 are refused.
            Assert.Throws<InvalidValueException>(() => perseus.GetSwitchValue(1));
            Assert.Throws<InvalidValueException>(() => perseus.SetSwitchValue(0, 5));
            Assert.Throws<InvalidValueException>(() => perseus.SetSwitchName(3, "none"));
        }

        [Fact]
        public void Job3_PortNamesAreKeptAndEditedInTheDialog()
        {
            var perseus = NewClient();
            perseus.Action("SetPort2Name", "Eyepiece");
            Assert.Equal("Eyepiece", perseus.Action("GetPort2Name", ""));
            // Reload reads the stored settings again, so the check sees what was saved, not only
            // what is held in memory.
            ASCOM.PerseusServer.Properties.Settings.Default.Reload();
            Assert.Equal("Eyepiece", ASCOM.PerseusServer.Properties.Settings.Default.Port2Name);

            // The name form is modal, so it runs on its own thread while Port2Name is edited and
            // its accept button pressed on the form's thread.
            WithDialog(() => perseus.Action("StartNameForm", ""), f => f is SwitchNamesForm, form =>
            {
                form.Controls.Find("Port2Name", false)[0].Text = "Camera";
                ((Button)form.AcceptButton).PerformClick();
            });
            Assert.Equal("Camera", perseus.Action("GetPort2Name", ""));
            ASCOM.PerseusServer.Properties.Settings.Default.Reload();
            Assert.Equal("Camera", ASCOM.PerseusServer.Properties.Settings.Default.Port2Name);
        }

        [Fact]
        public void Job4_ConnectionSettingsPickTheDriver()
        {
            var perseus = NewClient();
            // A device path gives the G2 driver and an IP address gives the G3 driver.
            perseus.Action("SetConnectionString", G2);
            Assert.Equal(PerseusTypes.PerseusG2, Controller.myPerseus.PerseusType);
            perseus.Action("SetConnectionString", G3);
            Assert.Equal(G3, perseus.Action("GetConnectionString", ""));
            Assert.Equal(PerseusTypes.G3, Controller.myPerseus.PerseusType);
            // A string that is neither fails with PlatformNotSupportedException.
            Assert.Throws<System.PlatformNotSupportedException>(() => perseus.Action("SetConnectionString", "no such port"));

            perseus.Action("SetCOMPort", "/dev/ttyUSB1");
            // The connection type goes in as the enum's number and comes back as its name.
            perseus.Action("SetConnectionType", ((int)ConnectionMethods.Ethernet).ToString());
            perseus.Action("SetWiredIPAddress", "192.168.1.50");
            Assert.Equal("/dev/ttyUSB1", perseus.Action("GetCOMPort", ""));
            Assert.Equal("Ethernet", perseus.Action("GetConnectionType", ""));
            Assert.Equal("192.168.1.50", perseus.Action("GetSavedIPAddress", ""));
        }

        [Fact]
        public void Job5_DeviceActionsNeedTheLink()
        {
            var perseus = NewClient();
            perseus.Action("SetConnectionString", G3);
            // Even with a connection string set, device actions fail until Connected is true.
            Assert.Throws<NotConnectedException>(() => perseus.Action("GetFWVersion", ""));

            perseus.Connected = true;
            Assert.Equal(Controller.myPerseus.FirmwareVersion, perseus.Action("GetFWVersion", ""));
            Assert.NotEmpty(perseus.Action("GetSerialNumber", ""));
            Assert.Equal(((int)PerseusTypes.G3).ToString(), perseus.Action("GetGeneration", ""));
            perseus.Action("Home", "");
            // Homing finishes in its own time, so IsHomed is polled for up to five seconds.
            WaitFor(() => perseus.Action("IsHomed", "") == "True");
            perseus.Action("LEDsOff", "");
            Assert.False(Controller.myPerseus.LEDOn);
            perseus.Action("LEDsOn", "");
            Assert.True(Controller.myPerseus.LEDOn);
            Assert.Throws<ActionNotImplementedException>(() => perseus.Action("NoSuchAction", ""));
        }

        [Fact]
        public void Job6_HubIPSettingsAreChangedAndReset()
        {
            var perseus = Connect(G3);
            // Read twice so that before stays untouched when changed is edited.
            var before = IPSettings.Deserialize<IPSettings>(perseus.Action("GetHubIPData", ""));
            var changed = IPSettings.Deserialize<IPSettings>(perseus.Action("GetHubIPData", ""));
            changed.StaticIP = System.Net.IPAddress.Parse("192.168.7.77");
            changed.Gateway = System.Net.IPAddress.Parse("192.168.7.1");
            try
            {
                perseus.Action("ConfigureHubIPSettings", IPSettings.Serialize(changed));
                var after = IPSettings.Deserialize<IPSettings>(perseus.Action("GetHubIPData", ""));
                // The hub's current IP reads back equal to the new static address.
                Assert.Equal("192.168.7.77", after.IP.ToString());
                Assert.Equal("192.168.7.1", after.Gateway.ToString());
            }
            finally
            {
                // Reset even if the checks fail, so later tests find the hub as before.
                perseus.Action("ResetWiredEthernet", "");
            }
            Assert.Equal(before.IP, IPSettings.Deserialize<IPSettings>(perseus.Action("GetHubIPData", "")).IP);
        }

        [Fact]
        public void Job7_OffsetsAreSavedOnTheCurrentPort()
        {
            var perseus = Connect(G2);
            perseus.SetSwitchValue(0, 2);
            // Offsets go to the port selected at that moment, port 2 here, and are read back as
            // the same strings.
            perseus.Action("SavePortRAOffset", "0.5");
            perseus.Action("SavePortDecOffset", "-1.25");
            perseus.Action("SavePortFocuserOffset", "300");
            Assert.Equal(new[] { "0.5", "-1.25", "300" },
                new[] { "GetPortRAOffset", "GetPortDecOffset", "GetPortFocuserOffset" }.Select(a => perseus.Action(a, "")));
            Assert.Equal(0.5, Controller.Port2.TelescopeOffset.RAOffset);
            perseus.SetSwitchValue(0, 1);
            // After the switch to port 1, the getter reads port 1's value.
            Assert.Equal(Controller.Port1.FocuserOffset.ToString(), perseus.Action("GetPortFocuserOffset", ""));
        }

        [Fact]
        public void Job8_APortChangeMovesTheFocuserAndSlewsTheTelescopeByTheOffsets()
        {
            // Both devices come from the ProgIds in SharedResources and are connected before any
            // port change.
            var focuser = new Focuser(SharedResources.ProgIdFocuser) { Connected = true };
            var telescope = new Telescope(SharedResources.ProgIdTelescope) { Connected = true };
            var perseus = Connect(G3);
            // Offsets first, so that the move to port 1 leaves both devices where they are.
            OnlyPortOffsets(Controller.Port3, -400, 0.25, 1.5);
            perseus.SetSwitchValue(0, 1);
            WaitFor(() => perseus.GetSwitchValue(0) == 1);
            // The starting values are read after this move, so the offsets are checked relative to
            // them.
            focuser.Move(20000);
            int position = focuser.Position;
            double ra = telescope.RightAscension, dec = telescope.Declination;
            try
            {
                perseus.SetSwitchValue(0, 3);
                // Port 3's offsets apply on top of port 1's zero ones: the focuser goes 400 steps
                // down, declination 1.5 up and right ascension 0.25 up, checked to nine decimal
                // places.
                WaitFor(() => focuser.Position == position - 400 && telescope.Declination == dec + 1.5);
                Assert.Equal(ra + 0.25, telescope.RightAscension, 9);

                perseus.SetSwitchValue(0, 1);
                // The change from port 3 back to port 1 takes port 3's offsets off again,
                // returning both devices to where they started.
                WaitFor(() => focuser.Position == position && telescope.Declination == dec);
                Assert.Equal(ra, telescope.RightAscension, 9);
            }
            finally
            {
                // Disconnected even when a check fails.
                focuser.Connected = telescope.Connected = false;
            }
        }

        [Fact]
        public void Job9_SetupDialogWithoutTheSettingsProgramShowsItsMessage()
        {
            // SetupDialog shows a message box here; closing it lets the call return, and
            // WithDialog checks that it returned without an exception.
            var perseus = NewClient();
            // Mono shows a message box as a form of its own.
            WithDialog(() => perseus.SetupDialog(), f => f.GetType().Name == "MessageBoxForm", form => form.Close());
        }
    }
}
