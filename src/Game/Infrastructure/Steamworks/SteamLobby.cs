using Game.Infrastructure.Injection.ServiceLocator;
using Game.Infrastructure.Utils;
using Mirror;
using Steamworks;

namespace Game.Infrastructure.Steamworks
{
    /// <summary>
    /// Creates a Steam lobby and hosts the Mirror game in it; leaving stops host or client and
    /// returns to the main menu.
    /// </summary>
    public class SteamLobby : ILobby, IService
    {
        private const int MaxMembers = 4;

        private readonly Callback<LobbyCreated_t> _lobbyCreated;
        private CSteamID _lobbyId;
        private bool _creating;

        public SteamLobby()
        {
            _lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        }

        public void HostLobby(ELobbyType lobbyType)
        {
            if (_creating || NetworkServer.active || NetworkClient.active)
                return;

            _creating = true;
            SteamMatchmaking.CreateLobby(lobbyType, MaxMembers);
        }

        public void LeaveLobby()
        {
            if (_lobbyId.m_SteamID != 0)
            {
                SteamMatchmaking.LeaveLobby(_lobbyId);
                _lobbyId = default;
            }

            // Mirror goes back to its offline scene, the main menu, by itself.
            if (NetworkServer.active)
                NetworkManager.singleton.StopHost();
            else if (NetworkClient.active)
                NetworkManager.singleton.StopClient();
        }

        private void OnLobbyCreated(LobbyCreated_t callback)
        {
            _creating = false;

            if (callback.m_eResult != EResult.k_EResultOK)
            {
                this.LogError("Lobby was not created: " + callback.m_eResult);
                return;
            }

            _lobbyId = new CSteamID(callback.m_ulSteamIDLobby);
            this.Log("Lobby created: " + callback.m_ulSteamIDLobby);

            NetworkManager.singleton.StartHost();
        }
    }
}
