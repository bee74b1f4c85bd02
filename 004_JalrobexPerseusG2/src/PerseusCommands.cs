/*
 * Holds the fixed command strings sent to the device; all are six characters except the move and
 * LED commands, which callers complete by appending one digit.
 */
using System.IO.Ports;
using Jalrobex.PerseusInterfaces;
using ASCOM;
namespace Jalrobex.PerseusG2
{
    static class PerseusCommands
    {
        static internal string GetCurrentPort { get { return "RX0000"; } }
        /// <summary>
        /// PersuesCommunicator.GoToPort appends the port number as text, so port 3 is sent as
        /// RP0003.
        /// </summary>
        static internal string GotoPort { get { return "RP000"; } }
        static internal string GetFirmwareVersion { get { return "RV0000"; } }
        static internal string Connect { get { return "RR0000"; } }
        static internal string SetLEDOnOff { get { return "RL000"; } }
        static internal string GetSerialNumber { get { return "RN0000"; } }
        static internal string GetBoardNumber { get { return "RQ0000"; } }
        static internal string Home { get { return "RH0000"; } }
    }
}
