namespace Jalrobex.PerseusG3
{
    using System;
    using System.Collections.Generic;

    using NodaTime;

    /// <summary>
    /// A state of the reply parser: it takes one line and returns the next state.
    /// </summary>
    internal interface IParserState
    {
        IParserState ProcessIncomingLine(string payload);
    }

    /// <summary>
    /// Data read from a device at a known time.
    /// </summary>
    public interface ITimestampedData
    {
        Instant ValidAt { get; }
    }

    /// <summary>
    /// Shares one hub among the clients that connect to it.
    /// </summary>
    internal interface IConnectionManager
    {
        HubController HubController { get; }

        ICollection<Guid> ConnectedClients { get; }

        string ConnectionString { get; }

        int ConnectedClientCount { get; }

        void SetHubConnectionEndpoint(string connectionString);

        void ConnectClient(Guid clientId);

        void DisconnectClient(Guid clientId);

        Guid GetNewClientId();

        bool IsClientConnected(Guid clientId);
    }

    /// <summary>
    /// A position outside the range a device accepts.
    /// </summary>
    public class PositionOutOfRangeException : ArgumentOutOfRangeException
    {
        public PositionOutOfRangeException(string paramName, int position, int maxPosition)
            : base(paramName, position, string.Format("Position {0} is out of range; the maximum is {1}.", position, maxPosition))
        {
        }
    }
}
