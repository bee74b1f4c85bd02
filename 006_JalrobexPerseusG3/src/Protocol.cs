/*
 * Holds the command verbs, response keys and framing constants of the device's text protocol, plus
 * a helper that writes one "key = value" payload line. DeviceBase passes the verbs to the hub. A
 * response arrives as a header line, then key-value lines, then an end line, and
 * RxParserStateMachine splits it and stores values under the text left of the last '='.
 */
namespace Jalrobex.PerseusG3
{
    internal static class Protocol
    {
        internal const string CmdFactoryResetHub = "RESETH";

        /// <summary>
        /// Reset the Perseus to default values on next power-up
        /// </summary>
        internal const string CmdFactoryResetPerseus = "RESETP";

        internal const string CmdFindHome = "DOHOME";
        /// <summary>
        /// With D1 and D2, numeric arguments 1 and 7 in slots one and two come out as "1" and "07",
        /// which keeps those fields a fixed width for small values.
        /// </summary>
        internal const string CmdFormattingTemplate = "<{0}{1:D1}{2:D2}{3}{4}>";

        internal const string CmdGetConfiguration = "GETCFG";
        internal const string CmdGetStatus = "GETSTA";
        internal const string CmdGetMotorConfiguration = "GETMOS";
        internal const string CmdHalt = "DOHALT";
        /// <summary>
        /// SayHello sends this verb first, as its presence check before the configuration and
        /// status reads.
        /// </summary>
        internal const string CmdPingDevice = "GETDNN";
        internal const string CmdSetDeviceType = "SETDEV";
        internal const string CmdSetHomeAtStartup = "SETHOS";
        internal const string CmdSetLedBrightness = "SETLED";
        internal const string CmdSetNickname = "SETDNN";
        internal const string CmdGoToPort = "GOPORT";
        internal const string CmdReboot = "REBOOT";

        public const string CmdGetHubIPSettings = "GETHIP";
        public const string CmdSetHubStaticIP = "SETSIP";
        public const string CmdSetHubStaticMask = "SETHSM";
        public const string CmdSetHubStaticGateway = "SETHSG";
        public const string CmdSetHubDHCP = "SETHSD";
        public const string CmdSaveHubStaticIPSettings = "SAVEIP";
        public const string CmdResetHubStaticIPSettings = "SIPRST";
        
        /// <summary>
        /// Each key must equal the trimmed text left of the last '=' in a response line, so inner
        /// spaces such as in "Current Step" are part of it.
        /// </summary>
        internal const string KeyCurrentPositionInSteps = "Current Step";
        internal const string KeyTargetPositionInSteps = "Target Step";
        internal const string KeyCurrentPort = "Current Port";
        internal const string KeyTargetPort = "Target Port";
        internal const string KeyDeviceType = "Device Type";
        internal const string KeyErrorId = "ERROR ID";
        internal const string KeyErrorMessage = "ERROR TEXT";
        internal const string KeyFirmwareVersion = "Firmware Version";
        internal const string KeyHomeAtStartup = "Home On Start";
        internal const string KeyIsHomed = "Is Homed";
        internal const string KeyIsHoming = "Is Homing";
        internal const string KeyIsMoving = "Is Moving";
        internal const string KeyLedBrightness = "LED Brightness";
        internal const string KeyMaxPosition = "Max Steps";
        internal const string KeyMaximumSpeed = "Max Speed";
        internal const string KeyNickname = "Nickname";
        internal const string KeyWiredIpAddress = "Wired IP";
        internal const string KeySerialNumber = "Serial Number";
        internal const string KeyCommandVersion = "Command Version";
        internal const string KeyReleaseDate = "Release Date";
        
        public const string KeyCurrentIP = "IP";
        public const string KeyCurrentMask = "Mask";
        public const string KeyCurrentGateway = "Gateway";
        public const string KeyCurrentPDNS = "PNS";
        public const string KeyCurrentSDNS = "SNS";
        public const string KeyCurrentDefaultIP = "Def. IP";
        public const string KeyCurrentDefaultMask = "Def. Mask";
        public const string KeyCurrentDHCP = "DHCP";
        public const string KeyCurrentNetBIOSName = "NetBIOS";
        public const string KeyCurrentMACAddress = "MAC";
        public const string KeyPendingIPAddress = "New IP";
        public const string KeyPendingMask = "New Mask";
        public const string KeyPendingGateway = "New GW";
        public const string KeyPendingDHCP = "New DHCP";

        internal const string LineTerminator = "\n";
        internal const int PayloadMaxLength = 128;
        /// <summary>
        /// The parser compares the whole line with this text, so a line such as " END" is treated
        /// as a key-value record instead.
        /// </summary>
        internal const string RspEndOfPayloadMarker = "END";
        /// <summary>
        /// "!" alone matches with no transaction ID, and "!07" matches with TID "07", which is
        /// parsed as 7. "!7" and "!123" do not match.
        /// </summary>
        internal const string RspHeaderRegex = @"^!(?<TID>\d\d)?$";

        /// <summary>
        /// "Nickname".PayloadValue("Scope") gives "Nickname = Scope", and the parser trims the
        /// spaces around '=' when it reads such a line.
        /// </summary>
        internal static string PayloadValue(this string key, string value)
        {
            return string.Format("{0} = {1}", key, value);
        }
    }
}
