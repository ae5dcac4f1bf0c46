/*
 * Networked lobby entry for one player, built on Mirror. When the local player starts, it reads
 * its Steam ID and persona name, sends them to the server as a LobbyPlayerData snapshot by
 * command, and the server stores the ID in a synced field and registers the snapshot with the
 * lobby players service. Each ready toggle sends a fresh snapshot as an update. Starting the game
 * works only where the server is active, and loads the "Game" scene through the game network
 * manager.
 */
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Game.Infrastructure.Injection;
using Game.Infrastructure.Networks;
using Mirror;
using Steamworks;

namespace Game.Infrastructure.Core.Lobby
{
    public class LobbyPlayer : NetworkBehaviour
    {
        private ulong _steamId;
        private string _name;
        private bool _isReady;

        /// <summary>
        /// Written only on the server in CmdAddPlayerData and synced to clients, so Id holds the
        /// Steam ID on every copy of this player.
        /// </summary>
        [SyncVar] private ulong _playerId;

        private GameNetworkManager _networkManager;

        public ulong Id => _playerId;

        public override void OnStartLocalPlayer()
        {
            _steamId = SteamUser.GetSteamID().m_SteamID;
            _name = SteamFriends.GetPersonaName();

            _networkManager = NetworkManager.singleton as GameNetworkManager;

            CmdAddPlayerData(CreatePlayerData());
        }

        public void SetReady(bool isReady)
        {
            _isReady = isReady;
            CmdUpdatePlayerData(CreatePlayerData());
        }

        public void StartGame()
        {
            if (!NetworkServer.active) return;

            ServerStartGame();
        }

        private LobbyPlayerData CreatePlayerData()
        {
            return new LobbyPlayerData
            {
                Id = _steamId,
                Name = _name,
                IsReady = _isReady
            };
        }

        #region Commands

        private void ServerStartGame()
        {
            // _networkManager is assigned only in OnStartLocalPlayer, so StartGame must be called
            // on the host's own local player object.
            _networkManager.ServerLoadScene("Game");
        }

        [Command]
        private void CmdUpdatePlayerData(LobbyPlayerData lobbyPlayer)
        {
            var lobbyPlayersService = ServiceLocator.G.Get<ILobbyPlayersService>();
            lobbyPlayersService.UpdatePlayerData(lobbyPlayer);
        }

        [Command]
        private void CmdAddPlayerData(LobbyPlayerData lobbyPlayer)
        {
            // This runs on the server, so the value comes from the snapshot the owning client
            // sent.
            _playerId = lobbyPlayer.Id;
            var lobbyPlayersService = ServiceLocator.G.Get<ILobbyPlayersService>();
            lobbyPlayersService.RegisterPlayer(lobbyPlayer);
        }

        #endregion
    }
}
