/*
 * Sends framed commands to the hub through one channel and pairs replies with commands by
 * transaction ID. Each sent transaction waits in pending until its reply arrives. Incoming lines
 * go one at a time into the parser, which calls ResponseReceived for each decoded reply.
 * ResponseReceived removes the pending entry, stores the reply, raises TransactionCompleted for
 * non-error replies, and only then wakes any waiting caller. SendAndWaitForResponse blocks for up
 * to two seconds. The hub's network settings are cached and are dropped whenever they are changed.
 */
namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Jalrobex.PerseusInterfaces;

    using NodaTime;

    /// <summary>
    /// Talks to one hub over a channel: frames commands, pairs each reply with its command by
    /// transaction ID and reports completed transactions to the devices.
    /// </summary>
    internal class HubController
    {
        /// <summary>
        /// How long a command waits for its reply.
        /// </summary>
        internal static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The hub is addressed as device type "H", index 1, the same way a port device is.
        /// </summary>
        private static readonly DeviceIdentifier Hub = new DeviceIdentifier("H", 1);

        private readonly ITransactionIdGenerator tidGenerator;

        /// <summary>
        /// Shared between sending threads and the channel's receive path, so every access is made
        /// under a lock on it.
        /// </summary>
        private readonly Dictionary<int, DeviceTransaction> pending = new Dictionary<int, DeviceTransaction>();

        private readonly RxParserStateMachine parser;

        private ICommunicationChannel channel;

        private HubIPSettings hubIPSettings;

        internal HubController(ICommunicationChannel channel, ITransactionIdGenerator tidGenerator)
        {
            this.tidGenerator = tidGenerator;
            // The parser exists before the channel is subscribed, so no incoming data arrives
            // without one.
            this.parser = new RxParserStateMachine(this.ResponseReceived);
            this.SetCommunicationsChannel(channel);
        }

        internal event EventHandler<TransactionCompletedEventArgs> TransactionCompleted;

        internal bool IsOpen
        {
            get { return this.channel.IsOpen; }
        }

        internal void Open()
        {
            this.channel.Open();
        }

        internal void Close()
        {
            this.channel.Close();
        }

        /// <summary>
        /// Replaces the channel; the old one is no longer listened to.
        /// </summary>
        internal void SetCommunicationsChannel(ICommunicationChannel newChannel)
        {
            // Null only on the first call, from the constructor.
            if (this.channel != null)
            {
                // Unsubscribing stops lines from the old channel reaching the parser.
                this.channel.DataReceived -= this.ChannelDataReceived;
            }

            this.channel = newChannel;
            this.channel.DataReceived += this.ChannelDataReceived;
        }

        /// <summary>
        /// Sends a command without waiting; its reply completes the transaction later.
        /// </summary>
        internal DeviceTransaction SendAsync(DeviceIdentifier device, string verb, object payload)
        {
            // Throws before an ID is used or a pending entry is added.
            if (!this.IsOpen)
            {
                throw new CommunicationException("The hub is not connected.");
            }

            var transaction = new DeviceTransaction(device, verb, payload, this.tidGenerator.Next());
            lock (this.pending)
            {
                // Added before sending, so even an immediate reply finds it. The indexer replaces,
                // without throwing, any entry still waiting under the same cycled ID.
                this.pending[transaction.TransactionId] = transaction;
            }

            this.channel.Send(transaction.Command);
            return transaction;
        }

        /// <summary>
        /// Sends a command and waits for its reply. No reply in time, or an error reply, throws
        /// CommunicationException.
        /// </summary>
        internal DeviceTransaction SendAndWaitForResponse(DeviceIdentifier device, string verb, object payload)
        {
            var transaction = this.SendAsync(device, verb, payload);
            // Wait returns false once ResponseTimeout (2 s) passes without Completed being set.
            if (!transaction.Completed.Wait(ResponseTimeout))
            {
                lock (this.pending)
                {
                    // Removing the entry means a late reply is logged as unmatched rather than
                    // completing this abandoned transaction.
                    this.pending.Remove(transaction.TransactionId);
                }

                throw new CommunicationException(string.Format("No reply from {0} to {1}.", device, transaction.Command));
            }

            // Complete runs before Completed.Set, so Response is filled in here.
            var response = transaction.Response;
            if (response.IsError)
            {
                string text;
                // The message is optional; when it is missing, text stays null and prints as
                // empty.
                response.TryGetValue(Protocol.KeyErrorMessage, out text);
                // The error ID is present, because IsError tests for that key.
                throw new CommunicationException(string.Format("{0} failed: ERROR {1} {2}", transaction.Command, response[Protocol.KeyErrorId], text));
            }

            return transaction;
        }

        /// <summary>
        /// The hub's serial number and firmware version, read from the hub.
        /// </summary>
        internal HubConfiguration HubConfiguration
        {
            // Not cached: every read makes a round trip and may throw CommunicationException.
            get { return this.SendAndWaitForResponse(Hub, Protocol.CmdGetConfiguration, null).Response.BindProperties<HubConfiguration>(); }
        }

        /// <summary>
        /// The hub's network settings, read again once older than 30 s or after a change.
        /// </summary>
        internal HubIPSettings CachedHubIPSettings
        {
            get
            {
                // Example: after a read at t = 0 s, reads at t = 10 s return the stored record,
                // while a read at t = 31 s asks the hub again.
                if (this.hubIPSettings.IsOlderThan(Duration.FromSeconds(30)))
                {
                    this.hubIPSettings = this.SendAndWaitForResponse(Hub, Protocol.CmdGetHubIPSettings, null).Response.BindProperties<HubIPSettings>();
                }

                return this.hubIPSettings;
            }
        }

        internal void ConfigureHubIPSettings(IPAddress staticIP, IPAddress staticMask, IPAddress gateway, bool dHCP)
        {
            // Cleared first, so the next read fetches fresh values even if one of the sends below
            // throws.
            this.hubIPSettings = null;
            // Each step waits for its reply. The first failure throws and skips the remaining
            // steps, including the final save.
            this.SendAndWaitForResponse(Hub, Protocol.CmdSetHubStaticIP, staticIP);
            this.SendAndWaitForResponse(Hub, Protocol.CmdSetHubStaticMask, staticMask);
            this.SendAndWaitForResponse(Hub, Protocol.CmdSetHubStaticGateway, gateway);
            // The hub takes DHCP as 1 or 0.
            this.SendAndWaitForResponse(Hub, Protocol.CmdSetHubDHCP, dHCP ? 1 : 0);
            this.SendAndWaitForResponse(Hub, Protocol.CmdSaveHubStaticIPSettings, null);
        }

        /// <summary>
        /// Restores the hub's default network settings.
        /// </summary>
        internal void ResetWiredEthernet()
        {
            this.hubIPSettings = null;
            this.SendAndWaitForResponse(Hub, Protocol.CmdResetHubStaticIPSettings, null);
        }

        private void ChannelDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The parser keeps state across lines, so the lock stops lines from separate events
            // interleaving.
            lock (this.parser)
            {
                foreach (var line in e.Lines)
                {
                    this.parser.ProcessIncomingLine(line);
                }
            }
        }

        /// <summary>
        /// Pairs a reply with its command; devices hear of it before the waiting caller wakes.
        /// </summary>
        private void ResponseReceived(DeviceResponse response)
        {
            DeviceTransaction transaction;
            lock (this.pending)
            {
                // Replies with no ID, or with an ID nobody is waiting for (for example after a
                // timeout), are logged and dropped.
                if (response.TransactionId == null || !this.pending.TryGetValue(response.TransactionId.Value, out transaction))
                {
                    EventLogger.LogError("Reply for no waiting command: " + string.Join(" | ", response.RawPayload));
                    return;
                }

                // Removed under the lock, so this path and a timing-out caller cannot both claim
                // the same transaction.
                this.pending.Remove(response.TransactionId.Value);
            }

            transaction.Complete(response);
            try
            {
                var handler = this.TransactionCompleted;
                // Error replies are not passed to devices; the waiting caller throws for them
                // instead.
                if (handler != null && !response.IsError)
                {
                    handler(this, new TransactionCompletedEventArgs(transaction));
                }
            }
            catch (Exception ex)
            {
                // A failing handler is only logged, so Completed.Set below still runs and the
                // waiter does not time out.
                EventLogger.LogMessage(ex);
            }

            // Set last, so the caller wakes only after devices have processed the reply.
            transaction.Completed.Set();
        }
    }

    /// <summary>
    /// The hub's GETCFG reply.
    /// </summary>
    internal class HubConfiguration : TimeStampedDataRecord
    {
        [PerseusProtocolKeyName(Protocol.KeySerialNumber)]
        public string SerialNumber { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyFirmwareVersion)]
        public string FirmwareVersion { get; set; }
    }

    /// <summary>
    /// The hub's GETHIP reply.
    /// </summary>
    internal class HubIPSettings : TimeStampedDataRecord
    {
        [PerseusProtocolKeyName(Protocol.KeyCurrentIP)]
        public string CurrentIP { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentMask)]
        public string CurrentMask { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentGateway)]
        public string CurrentGateway { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentPDNS)]
        public string PrimaryDNS { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentSDNS)]
        public string SecondaryDNS { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentDefaultIP)]
        public string CurrentDefaultIP { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentDefaultMask)]
        public string CurrentDefaultMask { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentDHCP)]
        public bool CurrentDHCP { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentNetBIOSName)]
        public string CurrentNetBIOSName { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentMACAddress)]
        public string CurrentMACAddress { get; set; }
    }
}
