/*
 * Registers the gameplay services with its container. Five are scene objects assigned in the
 * inspector, and the local players service is created anew on each InstallBindings call. Each
 * service is keyed by its interface, which is the type that lookups use.
 */
using Game.Infrastructure.Core.Quota;
using Game.Infrastructure.Core.Services.GamePlayers;
using Game.Infrastructure.Core.Services.Money;
using Game.Infrastructure.Core.Services.Unlock;
using Game.Infrastructure.Injection;
using UnityEngine;

namespace Game.Infrastructure.Installers
{
    public class GameInstaller : MonoInstaller
    {
        [SerializeField] private GamePlayersService _gamePlayersService;
        [SerializeField] private MoneyService _moneyService;
        [SerializeField] private PlayersLiveController _playersLiveController;
        [SerializeField] private QuotaService _quotaService;
        [SerializeField] private ShipUnlocksService _shipUnlocksService;
        
        public override void InstallBindings()
        {
            Container.Register<IGamePlayersService>(_gamePlayersService);
            // The only service built here rather than assigned in the inspector, so every call
            // creates a new instance.
            Container.Register<IGameLocalPlayersService>(new GameLocalPlayersService());
            Container.Register<IMoneyService>(_moneyService);
            Container.Register<IPlayersLiveController>(_playersLiveController);
            Container.Register<IQuotaService>(_quotaService);
            // The concrete ShipUnlocksService is stored under the more general IUnlocksService
            // key.
            Container.Register<IUnlocksService>(_shipUnlocksService);
        }
    }
}
