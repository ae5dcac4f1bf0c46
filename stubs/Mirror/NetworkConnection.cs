// Stand-in for Mirror.NetworkConnection / NetworkConnectionToClient / NetworkConnectionToServer (Mirror): in-process connections.
using System.Collections.Generic;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        protected NetworkConnection(int connectionId) { this.connectionId = connectionId; }

        public abstract void Send<T>(T message) where T : struct, NetworkMessage;
        public abstract void Disconnect();
        public override string ToString() => $"connection({connectionId})";
    }

    // The host's own connection (id 0) and the extra in-process players (1, 2, ...).
    public class NetworkConnectionToClient : NetworkConnection
    {
        internal NetworkConnectionToClient(int connectionId) : base(connectionId) { }

        // One process is the one client: whichever connection a message is sent to, the local client handles it.
        public override void Send<T>(T message) => NetworkClient.Invoke(message);

        public override void Disconnect()
        {
            if (connectionId == 0) { if (NetworkManager.singleton != null) NetworkManager.singleton.StopHost(); }
            else StandIn.Network.RemoveRemotePlayer(this);
        }
    }

    // The local client's side of the host connection.
    public class NetworkConnectionToServer : NetworkConnection
    {
        internal NetworkConnectionToServer() : base(0) { }

        public override void Send<T>(T message) => NetworkServer.Invoke(NetworkServer.localConnection, message);

        public override void Disconnect()
        {
            if (NetworkManager.singleton != null) NetworkManager.singleton.StopHost();
        }
    }
}
