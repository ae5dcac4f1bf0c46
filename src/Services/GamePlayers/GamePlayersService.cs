/*
 * A scene component implementing the players service interface, with no members of its own.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    public class GamePlayersService : MonoBehaviour, IGamePlayersService, IService
    {
    }
}
