// Stand-in for Mirror.NetworkManager (Mirror): host mode in one process: start/stop, scene changes, player creation, callbacks.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }
    public enum PlayerSpawnMethod { Random, RoundRobin }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; internal set; }
        public static string networkSceneName { get; protected internal set; } = "";

        public bool dontDestroyOnLoad = true;
        public string offlineScene = "";
        public string onlineScene = "";
        public GameObject playerPrefab;
        public bool autoCreatePlayer = true;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public NetworkManagerMode mode { get; private set; }
        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;
        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        string loadingScene;
        bool finishStartHostPending;

        public virtual void Awake()
        {
            StandIn.Network.Init();
            if (singleton != null && singleton != this && dontDestroyOnLoad)
            {
                Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                Destroy(gameObject);
                return;
            }
            singleton = this;
            if (dontDestroyOnLoad)
            {
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
            networkSceneName = offlineScene;
        }

        public virtual void Start() { }
        public virtual void OnDestroy() { }

        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
            mode = NetworkManagerMode.Host;
            NetworkServer.Listen();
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
            NetworkClient.Connect();
            OnStartHost();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded) NetworkServer.SpawnSceneObjects(scene);
            }
            foreach (var identity in NetworkServer.Spawned()) if (identity.netId != 0) identity.StartClient();
            OnStartClient();
            OnServerConnect(NetworkServer.localConnection);
            OnClientConnect();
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
            startPositionIndex = 0;
            if (!string.IsNullOrWhiteSpace(offlineScene)) SceneManager.LoadScene(offlineScene);
            networkSceneName = "";
        }

        // On the host this stops the local client only; the server keeps running.
        public void StopClient()
        {
            if (mode != NetworkManagerMode.Host) return;
            OnServerDisconnect(NetworkServer.localConnection);
            OnClientDisconnect();
            OnStopClient();
            foreach (var identity in NetworkServer.Spawned()) identity.StopClient();
            NetworkClient.Clear();
            mode = NetworkManagerMode.ServerOnly;
        }

        // ---- start positions (NetworkStartPosition) ----

        public static List<Transform> startPositions = new List<Transform>();
        public static int startPositionIndex;
        public PlayerSpawnMethod playerSpawnMethod;

        public static void RegisterStartPosition(Transform start) => startPositions.Add(start);
        public static void UnRegisterStartPosition(Transform start) => startPositions.Remove(start);

        public Transform GetStartPosition()
        {
            startPositions.RemoveAll(t => t == null);
            if (startPositions.Count == 0) return null;
            if (playerSpawnMethod == PlayerSpawnMethod.Random) return startPositions[Random.Range(0, startPositions.Count)];
            var start = startPositions[startPositionIndex % startPositions.Count];
            startPositionIndex = (startPositionIndex + 1) % startPositions.Count;
            return start;
        }

        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
            NetworkClient.ready = false;
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            startPositionIndex = 0;
            startPositions.Clear();
            loadingScene = newSceneName;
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
            if (NetworkClient.active) OnClientSceneChanged();
            // The other clients load the scene too, get ready and ask for a player again.
            foreach (var conn in NetworkServer.connections.Values.Where(c => c.connectionId != 0).ToArray())
            {
                OnServerReady(conn);
                if (autoCreatePlayer && conn.identity == null) AddPlayer(conn);
            }
        }

        // Host client: get ready and ask for a player, as NetworkClient.Ready / AddPlayer would.
        void ReadyAndAddPlayer()
        {
            if (!NetworkClient.ready) { NetworkClient.ready = true; OnServerReady(NetworkServer.localConnection); }
            if (autoCreatePlayer && NetworkClient.localPlayer == null) AddPlayer(NetworkServer.localConnection);
        }

        // The server's side of a client's AddPlayer request.
        internal void AddPlayer(NetworkConnectionToClient conn)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            if (!playerPrefab.TryGetComponent(out NetworkIdentity _)) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
            if (conn.identity != null) { Debug.LogError("There is already a player for this connection."); return; }
            OnServerAddPlayer(conn);
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            var player = Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn) => NetworkServer.DestroyPlayerForConnection(conn);
        public virtual void OnServerReady(NetworkConnectionToClient conn) { }
        public virtual void OnServerChangeScene(string newSceneName) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnClientConnect() => ReadyAndAddPlayer();
        public virtual void OnClientDisconnect() { }
        public virtual void OnClientSceneChanged() => ReadyAndAddPlayer();
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartHost() { }
        public virtual void OnStopHost() { }
    }
}
