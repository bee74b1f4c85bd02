/*
 * Wraps a serial port as a line-based channel: Open copies the serial endpoint's settings onto the
 * port, opens it and requires a reply to a probe before subscribing to its data events. Incoming
 * chunks are joined into newline-terminated lines through a shared receive buffer and raised in
 * batches by DataReceived, while Send writes raw text and Close or Dispose release the port.
 */
namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public class SerialCommunicationChannel : ICommunicationChannel, IDisposable
    {
        private const string LineTerminatorValue = "\n";

        internal readonly SerialDeviceEndpoint endpoint;

        private bool disposed;

        /// <summary>
        /// Holds text received after the last newline, carried across data events until its
        /// terminator arrives.
        /// </summary>
        internal readonly StringBuilder ReceiveBuffer = new StringBuilder();

        /// <summary>
        /// A null port falls back to a new PerseusSerialPort; any endpoint that is not a
        /// SerialDeviceEndpoint is rejected.
        /// </summary>
        public SerialCommunicationChannel(PerseusDeviceEndpoint deviceEndpoint, ISerialPort port = null)
        {
            Port = port ?? new PerseusSerialPort();
            if (!(deviceEndpoint is SerialDeviceEndpoint)) {
                throw new ArgumentException("Expected a SerialDeviceEndpoint");
            }

            endpoint = deviceEndpoint as SerialDeviceEndpoint;
        }

        public ISerialPort Port { get; private set; }

        public void Open()
        {
            // Closing first also detaches the handler, so reopening does not attach it twice.
            if (Port.IsOpen) {
                Close();
            }

            Port.PortName = endpoint.PortName;
            Port.BaudRate = endpoint.BaudRate;
            Port.Parity = endpoint.Parity;
            Port.DataBits = endpoint.DataBits;
            Port.StopBits = endpoint.StopBits;
            Port.Open();
            IsOpen = Port.IsOpen;
            if (Port.IsOpen) {
                // The fixed probe is written and any reply is read directly after 200 ms; an empty
                // reply closes the port and throws. The handler is attached only afterwards, so
                // subscribers never see this reply.
                Port.Write("<R123GETSTA>");
                Thread.Sleep(200);
                var dataIn = Port.ReadExisting();
                if (dataIn == null || dataIn == "") {
                    IsOpen = false;
                    Port.Close();
                    throw new Exception("Unable to connect to serial port: " + endpoint.PortName);
                }
            }

            Port.DataReceived += HandleSerialDataReceivedEvent;
        }

        public void Close()
        {
            IsOpen = false;
            Port.DataReceived -= HandleSerialDataReceivedEvent;
            Port.Close();
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public virtual void Send(string txData)
        {
            try {
                Port.Write(txData);
            }
            catch (TimeoutException) {
                Close();
                throw;
            }
            catch {
                throw;
            }
        }

        public bool IsOpen { get; private set; }

        private void HandleSerialDataReceivedEvent(object sender, SerialDataReceivedEventArgs e)
        {
            switch (e.EventType) {
                case SerialData.Chars:
                    // Drains everything buffered on the port; empty reads raise nothing,
                    // end-of-file is ignored and other event types throw.
                    var receivedData = Port.ReadExisting();
                    if (!string.IsNullOrEmpty(receivedData)) {
                        ProcessReceivedData(receivedData);
                    }
                    break;
                case SerialData.Eof:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Data without a terminator is only buffered. With buffer "ab" and input "c\nd", the parts
        /// are "c" and "d": "c" joins the buffer, then "d" flushes "abc" as a line and stays
        /// buffered. A trailing terminator leaves an empty part that flushes the buffer. Lines are
        /// added only from a non-empty buffer, so empty lines are never emitted.
        /// </summary>
        private void ProcessReceivedData(string receivedData)
        {
            if (!receivedData.Contains(LineTerminatorValue)) {
                ReceiveBuffer.Append(receivedData);
                return;
            }

            var split = receivedData.Split(new[] { LineTerminatorValue }, StringSplitOptions.None);
            var linesToSend = new List<string>(split.Length);
            var first = true;
            foreach (var str in split) {
                if (string.IsNullOrEmpty(str) && ReceiveBuffer.Length > 0) {
                    linesToSend.Add(ReceiveBuffer.ToString());
                    ReceiveBuffer.Length = 0;
                    continue;
                }
                if (!first && ReceiveBuffer.Length > 0) {
                    linesToSend.Add(ReceiveBuffer.ToString());
                    ReceiveBuffer.Length = 0;
                }
                ReceiveBuffer.Append(str);
                first = false;
            }
            if (linesToSend.Any()) {
                OnDataReceived(linesToSend);
            }
        }

        private void OnDataReceived(IEnumerable<string> linesToSend)
        {
            var args = new DataReceivedEventArgs(linesToSend);
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = DataReceived;
            if (handler != null) {
                handler(this, args);
            }
        }

        public override string ToString()
        {
            return string.Format("IsOpen: {0}, Endpoint: {1}", IsOpen, endpoint);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a disposing call touches Port, because during finalization that managed object may
        /// already be finalized; the flag turns repeated calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) {
                if (disposing && Port != null) {
                    if (Port.IsOpen) {
                        Port.Close();
                    }
                    Port.Dispose();
                }

                disposed = true;
            }
        }

        ~SerialCommunicationChannel()
        {
            Dispose(false);
        }
    }
}
