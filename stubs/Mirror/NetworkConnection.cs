// Stand-in for Mirror.NetworkConnectionToClient (Mirror): in-process connections.
using System.Collections.Generic;

namespace Mirror
{
    // The host's own connection (id 0) and the extra in-process players (1, 2, ...).
    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        internal NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }

        // One process is the one client: whichever connection a message is sent to, the local client handles it.
        public void Send<T>(T message) where T : struct, NetworkMessage => NetworkClient.Invoke(message);

        public void Disconnect()
        {
            if (connectionId == 0) { if (NetworkManager.singleton != null) NetworkManager.singleton.StopHost(); }
            else StandIn.Network.RemoveRemotePlayer(this);
        }
    }
}
