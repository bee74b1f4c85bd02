using SetupGUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerseusSettings.Tests
{
    public class PortTests
    {
        [Fact]
        public void OffsetsAreTheReadingsLessThePort1ZeroPoints()
        {
            using (var panel = new Port())
            {
                // As the wizard's timer feeds the panel of the current port.
                panel.UpdateTelescopeZeroPoint(10.25, -20.5);
                panel.UpdateTelescope(10.75, -19.25);
                panel.UpdateFocuserZeroPoint(5000);
                panel.UpdateFocuser(4650);

                Assert.Equal(0.5, panel.GetRAOffset(), 10);
                Assert.Equal(1.25, panel.GetDecOffset(), 10);
                Assert.Equal(-350, panel.GetFocuserOffset());
            }
        }
    }
}
