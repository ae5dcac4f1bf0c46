// Stand-in for remote Mirror clients (host side): extra players as in-process connections; drives SyncVar hooks each frame.
// Host API (namespace StandIn):
//   Network.AddRemotePlayer()      a new connection (ids 1, 2, ...): OnServerConnect, then OnServerAddPlayer
//   Network.RemoveRemotePlayer(c)  that player leaves: OnServerDisconnect (the default destroys its objects)
//   Network.Received(c)            the messages sent to that connection, in order (they never reach the host's client)
using System;
using System.Collections.Generic;
using Mirror;

namespace StandIn
{
    public static class Network
    {
        static Network()
        {
            Engine.NetworkSync += Sync;
            Engine.Resetting += Clear;
        }

        internal static void Init() { }

        public static NetworkConnectionToClient AddRemotePlayer()
        {
            var manager = NetworkManager.singleton;
            if (manager == null || !NetworkServer.active) throw new InvalidOperationException("AddRemotePlayer needs a running host.");
            var conn = new NetworkConnectionToClient(NetworkServer.NextConnectionId());
            NetworkServer.connections[conn.connectionId] = conn;
            manager.OnServerConnect(conn);
            if (NetworkServer.connections.ContainsKey(conn.connectionId)) manager.AddPlayer(conn);  // else refused in OnServerConnect
            return conn;
        }

        public static void RemoveRemotePlayer(NetworkConnectionToClient conn)
        {
            if (conn.connectionId == 0 || !NetworkServer.connections.Remove(conn.connectionId)) return;
            if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerDisconnect(conn);
        }

        public static IReadOnlyList<NetworkMessage> Received(NetworkConnectionToClient conn) => conn.received;

        // What a client receiving the frame's state updates would do: call the hooks of changed SyncVars.
        static void Sync()
        {
            NetworkServer.FinishSceneLoads();
            if (!NetworkClient.active) return;
            foreach (var identity in NetworkServer.Spawned())
            {
                if (identity == null) { NetworkServer.spawned.Remove(identity.netId); continue; }  // destroyed without OnDestroy
                if (identity.isClient)
                    foreach (var b in identity.NetworkBehaviours)
                        if (b != null) b.SyncHooks();
            }
        }

        static void Clear()
        {
            NetworkServer.Clear();
            NetworkClient.Clear();
            NetworkManager.singleton = null;
            NetworkManager.startPositions.Clear();
        }
    }
}
