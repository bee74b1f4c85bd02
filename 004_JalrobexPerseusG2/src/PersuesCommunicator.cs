/*
 * Drives the device over one serial port: each command goes out as a line and one reply line is
 * read back. A shared lock keeps these exchanges from interleaving between the caller's thread and
 * a 100 ms timer. The timer reads unsolicited lines and, about every 51 ticks, polls the current
 * port, while command methods raise MessagePending so the timer skips its work meanwhile. Replies
 * from both paths go through ParseMessage, which keeps CurrentPort, IsHomed and the moving flag
 * and raises NewPort. Connected must be set true first, since the timer does nothing while the
 * port is closed.
 */
using System.IO.Ports;
using System;
using System.Timers;

namespace Jalrobex.PerseusG2
{

    class PersuesCommunicator
    {
        /// <summary>
        /// One port object serves every command, every poll and the connect handshake, with its
        /// line settings fixed in the constructors.
        /// </summary>
        readonly SerialPort SharedSerial = new SerialPort();
        /// <summary>
        /// Guards each write-then-read exchange; the Connected setter holds it and then calls
        /// SendMessage, which takes it again on the same thread, as Monitor allows.
        /// </summary>
        readonly object lockObject = new object();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so polling runs beside the
        /// caller's commands.
        /// </summary>
        readonly Timer PerseusTimer = new Timer();
        string FWVersion = "NONE";
        internal string SerialNumber { get; private set; } = "NONE";
        /// <summary>
        /// Counts timer ticks since the last successful poll; a value above 50 triggers the next
        /// poll, and commands set it to 50 to bring that poll within about two ticks.
        /// </summary>
        private int TimeUntilNextUpdate { get; set; } = 100;
        internal int CurrentPort { get; private set; } = 1;
        private int TargetPort { get; set; } = 1;
        /// <summary>
        /// Set by commands and by the connect sequence while they own the line, so the timer
        /// neither reads unsolicited data nor polls during that time.
        /// </summary>
        private bool MessagePending;
        internal bool IsHomed { get; private set; } = true;
        private bool ismoving;
        /// <summary>
        /// Set during connect when the board number reply is exactly "3"; only then does Home send
        /// anything.
        /// </summary>
        internal bool Gen3Board { get; private set; }


        internal PersuesCommunicator()
        {
            if (!this.SharedSerial.IsOpen)
            {
                // 19,200 baud with 1 start and 1 stop bit, no parity.  Use 8 data bits.  This is hard-wired into our controller
                this.SharedSerial.BaudRate = 19200;
                this.SharedSerial.StopBits = System.IO.Ports.StopBits.One;
                this.SharedSerial.Parity = System.IO.Ports.Parity.None;
                this.SharedSerial.DataBits = 8;
                // ReadLine waits at most 2000 ms, then throws TimeoutException.
                this.SharedSerial.ReadTimeout = 2000;
                PerseusTimer.Elapsed += CheckForSystemUpdates;
                PerseusTimer.Interval = 100;
                PerseusTimer.Enabled = true;
            }
            // Setting Enabled above already started the timer; ticks do nothing until the port is
            // opened.
            PerseusTimer.Start();
        }

