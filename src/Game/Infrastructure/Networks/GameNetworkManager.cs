using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Lobby;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.Audio;
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Game.Infrastructure.Core.UI.MessageHandler;
using Game.Infrastructure.Networks.Messages;
using Game.Infrastructure.Utils;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Infrastructure.Networks
{
    /// <summary>
    /// Spawns the lobby player in the Lobby scene and the game player elsewhere, loads the station
    /// additively for a trip (scene objects are spawned as the scene loads) and writes each player's save when it leaves or the host stops.
    /// </summary>
    public class GameNetworkManager : NetworkManager
    {
        private const string StationScene = "GenerationTest";
        private const string LobbyScene = "Lobby";
        private const string SavePath = "Saves";

        /// <summary>
        /// Spawned for players in the Lobby scene; playerPrefab is the game player.
        /// </summary>
        [SerializeField] private GameObject _lobbyPlayerPrefab;
        [SerializeField] private ItemsDatabase _itemsDatabase;
        [SerializeField] private string _rejectReason = "The game has already started";

        /// <summary>
        /// Raised on the host when it stops, before its objects are destroyed.
        /// </summary>
        public event Action Disconnected;

        /// <summary>
        /// Server side: true when the station is loaded, false once it is unloaded again.
        /// </summary>
        public event Action<bool> ServerGameStateChanged;

        public bool GameStarted { get; private set; }

        private bool _runLost;

        public async UniTask StartGame()
        {
            if (GameStarted) return;

            await SceneManager.LoadSceneAsync(StationScene, LoadSceneMode.Additive).ToUniTask();

            GameStarted = true;
            ServerGameStateChanged?.Invoke(true);
        }

        public async UniTask StopGame()
        {
            if (!GameStarted) return;

            if (SceneManager.GetSceneByName(StationScene).isLoaded)
                await SceneManager.UnloadSceneAsync(StationScene).ToUniTask();

            GameStarted = false;
            ServerGameStateChanged?.Invoke(false);
        }

        public void ServerLoadScene(string sceneName)
        {
            ServerChangeScene(sceneName);
        }

        /// <summary>
        /// Moves a server object into a loaded scene before it is spawned; with unparent it is
        /// first taken out of its parent, as only root objects can change scene.
        /// </summary>
        public void MoveObjectToScene(NetworkIdentity identity, string sceneName, bool unparent = false)
        {
            if (identity == null) return;

            var scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.IsValid())
            {
                this.LogWarning($"Scene {sceneName} is not loaded");
                return;
            }

            if (unparent)
                identity.transform.SetParent(null);

            if (identity.transform.parent == null)
                SceneManager.MoveGameObjectToScene(identity.gameObject, scene);
        }

        /// <summary>
        /// The player's save as JSON, or an empty string when there is none.
        /// </summary>
        public string GetSave(string steamId)
        {
            string path = GetSavePath(steamId);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            _runLost = false;
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            base.OnServerSceneChanged(sceneName);

            // A lost run wipes the player saves with the quota, so they are not written again.
            var quota = ServiceLocator.G.Get<IQuotaService>();
            if (quota != null)
                quota.Lose += () => _runLost = true;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            NetworkClient.RegisterHandler<PlayItemSfxMessage>(OnPlayItemSfx);
            NetworkClient.RegisterHandler<GameConnectionRejectMessage>(OnConnectionRejected);
        }

        public override void OnServerConnect(NetworkConnectionToClient conn)
        {
            base.OnServerConnect(conn);

            if (!GameStarted) return;

            conn.Send(new GameConnectionRejectMessage { Reason = _rejectReason });
            conn.Disconnect();
        }

        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            var prefab = SceneManager.GetActiveScene().name == LobbyScene ? _lobbyPlayerPrefab : playerPrefab;
            var start = GetStartPosition();
            var player = start != null
                ? Instantiate(prefab, start.position, start.rotation)
                : Instantiate(prefab);

            player.name = $"{prefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            if (conn.identity != null)
            {
                SavePlayer(conn.identity);

                if (conn.identity.TryGetComponent(out LobbyPlayer lobbyPlayer))
                    ServiceLocator.G.Get<ILobbyPlayersService>()?.UnregisterPlayer(new LobbyPlayerData { Id = lobbyPlayer.Id });
            }

            base.OnServerDisconnect(conn);
        }

        public override void OnStopHost()
        {
            Disconnected?.Invoke();

            foreach (var conn in NetworkServer.connections.Values.ToList())
            {
                if (conn?.identity != null)
                    SavePlayer(conn.identity);
            }

            base.OnStopHost();
        }

        public override void OnStopServer()
        {
            GameStarted = false;
            base.OnStopServer();
        }

        private void SavePlayer(NetworkIdentity identity)
        {
            if (_runLost || !identity.TryGetComponent(out PlayerSaves saves)) return;

            var data = saves.GetData();
            if (string.IsNullOrEmpty(data.SteamId)) return;

            string path = GetSavePath(data.SteamId);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(data));
        }

        private static string GetSavePath(string steamId) =>
            Path.Combine(Application.persistentDataPath, SavePath, $"player_{steamId}.json");

        private void OnPlayItemSfx(PlayItemSfxMessage message)
        {
            var itemData = _itemsDatabase.Items.FirstOrDefault(i => i.Id == message.ItemId);
            if (itemData == null || itemData.AudioConfig == null)
            {
                this.LogWarning($"No audio config for item {message.ItemId}");
                return;
            }

            var clip = itemData.AudioConfig.GetClip(message.SoundHash);
            if (clip != null)
                ServiceLocator.G.Get<IAudioService>().PlaySfx(clip, message.Position, message.Volume);
        }

        private void OnConnectionRejected(GameConnectionRejectMessage message)
        {
            this.LogWarning("Connection rejected: " + message.Reason);

            var handler = FindObjectOfType<NetworkMessageHandler>();
            if (handler != null)
                handler.HandleReject(message);
        }
    }
}
