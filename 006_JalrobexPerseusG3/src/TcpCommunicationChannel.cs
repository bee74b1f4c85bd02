/*
 * Connects an IPv4 TCP socket to a device endpoint, sends ASCII text, and reads incoming data in a
 * continuous asynchronous loop, raising DataReceived with each chunk split into lines. Open must
 * be called before Send: it connects, marks the channel open and starts the first receive. Each
 * completed receive decodes the bytes, notifies subscribers and starts the next receive while
 * IsOpen and Socket are both set. Close, a disposed socket or a peer shutdown clears them and ends
 * the loop.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Diagnostics;

namespace Jalrobex.PerseusG3
{
    public class TcpCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Holds the buffer and socket for one asynchronous read; BeginReceive creates a fresh
        /// instance for every read.
        /// </summary>
        public class ReceiveStateObject
        {
            internal const int RxBufferSize = 1024;
            internal Socket rxSocket = null;
            internal byte[] buffer = new byte[RxBufferSize];
            internal StringBuilder sb = new StringBuilder();
        }

        internal Socket Socket = null;
        internal TcpDeviceEndpoint endpoint;
        private bool disposed = false;
        private static readonly string[] LineEndings = new string[]
            {"\r\n", // Windows
                "\r", // Mac OS 9
                "\n", // Unix & modern
            };

        public TcpCommunicationChannel(PerseusDeviceEndpoint deviceEndpoint)
        {
            // A null endpoint also fails this test, so it raises the same ArgumentException as a
            // wrong endpoint type.
            if (!(deviceEndpoint is TcpDeviceEndpoint))
            {
                throw new ArgumentException("Expected a TcpDeviceEndpoint");
            }
            endpoint = deviceEndpoint as TcpDeviceEndpoint;

        }
        public void Open()
        {
            try
            {
                // Connect blocks until connected or throws; an exception propagates before IsOpen
                // is set, so a failed Open leaves the channel closed.
                Socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
                Socket.Connect(endpoint.HostName, endpoint.Port);
            }
            catch
            {
                throw;
            }
            // IsOpen must be true before the first receive, because OnDataReceived returns at once
            // while it is false.
            IsOpen = true;
            BeginReceive();
        }

        public void Close()
        {
            // Clearing IsOpen first makes a pending receive callback return without calling
            // EndReceive or starting another read.
            IsOpen = false;
            if (Socket != null)
            {
                // The argument lets the socket wait up to 5 seconds for queued outgoing data
                // before closing.
                Socket.Close(5);
            }
            Socket = null;
        }

        public bool IsOpen { get; private set; }
        /// <summary>
        /// Socket is null until Open succeeds and after Close. Characters outside ASCII are encoded
        /// as '?'.
        /// </summary>
        public virtual void Send(string txData)
        {
            byte[] txBuffer = System.Text.Encoding.ASCII.GetBytes(txData);
            Socket.Send(txBuffer);
        }
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        private void BeginReceive()
        {
            ReceiveStateObject rso = new ReceiveStateObject();
            rso.rxSocket = Socket;
            Socket.BeginReceive(rso.buffer, 0, ReceiveStateObject.RxBufferSize, SocketFlags.None, OnDataReceived, rso);
        }

        private void OnDataReceived(IAsyncResult asyncResult)
        {
            if (!IsOpen)
                return;
            var state = asyncResult.AsyncState as ReceiveStateObject;
            try
            {
                int receivedLength = state.rxSocket.EndReceive(asyncResult);
                // A zero-length read means the peer has closed the connection, so the channel
                // closes and no other read starts.
                if (receivedLength > 0)
                {
                    // Each read is decoded on its own, so a line that spans two reads reaches
                    // subscribers in two separate events.
                    var rxData = new DataReceivedEventArgs(Encoding.ASCII.GetString(state.buffer, 0, receivedLength).ToCollectionOfLines(LineEndings));
                    var c = DataReceived;
                    if (c != null)
                    {
                        c(this, rxData);
                    }

                    state = new ReceiveStateObject();
                    state.rxSocket = Socket;
                }
                else
                {
                    Close();
                }
            }
            catch (SocketException e)
            {
                EventLogger.LogMessage(e.Message, System.Diagnostics.TraceLevel.Error);
            }
            catch (ObjectDisposedException e)
            {
                EventLogger.LogMessage("Receive stopping because the socket was disposed" + "\n{0}" + e, System.Diagnostics.TraceLevel.Error);
                Socket = null;
                IsOpen = false;
            }
            finally
            {
                // Start the next read only while open with a socket. A SocketException from
                // EndReceive is logged and reading goes on, but the disposed-socket path clears
                // both values, so the loop stops. A Close on another thread can still take the
                // socket away before the read starts; that ends the loop too.
                if (IsOpen && Socket!=null)
                {
                    try
                    {
                        BeginReceive();
                    }
                    catch (Exception e)
                    {
                        EventLogger.LogMessage("Socket exception when calling BeginReceive(), the socket may be dead." + "\n" + e, TraceLevel.Error);
                    }
                }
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
        /// The disposed flag makes repeated calls do nothing. When called from the finalizer,
        /// disposing is false and the socket is not closed.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Close();
                }
                disposed = true;
            }
        }

        ~TcpCommunicationChannel()
        {
            Dispose(false);
        }
    }
}
