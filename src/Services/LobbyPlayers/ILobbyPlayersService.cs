/*
 * Declares the lobby roster: three methods that each take one LobbyPlayerData, a query returning
 * the connected list, and three events that each carry one entry.
 */
using System;
using System.Collections.Generic;
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Services.LobbyPlayers
{
    public interface ILobbyPlayersService : IService
    {
        event Action<LobbyPlayerData> PlayerConnected;
        event Action<LobbyPlayerData> PlayerDisconnected;
        event Action<LobbyPlayerData> PlayerDataChanged;

        List<LobbyPlayerData> GetConnectedPlayers();
        void RegisterPlayer(LobbyPlayerData lobbyPlayer);
        void UnregisterPlayer(LobbyPlayerData lobbyPlayer);
        void UpdatePlayerData(LobbyPlayerData lobbyPlayer);
    }
}
