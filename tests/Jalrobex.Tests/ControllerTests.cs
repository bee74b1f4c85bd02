/*
 * Tests that the Perseus controller tells connection strings apart and keeps its settings across a
 * restart. The theory checks that IPv4 and IPv6 addresses give Unknown3in1, while empty or
 * unrecognised text gives Unknown. The second test changes the connection string, port data and
 * last offsets on one controller. It then builds a new controller on the shared Settings.Default
 * and checks each value. Both tests use that one settings store, so test parallelisation is turned
 * off for the whole assembly.
 */
using Jalrobex.PerseusController;
using Jalrobex.PerseusG3;
using Jalrobex.PerseusInterfaces;
using Xunit;
using Settings = Jalrobex.PerseusController.Properties.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalrobex.Tests
{
    public class ControllerTests
    {
        [Theory]
        [InlineData("127.0.0.2", PerseusTypes.Unknown3in1)]
        [InlineData("::1", PerseusTypes.Unknown3in1)]
        [InlineData("", PerseusTypes.Unknown)]
        [InlineData("no such port", PerseusTypes.Unknown)]
        public void DeterminePerseusTypeTellsAddressesFromUnknownText(string connection, PerseusTypes expected)
        {
            Assert.Equal(expected, PerseusIdentifier.DeterminePerseusType(connection));
        }

        [Fact]
        public void ControllerKeepsConnectionPortsAndOffsetsAcrossARestart()
        {
            try
            {
                var controller = new PerseusController.PerseusController();
                controller.ConnectionString = "127.0.0.2";
                // An address as connection string yields a PerseusG3, and the current port starts
                // as Port1.
                Assert.IsType<PerseusG3.PerseusG3>(controller.myPerseus);
                Assert.Same(controller.Port1, controller.CurrentPort);

                controller.Port3.Name = "Camera";
                controller.Port3.FocuserOffset = 120;
                controller.Port3.TelescopeOffset = new Port.TelescopeOffsets(1.5, -2.25);
                controller.LastRAOffset = 0.5;
                controller.LastDecOffset = -0.25;
                controller.LastFocuserOffset = 42;

                // Reload throws away values that were changed in memory but not saved, so the
                // checks below pass only if the controller saved each change when it was set.
                Settings.Default.Reload();
                var restarted = new PerseusController.PerseusController();

                Assert.Equal("127.0.0.2", restarted.ConnectionString);
                Assert.IsType<PerseusG3.PerseusG3>(restarted.myPerseus);
                Assert.Equal("Camera", restarted.Port3.Name);
                // Port2 was never changed, so it must come back with its default name.
                Assert.Equal("Port 2", restarted.Port2.Name);
                Assert.Equal(120, restarted.Port3.FocuserOffset);
                Assert.Equal(1.5, restarted.Port3.TelescopeOffset.RAOffset);
                Assert.Equal(-2.25, restarted.Port3.TelescopeOffset.DecOffset);
                Assert.Equal(0.5, restarted.LastRAOffset);
                Assert.Equal(-0.25, restarted.LastDecOffset);
                Assert.Equal(42, restarted.LastFocuserOffset);
            }
            finally
            {
                // Reset and Save put the defaults back in the store, so later tests and runs do
                // not start from the values written above.
                Settings.Default.Reset();
                Settings.Default.Save();
            }
        }
    }
}
