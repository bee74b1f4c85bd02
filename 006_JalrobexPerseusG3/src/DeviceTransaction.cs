namespace Jalrobex.PerseusG3
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// A device on the hub: its type letter and its index, e.g. "P" 1. Equal when both match.
    /// A value type, so a null payload never binds to the DeviceIdentifier overload of
    /// DeviceBase.TransactCommand.
    /// </summary>
    internal struct DeviceIdentifier
    {
        internal DeviceIdentifier(string deviceType, int deviceIndex)
        {
            this.DeviceType = deviceType;
            this.DeviceIndex = deviceIndex;
        }

        internal string DeviceType { get; }

        internal int DeviceIndex { get; }

        public override bool Equals(object obj)
        {
            return obj is DeviceIdentifier && (DeviceIdentifier)obj == this;
        }

        public override int GetHashCode()
        {
            return (this.DeviceType ?? string.Empty).GetHashCode() ^ this.DeviceIndex;
        }

        public static bool operator ==(DeviceIdentifier a, DeviceIdentifier b)
        {
            return a.DeviceType == b.DeviceType && a.DeviceIndex == b.DeviceIndex;
        }

        public static bool operator !=(DeviceIdentifier a, DeviceIdentifier b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return this.DeviceType + this.DeviceIndex;
        }
    }

    /// <summary>
    /// One command sent to a device and, once it arrives, the reply with the same transaction ID.
    /// </summary>
    internal class DeviceTransaction
    {
        internal DeviceTransaction(DeviceIdentifier targetDevice, string commandVerb, object payload, int transactionId)
        {
            this.TargetDevice = targetDevice;
            this.CommandVerb = commandVerb;
            this.TransactionId = transactionId;
            this.Command = string.Format(Protocol.CmdFormattingTemplate, targetDevice.DeviceType, targetDevice.DeviceIndex, transactionId, commandVerb, payload ?? string.Empty);
        }

        internal DeviceIdentifier TargetDevice { get; private set; }

        internal string CommandVerb { get; private set; }

        internal int TransactionId { get; private set; }

        /// <summary>
        /// The framed command text, e.g. "&lt;P101GOPORT2&gt;".
        /// </summary>
        internal string Command { get; private set; }

        /// <summary>
        /// True once the device has replied.
        /// </summary>
        internal bool Acknowledged { get; private set; }

        internal DeviceResponse Response { get; private set; }

        internal readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

        internal void Complete(DeviceResponse response)
        {
            this.Response = response;
            this.Acknowledged = true;
        }
    }

    /// <summary>
    /// A decoded reply: its key/value pairs, and every raw line from the header to END.
    /// </summary>
    internal class DeviceResponse : Dictionary<string, string>
    {
        internal DeviceResponse(int? transactionId)
        {
            this.TransactionId = transactionId;
        }

        internal int? TransactionId { get; private set; }

        internal List<string> RawPayload { get; } = new List<string>();

        internal bool IsError
        {
            get { return this.ContainsKey(Protocol.KeyErrorId); }
        }
    }
}
