/*
 * Holds the local ship and its view point as plain settable properties with no logic of their own.
 */
using Game.Infrastructure.Injection.ServiceLocator;
using UnityEngine;

namespace Game.Infrastructure.Core.Services.GamePlayers
{
    public class GameLocalPlayersService : IGameLocalPlayersService, IService
    {
        public Transform ShipView { get; set; }
        public Ship.Ship Ship { get; set; }
    }
}
