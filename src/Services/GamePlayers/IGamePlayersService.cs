/*
 * A service interface that declares no members of its own.
 */
using Game.Infrastructure.Injection.ServiceLocator;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    public interface IGamePlayersService : IService
    {
    }
}
