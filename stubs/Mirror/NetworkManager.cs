// Stand-in for Mirror.NetworkManager (Mirror): host mode in one process: start/stop, scene changes, player creation, callbacks;
// as the application quits, a host stops its client and server (StopHost), so their stop callbacks save as on leaving.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    /// <summary>
    /// Mirror's enum also has ClientOnly; this stub has no client-only mode, and ServerOnly is
    /// reached only by StopClient on a host.
    /// </summary>
    public enum NetworkManagerMode { Offline, ServerOnly, Host }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }

        public string offlineScene = "";
        public string onlineScene = "";
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public NetworkManagerMode mode { get; private set; }

        string loadingScene;
        bool finishStartHostPending;

        void Awake()
        {
            StandIn.Network.Init();
            if (singleton != null && singleton != this)
            {
                Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            transform.SetParent(null);
            // This stub always keeps the manager across scene loads, while Mirror does so only
            // while its dontDestroyOnLoad setting is on.
            DontDestroyOnLoad(gameObject);
        }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            mode = NetworkManagerMode.Host;
            NetworkServer.Listen();
            // Mirror also raises OnStartHost when a host starts; this stub has no such callback.
            OnStartServer();
            if (!string.IsNullOrWhiteSpace(onlineScene) && SceneManager.GetActiveScene().name != onlineScene && onlineScene != offlineScene)
            {
                finishStartHostPending = true;
                ServerChangeScene(onlineScene);
            }
            else FinishStartHost();
        }

        void FinishStartHost()
        {
            NetworkClient.active = true;
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded) NetworkServer.SpawnSceneObjects(scene);
            }
            foreach (var identity in NetworkServer.Spawned()) if (identity.netId != 0) identity.StartClient();
            OnStartClient();
            OnServerConnect(NetworkServer.localConnection);
            ReadyAndAddPlayer();
        }

        public void StopHost()
        {
            if (mode != NetworkManagerMode.Host && mode != NetworkManagerMode.ServerOnly) return;
            if (mode == NetworkManagerMode.Host) OnStopHost();
            StopClient();
            OnStopServer();
            foreach (var conn in NetworkServer.connections.Values.Where(c => c.connectionId != 0).ToArray())
                StandIn.Network.RemoveRemotePlayer(conn);
            NetworkServer.Shutdown();
            mode = NetworkManagerMode.Offline;
            loadingScene = null;
            finishStartHostPending = false;
            if (!string.IsNullOrWhiteSpace(offlineScene)) SceneManager.LoadScene(offlineScene);
        }

        void OnApplicationQuit() => StopHost();

        // On the host this stops the local client only; the server keeps running.
        public void StopClient()
        {
            if (mode != NetworkManagerMode.Host) return;
            OnServerDisconnect(NetworkServer.localConnection);
            foreach (var identity in NetworkServer.Spawned()) identity.StopClient();
            NetworkClient.Clear();
            mode = NetworkManagerMode.ServerOnly;
        }

        // ---- start positions (NetworkStartPosition) ----

        public static List<Transform> startPositions = new List<Transform>();

        public static void RegisterStartPosition(Transform start) => startPositions.Add(start);
        public static void UnRegisterStartPosition(Transform start) => startPositions.Remove(start);

        public Transform GetStartPosition()
        {
            startPositions.RemoveAll(t => t == null);
            if (startPositions.Count == 0) return null;
            // This stub always picks a start position at random, while Mirror can also hand them
            // out round robin, as its playerSpawnMethod setting chooses.
            return startPositions[Random.Range(0, startPositions.Count)];
        }

        public void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            startPositions.Clear();
            loadingScene = newSceneName;
            // Unlike Mirror, this stub calls no OnServerChangeScene and sends clients no scene
            // message.
            SceneManager.LoadScene(newSceneName);
        }

        // Called once the scene objects of a freshly loaded scene are spawned.
        internal void SceneLoaded(Scene scene)
        {
            if (loadingScene == null || scene.name != loadingScene) return;
            loadingScene = null;
            if (finishStartHostPending)
            {
                finishStartHostPending = false;
                FinishStartHost();
                OnServerSceneChanged(scene.name);
                return;
            }
            OnServerSceneChanged(scene.name);
            if (NetworkClient.active) ReadyAndAddPlayer();
            // The other clients load the scene too and ask for a player again.
            foreach (var conn in NetworkServer.connections.Values.Where(c => c.connectionId != 0).ToArray())
                if (conn.identity == null) AddPlayer(conn);
        }

        // Host client: ask for a player, as NetworkClient.AddPlayer would.
        void ReadyAndAddPlayer()
        {
            if (NetworkClient.localPlayer == null) AddPlayer(NetworkServer.localConnection);
        }

        // The server's side of a client's AddPlayer request.
        internal void AddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (!playerPrefab.TryGetComponent(out NetworkIdentity _)) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            if (conn.identity != null) { Debug.LogError("There is already a player for this connection."); return; }
            OnServerAddPlayer(conn);
        }

        /// <summary>
        /// This stub's default is empty, while Mirror's default instantiates playerPrefab at
        /// GetStartPosition and passes it to NetworkServer.AddPlayerForConnection.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) { }
        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopHost() { }
    }
}
