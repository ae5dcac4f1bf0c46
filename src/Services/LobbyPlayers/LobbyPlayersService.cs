/*
 * Keeps the lobby's player list in a Mirror SyncList that only the server edits and clients
 * mirror, and turns list changes into C# events. The server adds, removes and replaces entries
 * matched by Id. Each client attaches to the list's add, remove and set callbacks when it starts,
 * then raises PlayerConnected, PlayerDisconnected or PlayerDataChanged from them. Entries already
 * present when a client starts are replayed as connections, and the callbacks are detached when
 * the object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Utils;
using Mirror;

namespace Game.Infrastructure.Core.Services.LobbyPlayers
{
    public class LobbyPlayersService : NetworkBehaviour, ILobbyPlayersService, IService
    {
        private readonly SyncList<LobbyPlayerData> _players = new();

        public event Action<LobbyPlayerData> PlayerConnected;
        public event Action<LobbyPlayerData> PlayerDisconnected;
        public event Action<LobbyPlayerData> PlayerDataChanged;

        public override void OnStartClient()
        {
            _players.OnAdd += OnPlayerAdded;
            _players.OnRemove += OnPlayerRemoved;
            _players.OnSet += OnPlayerDataChanged;

            // Entries already in the list when the client starts are announced here, so
            // subscribers see them as connections too.
            for (int i = 0; i < _players.Count; i++)
                OnPlayerAdded(i);
        }

        public List<LobbyPlayerData> GetConnectedPlayers()
        {
            return _players.ToList();
        }

        [Server]
        public void RegisterPlayer(LobbyPlayerData lobbyPlayer)
        {
            // Registering an Id that is already listed does nothing, so each Id appears at most
            // once.
            if (_players.Count(p => p.Id == lobbyPlayer.Id) == 0)
            {
                _players.Add(lobbyPlayer);
            }
        }

        [Server]
        public void UnregisterPlayer(LobbyPlayerData lobbyPlayer)
        {
            int index = _players.FindIndex(p => p.Id == lobbyPlayer.Id);
            if (index == -1)
            {
                this.Log("No player with id " + lobbyPlayer.Id);
                return;
            }
            
            _players.RemoveAt(index);
        }

        [Server]
        public void UpdatePlayerData(LobbyPlayerData lobbyPlayer)
        {
            int index = _players.FindIndex(p => p.Id == lobbyPlayer.Id);

            if (index == -1)
            {
                this.TargetLogWarning("No player with id " + lobbyPlayer.Id);
                return;
            }

            // The whole entry is replaced rather than edited in place, which is the change that
            // reaches clients as OnSet.
            _players[index] = lobbyPlayer;
        }

        private void OnPlayerAdded(int index)
        {
            PlayerConnected?.Invoke(_players[index]);
        }

        private void OnPlayerRemoved(int index, LobbyPlayerData lobbyPlayer)
        {
            PlayerDisconnected?.Invoke(lobbyPlayer);
        }
        
        private void OnPlayerDataChanged(int index, LobbyPlayerData oldData)
        {
            PlayerDataChanged?.Invoke(_players[index]);
        }

        private void OnDestroy()
        {
            // The handlers were attached only in OnStartClient, so only a client has any to
            // detach.
            if (!isClient) return;
            
            _players.OnAdd -= OnPlayerAdded;
            _players.OnRemove -= OnPlayerRemoved;
            _players.OnSet -= OnPlayerDataChanged;
        }
    }
}
