// Stand-in for Mirror.NetworkConnectionToClient (Mirror): in-process connections. A message sent to the host's
// own connection goes to the local client; one sent to a remote connection stays on it (StandIn.Network.Received).
using System.Collections.Generic;

namespace Mirror
{
    // The host's own connection (id 0) and the extra in-process players (1, 2, ...).
    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkIdentity identity { get; internal set; }
        public readonly HashSet<NetworkIdentity> owned = new HashSet<NetworkIdentity>();

        internal readonly List<NetworkMessage> received = new List<NetworkMessage>();

        internal NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            if (connectionId == 0) NetworkClient.Invoke(message);
            else received.Add(message);
        }

        public void Disconnect()
        {
            if (connectionId == 0) { if (NetworkManager.singleton != null) NetworkManager.singleton.StopHost(); }
            else StandIn.Network.RemoveRemotePlayer(this);
        }
    }
}
