/*
 * Tests the Perseus Switch driver through ASCOM DriverAccess clients: the hub keeps the link open
 * while any client is connected, SetSwitchValue checks its range before it checks the connection,
 * a G2 move makes the call wait, and a port change moves the focuser and mount by the port
 * offsets. Each test connects through the base class, and the last test sets the offsets before it
 * moves to port 1 so that the port changes it then makes are measured from a known start.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ASCOM;
using ASCOM.DriverAccess;
using ASCOM.PerseusServer;
using Jalrobex.PerseusInterfaces;
using Xunit;

namespace PerseusServer.Tests
{
    /// <summary>
    /// The rules the Switch's jobs rest on: the hub's client counting, Validate's ranges, the wait
    /// for a G2 move, and the offset arithmetic and clamping on a port change.
    /// </summary>
    public class SwitchRuleTests : SwitchClientBase
    {
        /// <summary>
        /// The first client holds the link. Neither a client that never connects nor one that
        /// connects and is then disposed may close it. Only when the first client disconnects does
        /// the link go down.
        /// </summary>
        [Fact]
        public void TheLinkStaysOpenWhileAConnectedClientIsInTheHub()
        {
            var first = Connect(G3);
            var idle = NewClient();
            Assert.False(idle.Connected);
            var second = NewClient();
            second.Connected = true;
            second.Dispose();
            Assert.True(first.Connected);

            first.Connected = false;
            Assert.False(SharedResources.PerseusConnected);
            Assert.Equal("False", idle.Action("AClientConnected", ""));
        }

        /// <summary>
        /// Each valid pair gets past Validate and is refused only because the client is not
        /// connected, while an invalid pair fails first with InvalidValueException. For example,
        /// (0, 0.99) fails on its value and (1, 1) fails on its switch id.
        /// </summary>
        [Theory]
        [InlineData(0, 1, true)]
        [InlineData(0, 4, true)]
        [InlineData(-1, 1, false)]
        [InlineData(1, 1, false)]
        [InlineData(0, 0.99, false)]
        [InlineData(0, 4.01, false)]
        public void ValidateTakesSwitchZeroAndValuesOneToFour(short id, double value, bool valid)
        {
            var notConnected = NewClient();
            var refused = Record.Exception(() => notConnected.SetSwitchValue(id, value));
            Assert.IsType(valid ? typeof(NotConnectedException) : typeof(InvalidValueException), refused);
        }

        [Fact]
        public void OnlyAG2MoveIsWaitedForAndTheSelectedPortSendsNothing()
        {
            var perseus = Connect(G2);
            perseus.SetSwitchValue(0, 1);
            var watch = Stopwatch.StartNew();
            perseus.SetSwitchValue(0, 2);
            Assert.Equal(2, Controller.myPerseus.CurrentPortNumber);
            // On G2 a real port change blocks the call for at least 450 ms, while asking again for
            // the port that is already selected returns sooner.
            Assert.True(watch.ElapsedMilliseconds >= 450);
            watch.Restart();
            perseus.SetSwitchValue(0, 2);
            Assert.True(watch.ElapsedMilliseconds < 450);

            perseus.Connected = false;
            perseus = Connect(G3);
            perseus.SetSwitchValue(0, 1);
            watch.Restart();
            perseus.SetSwitchValue(0, 2);
            // The same move on G3 returns in under 450 ms, so only G2 waits.
            Assert.True(watch.ElapsedMilliseconds < 450);
        }

        [Fact]
        public void APortChangeClampsTheFocuserAndLeavesTheMountOnAnOutOfRangeTarget()
        {
            var focuser = new Focuser(SharedResources.ProgIdFocuser) { Connected = true };
            var telescope = new Telescope(SharedResources.ProgIdTelescope) { Connected = true };
            var perseus = Connect(G3);
            // Offsets first, so that the move to port 1 leaves both devices where they are.
            OnlyPortOffsets(Controller.Port4, 5000, 0, 200);
            // With the focuser at MaxStep-1000, the +5000 focuser offset of port 4 would pass
            // MaxStep, so the position is clamped there. A Dec offset of 200 gives a target out of
            // range, so the mount stays where it is.
            perseus.SetSwitchValue(0, 1);
            WaitFor(() => perseus.GetSwitchValue(0) == 1);
            double dec = telescope.Declination;
            try
            {
                focuser.Move(focuser.MaxStep - 1000);
                perseus.SetSwitchValue(0, 4);
                WaitFor(() => focuser.Position == focuser.MaxStep);
                // Gives the mount time to move if it were going to, so the unchanged Declination
                // means something.
                Thread.Sleep(300);
                Assert.Equal(dec, telescope.Declination);
                Assert.Equal(0, Controller.LastDecOffset);
                Assert.Equal(5000, Controller.LastFocuserOffset);

                focuser.Move(1000);
                perseus.SetSwitchValue(0, 1);
                // Going back to port 1 applies -5000 from position 1000, which is clamped at 0.
                WaitFor(() => focuser.Position == 0);
            }
            finally
            {
                focuser.Connected = telescope.Connected = false;
            }
        }
    }
}
