/*
 * Chooses a channel from the endpoint parsed from the connection string. A serial endpoint gets a
 * serial channel with a new PerseusSerialPort, and any other endpoint gets TCP. A null or empty
 * string throws before parsing.
 */
namespace Jalrobex.PerseusG3
{
    using System;

    /// <summary>
    /// Makes the channel for a connection string: a serial port or TCP.
    /// </summary>
    internal static class CommunicationsChannelFactory
    {
        internal static ICommunicationChannel FromConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            var endpoint = PerseusDeviceEndpoint.FromConnectionString(connectionString);
            if (endpoint is SerialDeviceEndpoint)
            {
                return new SerialCommunicationChannel(endpoint, new PerseusSerialPort());
            }

            // Every endpoint that is not serial ends up here, not only TCP ones.
            return new TcpCommunicationChannel(endpoint);
        }
    }
}
