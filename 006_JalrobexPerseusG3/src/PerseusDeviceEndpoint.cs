namespace Jalrobex.PerseusG3
{
    using System.IO.Ports;
    using System.Net;

    /// <summary>
    /// Where a hub is reached: an IP address gives a TCP endpoint, anything else names a serial port.
    /// </summary>
    public abstract class PerseusDeviceEndpoint
    {
        public static PerseusDeviceEndpoint FromConnectionString(string connectionString)
        {
            IPAddress address;
            if (IPAddress.TryParse(connectionString, out address))
            {
                return new TcpDeviceEndpoint(connectionString);
            }

            return new SerialDeviceEndpoint(connectionString);
        }
    }

    /// <summary>
    /// A hub on a serial port, at 115200 baud, 8 data bits, no parity, one stop bit.
    /// </summary>
    public class SerialDeviceEndpoint : PerseusDeviceEndpoint
    {
        public SerialDeviceEndpoint(string portName)
        {
            this.PortName = portName;
        }

        public string PortName { get; private set; }

        public int BaudRate { get { return 115200; } }

        public Parity Parity { get { return Parity.None; } }

        public int DataBits { get { return 8; } }

        public StopBits StopBits { get { return StopBits.One; } }

        public override string ToString()
        {
            return this.PortName;
        }
    }

    /// <summary>
    /// A hub on the network, always at the hub's fixed TCP port.
    /// </summary>
    public class TcpDeviceEndpoint : PerseusDeviceEndpoint
    {
        public const int HubTcpPort = 10001;

        public TcpDeviceEndpoint(string hostName)
        {
            this.HostName = hostName;
        }

        public string HostName { get; private set; }

        public int Port { get { return HubTcpPort; } }

        public override string ToString()
        {
            return this.HostName + ":" + this.Port;
        }
    }
}
