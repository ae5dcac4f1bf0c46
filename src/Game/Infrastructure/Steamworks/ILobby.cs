/*
 * An IService, so G can register it, for hosting a lobby of a given Steam lobby type and leaving
 * it.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using Steamworks;

namespace Game.Infrastructure.Steamworks
{
    public interface ILobby : IService
    {
        void HostLobby(ELobbyType lobbyType);
        void LeaveLobby();
    }
}
