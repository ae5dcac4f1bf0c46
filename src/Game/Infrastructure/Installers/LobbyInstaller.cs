/*
 * Registers the lobby players service, assigned in the inspector, under ILobbyPlayersService when
 * InstallBindings runs.
 */
using Game.Infrastructure.Core.Services.LobbyPlayers;
using Game.Infrastructure.Injection;
using UnityEngine;

namespace Game.Infrastructure.Installers
{
    public class LobbyInstaller : MonoInstaller
    {
        [SerializeField] private LobbyPlayersService _playersService;

        public override void InstallBindings()
        {
            Container.Register<ILobbyPlayersService>(_playersService);
        }
    }
}
