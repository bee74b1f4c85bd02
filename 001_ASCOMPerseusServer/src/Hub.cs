using System.Collections.Generic;
using Jalrobex;

namespace ASCOM.PerseusServer
{
    /// <summary>
    /// Keeps the clients of one shared device: each driver instance gets a unique id and is marked
    /// connected or not, so the device link can stay open while any client still uses it.
    /// </summary>
    public class Hub
    {
        private readonly string name;
        private readonly Dictionary<string, bool> clients = new Dictionary<string, bool>();
        private int lastId;

        public Hub(string name)
        {
            this.name = name;
        }

        public string GetUniqueDriverId(string progId)
        {
            lock (clients)
            {
                string id = progId + "#" + ++lastId;
                clients[id] = false;
                return id;
            }
        }

        public void ConnectClient(string id)
        {
            SetConnected(id, true);
        }

        public void DisconnectClient(string id)
        {
            SetConnected(id, false);
        }

        public void RemoveClient(string id)
        {
            if (id == null) return;
            lock (clients) clients.Remove(id);
            EventLogger.LogInfo(name + " hub: removed " + id);
        }

        public bool IsClientConnected(string id)
        {
            lock (clients) return clients.TryGetValue(id, out bool connected) && connected;
        }

        public bool aClientIsStillConnected
        {
            get { lock (clients) return clients.ContainsValue(true); }
        }

        private void SetConnected(string id, bool connected)
        {
            lock (clients) clients[id] = connected;
            EventLogger.LogInfo(name + " hub: " + id + (connected ? " connected" : " disconnected"));
        }
    }
}
