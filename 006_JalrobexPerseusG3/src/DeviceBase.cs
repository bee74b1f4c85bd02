namespace Jalrobex.PerseusG3
{
    using NodaTime;
    
    /// <summary>
    /// Shared behaviour for one addressed device on a hub: sending commands, refreshing status and
    /// configuration, and routing completed transactions back to this device.
    /// </summary>
    internal abstract class DeviceBase
    {
        /// <summary>
        /// Reference to the derived <see cref="HubController"/> for the DRDO.
        /// </summary>
        private readonly HubController hub;
        
        /// <summary>
        /// Handles staleness calculation and express method semantics for configuration data.
        /// </summary>
        internal Duration ConfigurationTimeToLive { get; private set; }
        
        /// <summary>
        /// Handles staleness calculation and express method semantics for device status data.
        /// </summary>
        internal Duration StatusTimeToLive { get; private set; }
        
        /// <summary>
        /// The unique identifier for this device, which is composed of a device type and an index value
        /// </summary>
        private DeviceIdentifier DeviceId { get; set; }
        
        /// <summary>
        /// If the device has a home position this MUST report 'true' if the device has found home.
        /// If the device does not support homing it MUST report 'true' because it's always at 'home'.
        /// </summary>
        internal abstract bool Homed { get; }
        
        /// <summary>
        /// The nickname of this device which is used to persist a friendly name in non-volatile memory.
        /// </summary>
        internal abstract string Nickname { get; }

        /// <summary>
        /// Length of the device's movement range, in steps
        /// </summary>
        internal abstract int MaxPositionInSteps { get; }

        /// <summary>
        /// Invalidates the cached settings of the device which forces a re-read from the device when any key property is accessed.
        /// </summary>
        protected void InvalidateConfiguration()
        {
            try
            {
                // The response is applied through HandleTransactionCompleted rather than through
                // this return value. Failures are only logged, so the cached configuration may
                // stay stale.
                this.TransactCommand(Protocol.CmdGetConfiguration, null); 
            }
            catch (System.Exception ex)
            {
                EventLogger.LogError(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Handles a completed transaction.
        /// This is used only for the state machine to handle events such as status updates automatically as they are requested.
        /// </summary>
        /// <param name="sender">the hub controller</param>
        /// <param name="e">event data</param>
        private void HandleTransactionCompleted(object sender, TransactionCompletedEventArgs e)
        {
            // Every device subscribes to the same hub event, so transactions addressed to other
            // devices are ignored and left unhandled.
            if (e.Transaction.TargetDevice != this.DeviceId)
            {
                // allow other devices which may also be listening to handle the transaction
                return;
            }

            // Any transaction for this device is marked handled, even when its verb is not one of
            // the two below.
            e.Handled = true;
            switch (e.Transaction.CommandVerb)
            {
                case Protocol.CmdGetConfiguration:
                    this.HandleConfigurationResponse(e.Transaction);
                    break;
                
                case Protocol.CmdGetStatus:
                    this.HandleStatusResponse(e.Transaction);
                    break;
            }
        }

        /// <summary>
        /// Handles a configuration response from the DRDO device.
        /// </summary>
        /// <param name="transaction"></param>
        protected abstract void HandleConfigurationResponse(DeviceTransaction transaction);

        /// <summary>
        /// Handles a status response from the DRDO device.
        /// </summary>
        /// <param name="transaction"></param>
        protected abstract void HandleStatusResponse(DeviceTransaction transaction);

        /// <summary>
        /// Sends commands to obtain the nickname, configuration, and status.
        /// Used when the device is first connected to see if it's present and for
        /// prefetching data.
        /// </summary>
        internal void SayHello()
        {
            // The order matters: the ping comes first so that a missing device fails before the
            // configuration and status queries are sent.
            this.TransactCommand(Protocol.CmdPingDevice);
            this.TransactCommand(Protocol.CmdGetConfiguration);
            this.TransactCommand(Protocol.CmdGetStatus);
        }
        
        /// <summary>
        /// Transacts a command with this device
        /// </summary>
        /// <param name="command">command to transact</param>
        /// <param name="payload">payload</param>
        /// <returns>the completed transaction</returns>
        internal DeviceTransaction TransactCommand(string command, object payload = null)
        {
            try
            {
                var transaction = this.hub.SendAndWaitForResponse(this.DeviceId, command, payload);
                return transaction;
            }
            catch
            {
                throw;
            }  
        }

        /// <summary>
        /// Transacts a command with a separate device
        /// </summary>
        /// <param name="command">command to transact</param>
        /// <param name="DeviceType">Device to which the transaction should be sent</param>
        /// <param name="payload">payload</param>
        /// <returns>the completed transaction</returns>
        internal DeviceTransaction TransactCommand(string command, DeviceIdentifier DeviceType, object payload = null)
        {
            try
            {
                var transaction = this.hub.SendAndWaitForResponse(DeviceType, command, payload);
                return transaction;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a command but does not wait for the response to complete. 
        /// Any response to this will update the model as it's received since a transaction with the DRDO always receives an acknowledgement.
        /// </summary>
        /// <param name="command">valid command recognized by the DRDO device</param>
        /// <param name="parameter">parameter value to send with the command (null if this command does not require a parameter) </param>
        /// <returns>true if the command was sent successfully</returns>
        private bool SendCommandAsync(string command, object parameter = null)
        {
            var transaction = this.hub.SendAsync(this.DeviceId, command, parameter);
            return transaction.Acknowledged;
        }

        /// <summary>
        /// Immediately halts all motion of the positioner. Invalidates the device's status afterwards.
        /// </summary>
        internal void Halt()
        {
            // Status is re-read straight away so that Moving and the current position reflect the
            // halt.
            this.TransactCommand(Protocol.CmdHalt);
            this.InvalidateStatus();
        }

        /// <summary>
        /// This instructs the controller to validate all information that is known from the device and determine if any settings have changed.
        /// After more than six consecutive failures all clients are disconnected.
        /// </summary>
        protected void InvalidateStatus()
        {
            try
            {
                this.TransactCommand(Protocol.CmdGetStatus);
                this.failurecounter = 0;
            }
            catch 
            {
                // The counter is reset by any successful status read. Seven consecutive failures
                // close this device's hub for every client.
                if (++this.failurecounter > 6)
                {
                    HubConnectionManager.DisconnectAll(this.hub);
                }

                EventLogger.LogError("Connection Failure on loading Status: " + this.failurecounter);
            }
        }

        /// <summary>
        /// Initiates a positioner to find the home position using built-in sensors to
        /// detect the endpoints of travel. This MUST be done after the positioner is
        /// first powered on after it has been moved. Home is considered the start of the motor
        /// position in steps.
        /// </summary>
        internal void Home()
        {
            this.TransactCommand(Protocol.CmdFindHome);
            this.InvalidateStatus();
        }

        /// <summary>
        /// Tells the positioner to move to the specified port.
        /// </summary>
        /// <param name="targetPort">A number between 1 and 4 that indicates which port to move to.</param>
        internal void MoveTo(int targetPort)
        {
            // Ports are numbered 1 to 4. Port 0 is rejected.
            if (targetPort < 1 || targetPort > 4)
            {
                throw new PositionOutOfRangeException("targetPort", targetPort, 4);
            }

            this.TransactCommand(Protocol.CmdGoToPort, targetPort);
            this.InvalidateStatus();
        }

        /// <summary>
        /// Changes the positioner's alpha-numeric nickname.
        /// </summary>
        /// <param name="nickname">nickname</param>
        internal void SetNickname(string nickname)
        {
            // The limit is 16 characters, counted as .NET chars.
            if (string.IsNullOrEmpty(nickname))
            {
                throw new System.ArgumentNullException("nickname", "The nickname cannot be null or empty");
            }

            if (nickname.Length > 16)
            {
                throw new System.ArgumentException("The nickname can be no longer than 16 characters", "nickname");
            }

            this.TransactCommand(Protocol.CmdSetNickname, nickname);
            this.InvalidateConfiguration();
        }

        protected DeviceBase(HubController hub, string deviceType, int deviceIndex)
        {
            this.DeviceId = new DeviceIdentifier(deviceType, deviceIndex);
            this.hub = hub;
            // Status is considered stale after 250 ms and configuration after 30 s. Callers
            // compare these with IsOlderThan.
            this.StatusTimeToLive = Duration.FromMilliseconds(250);
            this.ConfigurationTimeToLive = Duration.FromSeconds(30);
            // The subscription is never removed, so the hub keeps this device reachable for as
            // long as the hub exists.
            this.hub.TransactionCompleted += new System.EventHandler<TransactionCompletedEventArgs>(this.HandleTransactionCompleted);
        }
        
        private DeviceBase() { }
      
        private int failurecounter = 0;
    }
}
