using System;
using Game.Infrastructure.Core.Player;
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    public interface IPlayersLiveController : IService
    {
        /// <summary>
        /// Raised on the server when the last living player dies.
        /// </summary>
        event Action AllDead;

        void KillPlayer(SteamPlayer player);
        void KillAll();
    }
}