        /// <summary>
        /// Also sets the port name; the timer starts through Enabled alone, with no separate Start
        /// call.
        /// </summary>
        internal PersuesCommunicator(string ComPort)
        {
            
            if (!this.SharedSerial.IsOpen)
            {
                // 19,200 baud with 1 start and 1 stop bit, no parity.  Use 8 data bits.  This is hard-wired into our controller
                this.SharedSerial.BaudRate = 19200;
                this.SharedSerial.StopBits = System.IO.Ports.StopBits.One;
                this.SharedSerial.Parity = System.IO.Ports.Parity.None;
                this.SharedSerial.DataBits = 8;
                this.SharedSerial.ReadTimeout = 2000;
                this.SharedSerial.PortName = ComPort;
                PerseusTimer.Elapsed += CheckForSystemUpdates;
                PerseusTimer.Interval = 100;
                PerseusTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs with the timer stopped, so ticks never overlap however long a serial read takes;
        /// the finally block counts the tick and restarts the timer even after an error.
        /// </summary>
        private void CheckForSystemUpdates(object source, ElapsedEventArgs e)
        {
            PerseusTimer.Stop();
            try
            {
                if (SharedSerial.IsOpen && !MessagePending)
                {
                    string message = null;
                    try
                    {
                        // A failed read of unsolicited data is ignored so the poll below still
                        // gets its chance.
                        message = GetMessage();
                    }
                    catch { }
                    if (message != null)
                    {
                        ParseMessage(message);
                    }
                    // Trace: after a successful poll the counter is set to 0 and the finally block
                    // makes it 1, so the next poll comes about 50 ticks later, roughly five
                    // seconds plus read time.
                    if (TimeUntilNextUpdate > 50)
                    {
                        // A read timeout throws to the outer catch, the counter is not reset, and
                        // the poll is tried again on the next tick.
                        message = SendMessage(PerseusCommands.GetCurrentPort);
                        if (message != null)
                        {
                            ParseMessage(message);
                            TimeUntilNextUpdate = 0;
                        }
                    }

                }
            }
            catch
            {

            }
            finally
            {
                TimeUntilNextUpdate++;
                PerseusTimer.Start();
            }
        }

        /// <summary>
        /// Only the first character selects the handling, and other kinds of reply are ignored. An
        /// empty string throws IndexOutOfRangeException to the caller.
        /// </summary>
        private void ParseMessage(string message)
        {
            if (message[0] == 'E')
            {
                // In an E reply, any fourth character other than '4' marks the device as not
                // homed; a reply of three characters or fewer changes nothing.
                if (message.Length > 3 && message[3] != '4')
                    IsHomed = false;
            }
            else if (message[0] == 'P')
            {
                // Any P reply counts as homed. The port is the field after the first '=', so a
                // reply such as P=3 gives port 3; a reply without '=' or with non-numeric text
                // throws.
                IsHomed = true;
                if (CurrentPort != Convert.ToInt32(message.Split('=')[1]))
                {
                    CurrentPort = Convert.ToInt32(message.Split('=')[1]);
                    // NewPort fires only when the port differs from the stored one, passing the
                    // new port as sender, and before the moving flag below is updated.
                    if (NewPort != null) NewPort(CurrentPort, EventArgs.Empty);
                }
                // The moving flag is cleared by any report of the target port, also when the
                // port did not change.
                if (ismoving && TargetPort == CurrentPort)
                    ismoving = false;
            }
        }

        internal void Home()
        {
            // When Gen3Board is false this returns without sending anything or changing state.
            if (Gen3Board)
            {
                MessagePending = true;
                ismoving = true;
                try
                {
                    var message = SendMessage(PerseusCommands.Home);
                    if (message != null)
                    {
                        ParseMessage(message);
                        // At 50 the next tick only raises the counter to 51, and the tick after
                        // that polls the port, so the result is confirmed soon.
                        TimeUntilNextUpdate = 50;
                    }
                }
                finally
                {
                    MessagePending = false;
                }
            }
        }

        internal void GoToPort(int portNumber)
        {
            // MessagePending is set before sending so the poll timer stands aside until the reply
            // is handled or has failed.
            MessagePending = true;
            ismoving = true;
            // TargetPort lets ParseMessage clear the moving flag once any reply, from this command
            // or a later poll, reports this port.
            TargetPort = portNumber;
            try
            {
                // If the reply already reports the target port, the moving flag clears inside
                // ParseMessage; otherwise a later poll clears it.
                var message = SendMessage(PerseusCommands.GotoPort + portNumber);
                if (message != null)
                {
                    ParseMessage(message);
                    TimeUntilNextUpdate = 50;
                }
            }
            finally
            {
                MessagePending = false;
            }
        }
        internal void ToggleLED(bool on)
        {
            MessagePending = true;
            // Toggling the LEDs also sets the moving flag, which the next report of TargetPort
            // clears.
            ismoving = true;
            try
            {
                // true sends RL0001 and false sends RL0000.
                var message = SendMessage(PerseusCommands.SetLEDOnOff + (on ? '1' : '0'));
                if (message != null)
                {
                    ParseMessage(message);
                    TimeUntilNextUpdate = 50;
                }
            }
            finally
            {
                MessagePending = false;
            }
        }

        internal bool isMoving { get { return ismoving; } }

        internal string[] ComPorts
        {
            get { return System.IO.Ports.SerialPort.GetPortNames(); }
        }

        internal string ComPort
        {
            get
            {
                return this.SharedSerial.PortName;
            }
            set
            {
                this.SharedSerial.PortName = value;
            }
        }

        private string SendMessage(string message)
        {
            lock (lockObject)
            {
                // Dropping stale input first keeps an earlier unsolicited line from being read as
                // this reply; whatever follows the reply line is dropped as well.
                this.SharedSerial.DiscardInBuffer();
                // WriteLine appends the port's NewLine, and ReadLine returns the reply without it.
                this.SharedSerial.WriteLine(message);
                string returnResult = this.SharedSerial.ReadLine();
                this.SharedSerial.DiscardInBuffer();
                return returnResult;
            }
        }

        internal string FirmwareVersion
        {
            get { return FWVersion; }
        }

        #region Event Handlers

        internal event EventHandler NewPort;

        #endregion

        private string GetMessage()
        {
            lock (lockObject)
            {
                // More than two waiting bytes are read as a line the device sent on its own; with
                // two or fewer, the partial data is discarded and null is returned.
                if (this.SharedSerial.BytesToRead > 2)
                {
                    string returnResult = this.SharedSerial.ReadLine();
                    this.SharedSerial.DiscardInBuffer();
                    return returnResult;
                }
                this.SharedSerial.DiscardInBuffer();
                return null;
            }
        }

        internal bool Connected
        {
            get { return this.SharedSerial.IsOpen; }
            set
            {
                lock (lockObject)
                {
                    // processing to make the serial port connect or disconnect to the instrument (if necessary)
                    if (value)
                    {
                        System.Threading.Thread.Sleep(100);
                        // Raised before Open so the timer, which acts as soon as the port is open,
                        // stays out of the handshake.
                        this.MessagePending = true;
                        this.SharedSerial.Open();

                        string response = string.Empty;

                        // this is command 0x52, which is the capital R character
                        try
                        {
                            // Any reply containing '!' counts as success; a read timeout or any
                            // other reply closes the port and throws NotConnectedException.
                            response = SendMessage(PerseusCommands.Connect);
                        }
                        catch
                        {
                            this.SharedSerial.Close();
                            throw new ASCOM.NotConnectedException("Error Connecting to Perseus, Check COM Port.");
                        }
                        if (!response.Contains("!"))
                        {
                            this.SharedSerial.Close();
                            throw new ASCOM.NotConnectedException("Error Connecting to Perseus, Check COM Port.");
                        }
                        try
                        {
                            // A failed board query sets Gen3Board false, and the connect still
                            // goes on.
                            response = SendMessage(PerseusCommands.GetBoardNumber);
                            if (response == "3") Gen3Board = true;
                        } catch
                        {
                            Gen3Board = false;
                        }
                        // A failed firmware query closes the port again, as a failed handshake does.
                        try
                        {
                            // The firmware reply is kept as returned, replacing the initial
                            // "NONE".
                            FWVersion = SendMessage(PerseusCommands.GetFirmwareVersion);
                        }
                        catch
                        {
                            this.SharedSerial.Close();
                            throw new ASCOM.NotConnectedException("Error Connecting to Perseus, Check COM Port.");
                        }
                        // Clearing the flag only after all three queries lets the timer start
                        // polling.
                        this.MessagePending = false;
                    }
                    else
                    {
                        // Once the port is closed, the timer skips all work on later ticks.
                        this.SharedSerial.Close();
                    }
                }
            }
        }


    }
}
