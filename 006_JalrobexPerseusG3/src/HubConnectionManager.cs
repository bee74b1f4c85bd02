using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Jalrobex.PerseusG3
{
    /// <summary>
    /// Each instance keeps its own hub and client list, so drivers on other connections do not
    /// meet. The managers are found by their hub when that hub fails.
    /// </summary>
    internal class HubConnectionManager : IConnectionManager
    {
        private static readonly ConditionalWeakTable<HubController, HubConnectionManager> managers = new ConditionalWeakTable<HubController, HubConnectionManager>();

        private readonly HubController hub;

        public HubConnectionManager(HubController hubextern)
        {
            hub = hubextern;
            managers.Add(hub, this);
        } 
        
        public HubController HubController
        {
            get
            {
                return hub;
            }
        }

        public ICollection<Guid> ConnectedClients
        {
            get { return clients; }
        }

        public string ConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets the connection string which the implementer will use to configure the communications channel.
        /// </summary>
        /// <param name="connectionString">a valid connection string</param>
        public void SetHubConnectionEndpoint(string connectionString)
        {
            // The channel is closed before it is replaced. It is reopened only if clients remain,
            // so a change made with no clients leaves it closed.
            hub.Close();
            this.ConnectionString = connectionString;
            var channel = CommunicationsChannelFactory.FromConnectionString(connectionString);
            hub.SetCommunicationsChannel(channel);

            // If a client is already connected, connect automatically
            if (this.ConnectedClientCount > 0)
            {
                hub.Open();
            }
        }

        /// <summary>
        /// Connect a new client and add it to the channel's idea of how many clients are connected.
        /// </summary>
        /// <param name="clientId"></param>
        public void ConnectClient(Guid clientId)
        {      
            // Ensure that the underlying communications channel is connected
            if (!hub.IsOpen)
            {
                try
                {
                    // The channel is opened before the client is recorded, so a failed open leaves
                    // the client unregistered.
                    hub.Open();
                }
                catch
                {
                    throw;
                }
                
            }

            // Connecting the same ID twice is a no-op, so one disconnect is enough to remove it.
            if (!clients.Contains(clientId))
            {
                clients.Add(clientId);
            }
        }

        /// <summary>
        /// Disconnect a client and remove it from the channel so that final channel disconnection can occur.
        /// </summary>
        /// <param name="clientId"></param>
        public void DisconnectClient(Guid clientId)
        {
            if (clients.Contains(clientId))
            {
                clients.Remove(clientId);
            }

            // The channel closes only when the last client leaves.
            if (hub.IsOpen && clients.Count == 0)
            {
                hub.Close();
            }
        }

        internal static void DisconnectAll(HubController failedHub)
        {
            // This is called after repeated status failures. It drops every client of that hub, so
            // Connected then reports false for all of them.
            HubConnectionManager manager;
            if (managers.TryGetValue(failedHub, out manager))
            {
                manager.clients.Clear();
            }
            failedHub.Close();
            
        }

        public Guid GetNewClientId()
        {
            return Guid.NewGuid();
        }

        public bool IsClientConnected(Guid clientId)
        {
            return clients.Contains(clientId);
        }

        public int ConnectedClientCount
        {
            get { return clients.Count; }
        }

        private readonly List<Guid> clients = new List<Guid>();
    }
}
