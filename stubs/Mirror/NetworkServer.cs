// Stand-in for Mirror.NetworkServer (Mirror): the host's server half in one process: spawning, connections, SendToAll (through each connection's Send).
// Only what a scene was built with spawns as its scene objects; what the game instantiates spawns by its own Spawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Mirror
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        internal static NetworkConnectionToClient localConnection;
        static uint nextNetId = 1;
        static int nextConnectionId = 1;

        static NetworkServer() => StandIn.Network.Init();

        /// <summary>
        /// This stub sends to every connection, ready or not, while Mirror's SendToAll also takes a
        /// channel and a sendToReadyOnly flag.
        /// </summary>
        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            if (!active) { Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active"); return; }
            foreach (var conn in connections.Values.ToList()) conn.Send(message);
        }

        public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
        {
            if (!active) { Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            if (!obj.TryGetComponent(out NetworkIdentity identity)) { Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}"); return; }
            if (identity.netId != 0) { Debug.LogWarning($"{identity} with netId={identity.netId} was already spawned."); return; }
            SpawnIdentity(identity, ownerConnection);
        }

        internal static void SpawnIdentity(NetworkIdentity identity, NetworkConnectionToClient owner)
        {
            identity.netId = nextNetId++;
            spawned[identity.netId] = identity;
            identity.connectionToClient = owner;
            owner?.owned.Add(identity);
            identity.StartServer();
            if (NetworkClient.active && identity.netId != 0) identity.StartClient();
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) return;
            if (!active) { Debug.LogWarning("NetworkServer.Destroy() called without an active server."); return; }
            if (obj.TryGetComponent(out NetworkIdentity identity))
            {
                // As Mirror's destroy (not reset): the object keeps its net id until it is gone at the frame's end.
                uint netId = identity.netId;
                identity.Unspawn();
                identity.netId = netId;
            }
            Object.Destroy(obj);
        }

        /// <summary>
        /// This stub returns nothing, while Mirror's AddPlayerForConnection returns whether the
        /// player was added.
        /// </summary>
        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (!player.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogWarning($"AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}");
                return;
            }
            if (conn.identity != null) { Debug.Log("AddPlayer: player object already exists"); return; }
            conn.identity = identity;
            if (conn == localConnection) NetworkClient.localPlayer = identity;
            if (identity.netId == 0) SpawnIdentity(identity, conn);
        }

        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            foreach (var identity in conn.owned.OrderBy(i => i.netId).ToArray())
                if (identity != null) Destroy(identity.gameObject);
            if (conn.identity != null) Destroy(conn.identity.gameObject);
            conn.identity = null;
        }

        // ---- host plumbing (NetworkManager, StandIn.Network) ----

        internal static IEnumerable<NetworkIdentity> Spawned() => spawned.Values.OrderBy(i => i.netId).ToArray();

        internal static void Listen()
        {
            active = true;
            localConnection = new NetworkConnectionToClient(0);
            connections[0] = localConnection;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        internal static int NextConnectionId() => nextConnectionId++;

        // Spawns the scene objects (what the scene was built with, not what the game instantiated there)
        // of every loaded scene (StartHost) or of one scene that finished loading.
        internal static void SpawnSceneObjects(Scene scene)
        {
            var identities = scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<NetworkIdentity>(true))
                .Where(i => i.sceneObject).ToArray();
            foreach (var identity in identities)  // as Mirror does for scene objects
                if (!identity.gameObject.activeSelf) identity.gameObject.SetActive(true);
            foreach (var identity in identities)
                if (identity != null && identity.netId == 0 && identity.gameObject.activeInHierarchy) SpawnIdentity(identity, null);
        }

        static readonly List<Scene> loadedScenes = new List<Scene>();

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (active) loadedScenes.Add(scene);
        }

        // Mirror's LateUpdate seeing a scene load done: spawn the scene's objects, then the manager's scene change.
        internal static void FinishSceneLoads()
        {
            foreach (var scene in loadedScenes.ToArray())
            {
                loadedScenes.Remove(scene);
                if (!active || !scene.isLoaded) continue;
                SpawnSceneObjects(scene);
                if (NetworkManager.singleton != null) NetworkManager.singleton.SceneLoaded(scene);
            }
        }

        internal static void Shutdown()
        {
            foreach (var identity in Spawned())
            {
                identity.Unspawn();
                // This stub unspawns scene objects but leaves them in place and active, while
                // Mirror resets them and deactivates them.
                if (!identity.sceneObject && identity != null) Object.Destroy(identity.gameObject);
            }
            Clear();
        }

        internal static void Clear()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            loadedScenes.Clear();
            active = false;
            connections.Clear();
            spawned.Clear();
            localConnection = null;
            nextNetId = 1;
            nextConnectionId = 1;
        }
    }
}
