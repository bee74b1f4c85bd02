namespace Jalrobex.PerseusG3
{
    using Jalrobex.PerseusInterfaces;

    /// <summary>
    /// The port selector on a hub, with its status and configuration read from the device and
    /// kept until they are older than their time to live.
    /// </summary>
    internal class PerseusG3Device : DeviceBase
    {
        private PerseusStatus status;

        private PerseusConfiguration configuration;

        internal PerseusG3Device(HubController hub, int deviceIndex, string deviceType)
            : base(hub, deviceType, deviceIndex)
        {
        }

        internal int Port
        {
            get { return this.CurrentStatus.Port; }
        }

        internal override bool Homed
        {
            get { return this.CurrentStatus.Homed; }
        }

        internal override string Nickname
        {
            get { return this.CurrentConfiguration.Nickname; }
        }

        internal override int MaxPositionInSteps
        {
            get { return this.CurrentConfiguration.MaxPositionInSteps; }
        }

        /// <summary>
        /// The GETSTA reply; the reply is stored by HandleStatusResponse.
        /// </summary>
        internal PerseusStatus CurrentStatus
        {
            get
            {
                if (this.status.IsOlderThan(this.StatusTimeToLive))
                {
                    this.TransactCommand(Protocol.CmdGetStatus);
                }

                return this.status;
            }
        }

        /// <summary>
        /// The GETCFG reply; the reply is stored by HandleConfigurationResponse.
        /// </summary>
        internal PerseusConfiguration CurrentConfiguration
        {
            get
            {
                if (this.configuration.IsOlderThan(this.ConfigurationTimeToLive))
                {
                    this.TransactCommand(Protocol.CmdGetConfiguration);
                }

                return this.configuration;
            }
        }

        /// <summary>
        /// Sets the LEDs' brightness (0 is off) and reads the configuration again.
        /// </summary>
        internal void SetLedBrightness(int brightness)
        {
            this.TransactCommand(Protocol.CmdSetLedBrightness, brightness);
            this.InvalidateConfiguration();
        }

        protected override void HandleConfigurationResponse(DeviceTransaction transaction)
        {
            this.configuration = transaction.Response.BindProperties<PerseusConfiguration>();
        }

        protected override void HandleStatusResponse(DeviceTransaction transaction)
        {
            this.status = transaction.Response.BindProperties<PerseusStatus>();
        }
    }

    /// <summary>
    /// The selector's GETSTA reply.
    /// </summary>
    internal class PerseusStatus : TimeStampedDataRecord
    {
        [PerseusProtocolKeyName(Protocol.KeyIsMoving)]
        public bool Moving { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyCurrentPort)]
        public int Port { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyIsHomed)]
        public bool Homed { get; set; }
    }

    /// <summary>
    /// The selector's GETCFG reply.
    /// </summary>
    internal class PerseusConfiguration : TimeStampedDataRecord
    {
        [PerseusProtocolKeyName(Protocol.KeyLedBrightness)]
        public int LedBrightness { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyNickname)]
        public string Nickname { get; set; }

        [PerseusProtocolKeyName(Protocol.KeyMaxPosition)]
        public int MaxPositionInSteps { get; set; }
    }
}
