using System.Reflection;
using Xunit;

namespace PerseusFirmwareTool.Tests
{
    /// <summary>
    /// The form's device-type detection against the device stand-ins (stubs/device/start, with
    /// LD_PRELOAD=stubs/device/ptyfix.so): G2 on /dev/ttyUSB0, G3 on /dev/ttyUSB1, nothing on /dev/ttyUSB2.
    /// </summary>
    public class DeviceTypeTests
    {
        [Theory]
        [InlineData("/dev/ttyUSB0", "Perseus_G2")]
        [InlineData("/dev/ttyUSB1", "Perseus_G3")]
        [InlineData("/dev/ttyUSB2", "Unknown")]
        [InlineData("", "Unknown")]
        public void FindsTheDeviceOnAPort(string port, string expected)
        {
            MethodInfo determine = typeof(Firmware_Upgrade_Assistant).GetMethod("DeterminePerseusType", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(expected, determine.Invoke(null, new object[] { port }).ToString());
        }
    }
}
